using System;
using System.Linq;
using Cinemachine;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;

public class BodyTests : GameTest
{
    readonly ITestOutputHelper output;
    public BodyTests(ITestOutputHelper o) { output = o; }

    PlayerController Controller => player.GetComponent<PlayerController>();
    PlayerHability Body => player.GetComponent<PlayerHability>();
    static InputAction.CallbackContext Performed(object value = null) => new InputAction.CallbackContext(null, InputActionPhase.Performed, value);
    static InputAction.CallbackContext Started() => new InputAction.CallbackContext(null, InputActionPhase.Started);

    static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        Host.Frame(0.02f);
        Keyboard.current.Release(key);
        Host.Frame(0.02f);
    }

    void Walk(Vector2 input, float seconds)
    {
        Controller.InputMove(Performed(input));
        Run(seconds);
        Controller.InputMove(Performed(Vector2.zero));
        Frame();
    }


    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    Transform Hand => Controller.handInPlayerRig.transform;
    static GameObject Find(string name) => GameObject.Find(name);

    /// <summary>Stands the player somewhere on the training ground, facing +z, the camera behind it.</summary>
    void StandAt(Vector3 offset)
    {
        player.transform.position = World.TrainingGround + offset;
        player.transform.rotation = Quaternion.identity;
        Camera.main.transform.position = player.transform.position + new Vector3(0, 1.6f, -1);
        Camera.main.transform.rotation = Quaternion.identity;
        Frame();
    }

    /// <summary>What the free-look rig does when the player looks at a point.</summary>
    static void LookAt(Vector3 point)
    {
        Camera.main.transform.LookAt(point);
        Host.Frame(0.02f);
    }

    /// <summary>The attack clip: the hand swings forward into reach and back.</summary>
    void Swing()
    {
        Vector3 rest = Hand.localPosition;
        Hand.localPosition = rest + new Vector3(0, 0, 0.6f);
        Frame();
        Hand.localPosition = rest;
        Frame();
    }

    Animator Anim => player.GetComponentInChildren<Animator>();
    int Fired(string trigger) => Anim.firedTriggers.Count(t => t == trigger);

    [Fact]
    public void J6_move_run_crouch_jump_weight_zoom_and_building_look()
    {
        StartWorld();
        Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
        Vector3 start = player.transform.position;
        Walk(new Vector2(0, 1), 1);
        Vector3 walked = player.transform.position - start;
        output.WriteLine("walk " + walked + " " + Errors());
        Assert.InRange(walked.x, 3.6f, 4.2f);
        Assert.InRange(Math.Abs(walked.z) + Math.Abs(walked.y), 0, 0.05f);

        Keyboard.current.Press(Key.LeftShift);
        start = player.transform.position;
        Walk(new Vector2(0, 1), 1);
        Keyboard.current.Release(Key.LeftShift);
        Frame();
        output.WriteLine("run " + (player.transform.position - start) + " stamina " + Body.GetStaminaPlayer());
        Assert.InRange(player.transform.position.x - start.x, 7.2f, 8.4f);
        Assert.True(Body.GetStaminaPlayer() <= Body.GetStaminaMax() - 15);

        Keyboard.current.Press(Key.LeftCtrl);
        start = player.transform.position;
        Walk(new Vector2(0, 1), 1);
        Keyboard.current.Release(Key.LeftCtrl);
        Frame();
        output.WriteLine("crouch " + (player.transform.position - start));
        Assert.InRange(player.transform.position.x - start.x, 1.8f, 2.2f);

        int stamina = Body.GetStaminaPlayer();
        Controller.InputJump(Performed());
        float top = 0;
        for (int i = 0; i < 100; i++) { Frame(); top = Math.Max(top, player.transform.position.y); }
        output.WriteLine("jump top " + top + " stamina " + stamina + "->" + Body.GetStaminaPlayer());
        Assert.InRange(top, 0.5f, 1.5f);
        Assert.Equal(0, player.transform.position.y, 2);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);

        player.GetComponent<PlayerInventory>().AddWeightInventory(World.Item("Stone"), 6750);
        start = player.transform.position;
        Walk(new Vector2(0, 1), 1);
        output.WriteLine("heavy " + (player.transform.position - start));
        Assert.InRange(player.transform.position.x - start.x, 1.8f, 2.2f);
        player.GetComponent<PlayerInventory>().AddWeightInventory(World.Item("Stone"), 2250);
        start = player.transform.position;
        Walk(new Vector2(0, 1), 1);
        Assert.Equal(start.x, player.transform.position.x, 3);

        var freeLook = UnityEngine.Object.FindObjectOfType<CinemachineFreeLook>();
        float fov = freeLook.m_Lens.FieldOfView;
        Keyboard.current.Press(Key.LeftAlt);
        Frame();
        Controller.InputScroll(Performed(new Vector2(0, 120)));
        output.WriteLine("fov " + fov + "->" + freeLook.m_Lens.FieldOfView);
        Assert.True(freeLook.m_Lens.FieldOfView < fov);
        for (int i = 0; i < 10; i++) Controller.InputScroll(Performed(new Vector2(0, 120)));
        Assert.Equal(20, freeLook.m_Lens.FieldOfView);
        for (int i = 0; i < 20; i++) Controller.InputScroll(Performed(new Vector2(0, -120)));
        Assert.Equal(80, freeLook.m_Lens.FieldOfView);
        Keyboard.current.Release(Key.LeftAlt);
        Frame();

        // Building mode: the first-person camera's look turns the body with the mouse.
        player.GetComponent<PlayerInventory>().AddItemToHotbar(World.Item("Hammer"), 1);
        Tap(Key.Digit1);
        Controller.InputBuilding(Performed());
        player.GetComponent<Builder>().buildingMode = true;
        Frame();
        float yaw = player.transform.eulerAngles.y;
        Mouse.current.Move(Vector2.zero, new Vector2(100, 0));
        Frame();
        output.WriteLine("yaw " + yaw + "->" + player.transform.eulerAngles.y + " " + Controller.handItem);
        Assert.Equal(yaw + 10, player.transform.eulerAngles.y, 1);

        Assert.Equal(250, Camera.main.layerCullDistances[LayerMask.NameToLayer("Trees")]);
        Assert.Equal(250, Camera.main.layerCullDistances[LayerMask.NameToLayer("Enemies")]);
        Assert.Equal(0, Camera.main.layerCullDistances[LayerMask.NameToLayer("Ground")]);

        output.WriteLine(Errors());
    }

    [Fact]
    public void J9_hotbar_selects_the_hand_item_and_gear_is_worn_with_its_armour()
    {
        StartWorld();
        Inventory.AddItemToHotbar(World.Item("Axe"), 1);
        Inventory.AddItemToHotbar(World.Item("Berry"), 3);
        Tap(Key.Digit1);
        Frame();
        Assert.Equal("Axe", Controller.handItem);
        Assert.Single(Hand.Cast<Transform>());
        Transform held = Hand.GetChild(0);
        Assert.StartsWith("AxeHand", held.name);
        Assert.Same(player, held.GetComponent<AutoRoot>().player);
        Assert.True(NetworkServer.spawned.ContainsValue(held.GetComponent<NetworkIdentity>()));

        Controller.InputScroll(Performed(new Vector2(0, 1)));
        Run(0.1f);
        Assert.Equal(1, Body.GetIdSlotSelected());
        Assert.Equal("Berry", Body.GetWeapon());
        Assert.Equal(new[] { "BerryHand(Clone)" }, Hand.Cast<Transform>().Select(t => t.name));
        var hotbar = Find("Hotbar").GetComponentsInChildren<InventorySlotUI>();
        Assert.True(hotbar[1].transform.Find("SelectionSquare").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.False(hotbar[0].transform.Find("SelectionSquare").GetComponent<UnityEngine.UI.Image>().enabled);
        Controller.InputScroll(Performed(new Vector2(0, -1)));
        Controller.InputScroll(Performed(new Vector2(0, -1)));
        Run(0.1f);
        Assert.Equal(5, Body.GetIdSlotSelected());
        Assert.Equal(0, Hand.childCount);

        // A helmet from the backpack put in the helmet slot of the hotbar.
        Inventory.AddItemToBackPack(World.Item("Helmet"), 1);
        Controller.Inventory(Started());
        Frame();
        var backpack = Find("PlayerInventory").GetComponentsInChildren<InventorySlotUI>();
        backpack.First(s => s.InventorySlot.ItemData == World.Item("Helmet")).GetComponent<UnityEngine.UI.Button>().Click();
        hotbar[6].GetComponent<UnityEngine.UI.Button>().Click();
        Run(0.1f);
        Transform helmetSlot = Controller.GetArmorEquip(0).transform;
        output.WriteLine("armor " + Body.GetArmor() + " " + string.Join(",", helmetSlot.Cast<Transform>().Select(t => t.name)) + Errors());
        Assert.Equal(5, Body.GetArmor());
        Assert.Equal("5", Find("Hotbar").transform.Find("Armor").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.StartsWith("HelmetCloth", helmetSlot.GetChild(0).name);
        Assert.Same(player, helmetSlot.GetChild(0).GetComponent<ArmurSetHips>().player);
        Assert.Same(Controller.Hips.transform.Find("Spine/Head"), helmetSlot.GetChild(0).GetComponentInChildren<SkinnedMeshRenderer>().bones[1]);

        hotbar[6].GetComponent<UnityEngine.UI.Button>().Click();
        Run(0.1f);
        Assert.Equal(0, Body.GetArmor());
        Assert.Equal(0, helmetSlot.childCount);
    }

    [Fact]
    public void J7_stamina_regenerates_food_and_water_buffers_and_their_bars()
    {
        StartWorld();
        var staminaBar = UnityEngine.Object.FindObjectOfType<PlayerStaminaBar>();
        var healthBar = UnityEngine.Object.FindObjectOfType<PlayerHealthBar>();
        Controller.InputBlock(Performed());
        Frame();
        Assert.Equal(235, Body.GetStaminaPlayer());
        Assert.Equal("235", staminaBar.transform.Find("Text").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal(235f / 250, staminaBar.transform.Find("Fill").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);
        Host.Run(1.6f);
        Assert.Equal(245, Body.GetStaminaPlayer());
        Host.Run(4f, 0.1f);
        Assert.Equal(250, Body.GetStaminaPlayer());
        Assert.Equal("250", staminaBar.transform.Find("Text").GetComponent<TMPro.TMP_Text>().text);

        Body.TakeDamage(60, null);
        Frame();
        Assert.Equal(140, Body.GetLife());
        Assert.Equal("140", healthBar.transform.Find("Text").GetComponent<TMPro.TMP_Text>().text);
        Inventory.AddItemToHotbar(World.Item("Berry"), 2);
        Inventory.AddItemToHotbar(World.Item("Water"), 1);
        Tap(Key.Digit1);
        Controller.InputAttack(Performed());
        Frame();
        Assert.Equal(1, Fired("Eat"));
        Assert.Equal(1, Body.GetNumberBuffersActifLife());
        Assert.Equal(1, Inventory.InventorySystem.InventorySlots[0].StackSize);
        Assert.Equal(220, Body.GetLifeMaxWithBuffer());
        Frame();
        Transform buff = healthBar.buffs[0].transform;
        Assert.Same(World.Item("Berry").icon, buff.Find("Icon").GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.Equal("10s", buff.Find("Timer").GetComponent<TMPro.TMP_Text>().text);
        Host.Run(3.1f, 0.1f);
        Assert.Equal(145, Body.GetLife());
        Assert.Equal(145f / 220, healthBar.transform.Find("Fill").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);
        Assert.Equal("7s", buff.Find("Timer").GetComponent<TMPro.TMP_Text>().text);
        Host.Run(7.5f, 0.1f);
        Assert.Equal(0, Body.GetNumberBuffersActifLife());
        Assert.Equal(155, Body.GetLife());
        Assert.Equal(200, Body.GetLifeMaxWithBuffer());
        Assert.Equal("", buff.Find("Timer").GetComponent<TMPro.TMP_Text>().text);

        Tap(Key.Digit2);
        Controller.InputAttack(Performed());
        Frame();
        Assert.Equal(300, Body.GetStaminaMaxWithBuffer());
        Frame();
        Assert.Same(World.Item("Water").icon, staminaBar.buffs[0].transform.Find("Icon").GetComponent<UnityEngine.UI.Image>().sprite);
        Host.Run(3.1f, 0.1f);
        Assert.Equal(270, Body.GetStaminaPlayer());
        Assert.Equal(270f / 300, staminaBar.transform.Find("Fill").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);
        output.WriteLine(Errors());
    }

    [Fact]
    public void J12_pick_up_an_item_looked_at_with_outline_and_loot_pop_up()
    {
        StartWorld();
        GameObject berry = Find("BerryOnGround");
        StandAt(new Vector3(-4, 0, 0));
        Assert.False(Controller.interactionText.activeSelf);
        LookAt(berry.transform.position);
        Assert.True(Controller.interactionText.activeSelf);
        Outline outline = berry.GetComponentInChildren<Outline>();
        Assert.Equal(1, outline.OutlineActive);
        Assert.Equal(1, berry.GetComponentInChildren<MeshRenderer>().sharedMaterials.Last().GetInt("_OutlineActive"));
        Assert.True(berry.GetComponent<ItemObject>().isHovered);

        Controller.InputInteraction(Performed());
        Frame();
        Assert.False(berry);
        Assert.True(Inventory.BigInventory.isInventoryContainsItemWithAmount(World.Item("Berry"), 1));
        Assert.Equal(World.Item("Berry").weight, Body.GetWeight());
        Frame();
        Frame();
        GameObject popUp = Find("BerryPopUp");
        Assert.NotNull(popUp);
        Assert.Equal("x1", popUp.transform.Find("Quantity").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(Controller.interactionText.activeSelf);
        Host.Run(5.2f, 0.1f);
        Assert.Null(Find("BerryPopUp"));

        // A full backpack leaves the item where it lies.
        for (int i = 0; i < Inventory.BigInventory.InventorySize; i++) Inventory.AddItemToBackPack(World.Item("Stone"), 50);
        GameObject wood = UnityEngine.Object.Instantiate(World.Item("Wood").prefab, World.TrainingGround + new Vector3(-4, 0.5f, 3), Quaternion.identity);
        NetworkServer.Spawn(wood);
        LookAt(wood.transform.position);
        Assert.True(Controller.interactionText.activeSelf);
        Controller.InputInteraction(Performed());
        Run(0.1f);
        Assert.True(wood);
        Assert.Null(Find("WoodPopUp"));
    }

    [Fact]
    public void J14_punch_weapon_and_thrown_spear_damage_dummy_corpse_and_player()
    {
        StartWorld();
        var dummy = Find("Dummy").GetComponent<Dummy>();
        StandAt(new Vector3(0, 0, 1.3f));
        Controller.InputAttack(Performed());
        Controller.InputAttack(Performed());
        Assert.Equal(1, Fired("Punch"));
        Swing();
        Assert.Equal(97, dummy.Get("HP"));
        Assert.Equal(235, Body.GetStaminaPlayer());
        Run(1);
        Controller.InputAttack(Performed());
        Assert.Equal(2, Fired("Punch"));
        Swing();
        Assert.Equal(94, dummy.Get("HP"));
        Run(1);

        Inventory.AddItemToHotbar(World.Item("Axe"), 1);
        Inventory.AddItemToHotbar(World.Item("Spear"), 1);
        Tap(Key.Digit1);
        Run(1);
        Controller.InputAttack(Performed());
        Assert.Equal(1, Fired("Fight"));
        Swing();
        Assert.Equal(84, dummy.Get("HP"));

        StandAt(new Vector3(4, 0, 1.3f));
        for (int i = 0; i < 2; i++) { Run(1.1f); Controller.InputAttack(Performed()); Swing(); }
        Assert.Null(Find("Corpse"));
        Assert.NotNull(Find("MeatItem(Clone)"));

        // The spear: its attack plays the throw clip, whose event throws it.
        StandAt(new Vector3(-0.4f, 0, 0));
        Run(1);
        Tap(Key.Digit2);
        Controller.InputAttack(Performed());
        Assert.Equal(1, Fired("FightSpear"));
        Host.Send(Anim.GetComponent<AnimEvenPlayer>(), "ThrowSpear");
        Assert.Null(Inventory.InventorySystem.InventorySlots[1].ItemData);
        Run(0.5f);
        output.WriteLine("dummy " + dummy.Get("HP") + Errors());
        Assert.Equal(72, dummy.Get("HP"));

        // Another player in reach of the fist.
        GameObject guest = World.Join(1, "Guest");
        Tap(Key.Digit3);
        Run(1.5f);
        guest.transform.position = player.transform.position + new Vector3(0, 0, 1.6f);
        Frame();
        Controller.InputAttack(Performed());
        Swing();
        Assert.Equal(197, guest.GetComponent<PlayerHability>().GetLife());
    }

    [Fact]
    public void J15_death_drops_chest_and_bags_respawn_menu_and_bed()
    {
        StartWorld();
        Inventory.AddItemToBackPack(World.Item("Stone"), 10);
        Inventory.AddItemToHotbar(World.Item("Axe"), 1);
        StandAt(new Vector3(2, 0, -3));
        Vector3 deathPlace = player.transform.position;
        Body.TakeDamage(250, null);
        Frame();
        Frame();
        Assert.True(Body.GetDeath());
        GameObject menu = Find("RespawnMenu");
        Assert.NotNull(menu);
        Assert.Equal("Death", Controller.playerInput.currentActionMap.name);
        var chest = Find("DeadPlayerLoot").GetComponent<ChestInventory>();
        Assert.Equal(new[] { "Stone" }, chest.InventoryChestItemsName.ToArray());
        Assert.Equal(new[] { 10 }, chest.InventoryChestItemsAmount.ToArray());
        Assert.Equal(deathPlace, chest.transform.position);
        var bags = UnityEngine.Object.FindObjectsOfType<ItemObject>().Where(b => b.name.StartsWith("Bag")).ToList();
        Assert.Equal(new[] { "Axe" }, bags.Select(b => b.itemName));
        Assert.True(Inventory.BigInventory.isInventoryEmpty() && Inventory.InventorySystem.isInventoryEmpty());
        Run(0.5f);
        Assert.True(Find("DeadPlayerLoot"));

        menu.transform.Find("RespawnButton").GetComponent<UnityEngine.UI.Button>().Click();
        Run(0.1f);
        Assert.False(Body.GetDeath());
        Assert.False(menu.activeSelf);
        Assert.Equal("Player", Controller.playerInput.currentActionMap.name);
        Assert.Equal(200, Body.GetLife());
        Assert.Equal(250, Body.GetStaminaPlayer());
        Assert.Equal(Vector3.zero, player.transform.position);

        // A bed used becomes the respawn point.
        GameObject bed = Find("Bed");
        StandAt(new Vector3(-8, 0, 1.5f));
        LookAt(bed.transform.Find("Mattress").position);
        Controller.InputInteraction(Performed());
        Body.TakeDamage(250, null);
        Run(0.1f);
        Assert.True(Body.GetDeath());
        menu.transform.Find("RespawnButton").GetComponent<UnityEngine.UI.Button>().Click();
        Run(0.1f);
        output.WriteLine("bed " + player.transform.position + " " + bed.GetComponent<Collider>().enabled);
        Assert.Equal(bed.transform.position.x, player.transform.position.x, 3);
        Assert.Equal(bed.transform.position.z, player.transform.position.z, 3);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
        output.WriteLine(Errors());
    }
}
