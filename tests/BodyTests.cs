/*
 * Drives the host's player through its input callbacks, the stub keyboard and mouse, and stepped
 * frames, then checks movement, stamina, food buffers, hotbar and armour, pick-up, combat and
 * death against the numbers the game is expected to give. The helpers at the top wrap each input
 * in a performed callback context, read the player's components again on every use, and measure a
 * walk as the straight distance covered. StandAt and LookAt place the player and camera on the
 * training ground so rays meet known targets, and Swing moves the hand into reach in place of the
 * attack clip. Each test begins with StartWorld, and its steps depend on their order: cooldowns
 * and stamina are waited out with Run between actions.
 */
using System;
using System.Linq;
using Cinemachine;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class BodyTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so each access reads the component from the current player again.
    /// </summary>
    PlayerController Controller => player.GetComponent<PlayerController>();
    PlayerHability Body => player.GetComponent<PlayerHability>();
    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    Transform Hand => Controller.handInPlayerRig.transform;
    /// <summary>
    /// Counts how often the named trigger fired on the player's animator; a refused action shows as
    /// an unchanged count.
    /// </summary>
    int Fired(string trigger) => player.GetComponentInChildren<Animator>().firedTriggers.Count(t => t == trigger);
    void Attack() => Controller.InputAttack(Performed());
    void Block() => Controller.InputBlock(Performed());
    void Jump() => Controller.InputJump(Performed());
    void Interact() => Controller.InputInteraction(Performed());
    /// <summary>
    /// The wheel value travels as the y of a Vector2.
    /// </summary>
    void Scroll(float y) => Controller.InputScroll(Performed(new Vector2(0, y)));
    /// <summary>
    /// Stones added as carried weight, which the walk checks read back as a lower speed.
    /// </summary>
    void Weigh(int stones) => Inventory.AddWeightInventory(World.Item("Stone"), stones);
    void Hotbar(string item, int n) => Inventory.AddItemToHotbar(World.Item(item), n);
    InventorySlot Slot(int i) => Inventory.InventorySystem.InventorySlots[i];
    static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static ItemObject[] Bags => UnityEngine.Object.FindObjectsOfType<ItemObject>().Where(b => b.name.StartsWith("Bag")).ToArray();
    /// <summary>
    /// A performed-phase context carrying the given value, or none, as the controller's input
    /// handlers receive it.
    /// </summary>
    static InputAction.CallbackContext Performed(object value = null) => new InputAction.CallbackContext(null, InputActionPhase.Performed, value);
    static GameObject Find(string name) => GameObject.Find(name);
    static string Text(Component c, string path) => c.transform.Find(path).GetComponent<TMP_Text>().text;
    static Image Img(Component c, string path) => c.transform.Find(path).GetComponent<Image>();
    static void Click(Component c) => c.GetComponent<Button>().Click();

    /// <summary>
    /// Press and release each get their own frame, so the game sees both edges of the key.
    /// </summary>
    static void Tap(Key key) { Keyboard.current.Press(key); Frame(); Keyboard.current.Release(key); Frame(); }

    /// <summary>
    /// Walks forward with the hold key down for the given seconds, stops, lets one more frame pass
    /// and returns the straight-line distance from the start, so one second at 4 per second gives
    /// about 4.
    /// </summary>
    float Walk(float seconds, Key hold = Key.None)
    {
        Vector3 start = player.transform.position;
        if (hold != Key.None) Keyboard.current.Press(hold);
        Controller.InputMove(Performed(new Vector2(0, 1)));
        Run(seconds);
        Controller.InputMove(Performed(Vector2.zero));
        if (hold != Key.None) Keyboard.current.Release(hold);
        Frame();
        return Vector3.Distance(start, player.transform.position);
    }

    // The camera behind the player, as the free-look rig puts it.
    void StandAt(float x, float z)
    {
        player.transform.position = World.TrainingGround + new Vector3(x, 0, z);
        player.transform.rotation = Quaternion.identity;
        // The camera 1.6 up and 1 behind the player, facing +z as the player does.
        Camera.main.transform.SetPositionAndRotation(player.transform.position + new Vector3(0, 1.6f, -1), Quaternion.identity);
        Frame();
    }

    static void LookAt(Vector3 point) { Camera.main.transform.LookAt(point); Frame(); }

    // The attack clip swings the hand forward into reach and back.
    void Swing() { Hand.localPosition += Vector3.forward * 0.6f; Frame(); Hand.localPosition -= Vector3.forward * 0.6f; Frame(); }

    [Fact]
    public void J6_move_run_crouch_jump_weight_zoom_and_building_look()
    {
        StartWorld();
        // With the camera turned 90 degrees about y, forward input moves the player along +x.
        Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
        float x = player.transform.position.x;
        Walk(1);
        // Walking covers 4 in one second along +x, to one decimal.
        Assert.Equal(x + 4, player.transform.position.x, 1);
        // Running with Shift covers 8 in a second and leaves 235 of the 250 stamina the bar shows
        // when full.
        Assert.Equal(8, Walk(1, Key.LeftShift), 0);
        Assert.Equal(235, Body.GetStaminaPlayer());
        // Crouching with Ctrl covers 2.
        Assert.Equal(2, Walk(1, Key.LeftCtrl), 1);

        Jump();
        float top = 0;
        // The peak height over 100 frames must be about 1, and the player lands grounded.
        for (int i = 0; i < 100; i++) { Frame(); top = Math.Max(top, player.transform.position.y); }
        Assert.InRange(top, 0.8f, 1.2f);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);

        // 6750 stones slow the walk to 2; 2250 more, 9000 in all, stop it.
        Weigh(6750);
        Assert.Equal(2, Walk(1), 1);
        Weigh(2250);
        Assert.Equal(0, Walk(1), 3);

        var freeLook = One<CinemachineFreeLook>();
        // With Left Alt held the wheel zooms the free-look lens: one notch of 120 takes 120 * 0.02
        // * 4 = 9.6 off the field of view, 40 to 30.4; more notches stop at 20 and, the other way,
        // at 80.
        Keyboard.current.Press(Key.LeftAlt);
        Frame();
        Scroll(120);
        Assert.Equal(40 - 120 * 0.02f * 4, freeLook.m_Lens.FieldOfView, 3);
        for (int i = 0; i < 10; i++) Scroll(120);
        Assert.Equal(20, freeLook.m_Lens.FieldOfView);
        for (int i = 0; i < 20; i++) Scroll(-120);
        Assert.Equal(80, freeLook.m_Lens.FieldOfView);
        Keyboard.current.Release(Key.LeftAlt);

        // Building mode: the first-person camera's look turns the body with the mouse.
        Hotbar("Hammer", 1);
        Tap(Key.Digit1);
        Controller.InputBuilding(Performed());
        player.GetComponent<Builder>().buildingMode = true;
        Frame();
        // A mouse move of 100 on x turns the body by 100 * 5 * 0.02 = 10 degrees.
        float yaw = player.transform.eulerAngles.y;
        Mouse.current.Move(Vector2.zero, new Vector2(100, 0));
        Frame();
        Assert.Equal(yaw + 100 * 5 * 0.02f, player.transform.eulerAngles.y, 1);

        // Layers 8 and 10 are culled beyond 250; 0 for layer 3 keeps the camera's far plane, as
        // Unity reads a zero cull distance.
        Assert.Equal((250f, 250f, 0f), (Camera.main.layerCullDistances[8], Camera.main.layerCullDistances[10], Camera.main.layerCullDistances[3]));
    }

    [Fact]
    public void J7_stamina_regenerates_food_and_water_buffers_and_their_bars()
    {
        StartWorld();
        var stamBar = One<PlayerStaminaBar>();
        var lifeBar = One<PlayerHealthBar>();
        // A block costs 15 stamina, read through the bar's text as 235; 1.6 s later stamina is 245
        // and four seconds after that full at 250.
        Block();
        Frame();
        Assert.Equal("235", Text(stamBar, "Text"));
        Run(1.6f);
        Assert.Equal(245, Body.GetStaminaPlayer());
        Host.Run(4f, 0.1f);
        Assert.Equal("250", Text(stamBar, "Text"));

        // 60 damage takes life from 200 to 140.
        Body.TakeDamage(60, null);
        Frame();
        Assert.Equal("140", Text(lifeBar, "Text"));
        Hotbar("Berry", 2);
        Hotbar("Water", 1);
        // Attacking with food in hand eats one berry, firing Eat once, leaving one and raising the
        // life maximum by 20 to 220.
        Tap(Key.Digit1);
        Attack();
        Frame();
        Assert.Equal(1, Fired("Eat"));
        Assert.Equal((1, 220), (Slot(0).StackSize, Body.GetLifeMaxWithBuffer()));
        Frame();
        // The life bar's first buffer shows the berry's icon and a 10 s timer.
        Assert.Same(World.Item("Berry").icon, Img(lifeBar.buffs[0].transform, "Icon").sprite);
        Assert.Equal("10s", Text(lifeBar.buffs[0].transform, "Timer"));
        // After 3.1 s life is 145 of 220 and 7 s remain; 7.5 s later life is 155 and the expired
        // buffer's timer text is empty.
        Host.Run(3.1f, 0.1f);
        Assert.Equal(145f / 220, Img(lifeBar, "Fill").fillAmount, 3);
        Assert.Equal("7s", Text(lifeBar.buffs[0].transform, "Timer"));
        Host.Run(7.5f, 0.1f);
        Assert.Equal(155, Body.GetLife());
        Assert.Equal("", Text(lifeBar.buffs[0].transform, "Timer"));

        // Water in slot 2 raises the stamina maximum to 300; 3.1 s later the bar is 270 of 300.
        Tap(Key.Digit2);
        Attack();
        Run(0.04f);
        Assert.Equal(300, Body.GetStaminaMaxWithBuffer());
        Assert.Same(World.Item("Water").icon, Img(stamBar.buffs[0].transform, "Icon").sprite);
        Host.Run(3.1f, 0.1f);
        Assert.Equal(270f / 300, Img(stamBar, "Fill").fillAmount, 3);
    }

    [Fact]
    public void J9_hotbar_selects_the_hand_item_and_gear_is_worn_with_its_armour()
    {
        StartWorld();
        Hotbar("Axe", 1);
        Hotbar("Berry", 3);
        // Digit1 selects slot 0: the hand holds exactly one clone of the axe's prefab, whose
        // AutoRoot points at this player.
        Tap(Key.Digit1);
        Frame();
        Transform held = Assert.Single(Hand.Cast<Transform>());
        Assert.Equal(World.Item("Axe").prefab.name + "(Clone)", held.name);
        Assert.Same(player, held.GetComponent<AutoRoot>().player);

        // One notch up selects slot 1, the berries: the hand holds the berry's hand model and the
        // second hotbar selection square is on.
        Scroll(1);
        Run(0.1f);
        Assert.Equal("Berry", Body.GetWeapon());
        Assert.Equal(new[] { "BerryHand(Clone)" }, Hand.Cast<Transform>().Select(t => t.name));
        var hotbar = Find("Hotbar").GetComponentsInChildren<InventorySlotUI>();
        Assert.True(Img(hotbar[1], "SelectionSquare").enabled);
        // Two notches down from slot 1 wrap past slot 0 to slot 5, which is empty, so the hand
        // holds nothing.
        Scroll(-1);
        Scroll(-1);
        Run(0.1f);
        Assert.Equal(5, Body.GetIdSlotSelected());
        Assert.Equal(0, Hand.childCount);

        // A helmet from the backpack put in the helmet slot of the hotbar.
        Inventory.AddItemToBackPack(World.Item("Helmet"), 1);
        // A Started context opens the inventory; clicking the helmet's backpack slot and then
        // hotbar slot 6 moves it there.
        Controller.Inventory(new InputAction.CallbackContext(null, InputActionPhase.Started));
        Frame();
        Click(Find("PlayerInventory").GetComponentsInChildren<InventorySlotUI>().First(s => s.InventorySlot.ItemData == World.Item("Helmet")));
        Click(hotbar[6]);
        Run(0.1f);
        // The helmet gives armour 5, shown in the hotbar, and a cloth model under the helmet slot
        // bound to the player's Spine/Head bone.
        Transform helmetSlot = Controller.GetArmorEquip(0).transform;
        Assert.Equal(5, Body.GetArmor());
        Assert.Equal("5", Text(Find("Hotbar").transform, "Armor"));
        Transform cloth = Assert.Single(helmetSlot.Cast<Transform>());
        Assert.Equal("HelmetCloth(Clone)", cloth.name);
        Assert.Same(Controller.Hips.transform.Find("Spine/Head"), cloth.GetComponentInChildren<SkinnedMeshRenderer>().bones[1]);

        // A second click on slot 6 takes the helmet off: armour 0 and no cloth.
        Click(hotbar[6]);
        Run(0.1f);
        Assert.Equal(0, Body.GetArmor());
        Assert.Equal(0, helmetSlot.childCount);
    }

    [Fact]
    public void J12_pick_up_an_item_looked_at_with_outline_and_loot_pop_up()
    {
        StartWorld();
        // The berry lies 3 ahead of the player stood at (-4, 0), who then looks at it.
        GameObject berry = UnityEngine.Object.Instantiate(World.WorldItem("Berry", true), World.TrainingGround + new Vector3(-4, 0.5f, 3), Quaternion.identity);
        NetworkServer.Spawn(berry);
        StandAt(-4, 0);
        // Looking at the item shows the interaction text and sets the outline flag on its last
        // shared material to 1.
        Assert.False(Controller.interactionText.activeSelf);
        LookAt(berry.transform.position);
        Assert.True(Controller.interactionText.activeSelf);
        Assert.Equal(1, berry.GetComponentInChildren<MeshRenderer>().sharedMaterials.Last().GetInt("_OutlineActive"));

        // Picking it up destroys it, so the object tests false; one berry is in the backpack and
        // the x1 pop-up goes after about 5 s.
        Interact();
        Run(0.06f);
        Assert.False(berry);
        Assert.True(Inventory.BigInventory.isInventoryContainsItemWithAmount(World.Item("Berry"), 1));
        Assert.Equal("x1", Text(Find("BerryPopUp").transform, "Quantity"));
        Host.Run(5.2f, 0.1f);
        Assert.Null(Find("BerryPopUp"));

        // A full backpack leaves the item where it lies.
        for (int i = 0; i < Inventory.BigInventory.InventorySize; i++) Inventory.AddItemToBackPack(World.Item("Stone"), 50);
        GameObject wood = UnityEngine.Object.Instantiate(World.Item("Wood").prefab, World.TrainingGround + new Vector3(-4, 0.5f, 3), Quaternion.identity);
        NetworkServer.Spawn(wood);
        LookAt(wood.transform.position);
        Interact();
        Run(0.1f);
        Assert.True(wood);
        Assert.Null(Find("WoodPopUp"));
    }

    [Fact]
    public void J14_punch_weapon_and_thrown_spear_damage_dummy_corpse_and_player()
    {
        StartWorld();
        var dummy = Find("Dummy").GetComponent<Dummy>();
        StandAt(0, 1.6f);
        // Of two quick attacks only one fires a punch; the swing deals 3 (97 HP) and costs 15
        // stamina.
        Attack();
        Attack();
        Assert.Equal(1, Fired("Punch"));
        Swing();
        Assert.Equal(97, dummy.Get("HP"));
        Assert.Equal(235, Body.GetStaminaPlayer());
        // A second later another punch lands: 94 HP and two punches in all.
        Run(1);
        Attack();
        Swing();
        Assert.Equal((94, 2), (dummy.Get("HP"), Fired("Punch")));

        // The axe, selected after the cooldown, fires Fight and deals 10 (84).
        Hotbar("Axe", 1);
        Hotbar("Spear", 1);
        Run(1);
        Tap(Key.Digit1);
        Run(0.1f);
        Attack();
        Assert.Equal(1, Fired("Fight"));
        Swing();
        Assert.Equal(84, dummy.Get("HP"));

        // At x = 4 the corpse is in reach: two axe hits a little over a second apart destroy it
        // and leave its meat at (4, 0, 3) on the training ground.
        StandAt(4, 1.6f);
        for (int i = 0; i < 2; i++) { Run(1.1f); Attack(); Swing(); }
        Assert.Null(Find("Corpse"));
        Assert.Equal(World.TrainingGround + new Vector3(4, 0, 3), Find("MeatItem(Clone)").transform.position);

        // The spear's attack plays the throw clip, whose event throws it.
        StandAt(-0.4f, 0);
        Run(1);
        Tap(Key.Digit2);
        Attack();
        Assert.Equal(1, Fired("FightSpear"));
        // The animation event sent by hand throws the spear: slot 1 empties and within half a
        // second the dummy takes 12 (72).
        Host.Send(player.GetComponentInChildren<AnimEvenPlayer>(), "ThrowSpear");
        Assert.Null(Slot(1).ItemData);
        Run(0.5f);
        Assert.Equal(72, dummy.Get("HP"));

        // Another player in reach of the fist.
        GameObject guest = World.Join(1, "Guest");
        // Digit3 selects the empty slot 2, so the hand is bare; 1.5 s clears the cooldown.
        Tap(Key.Digit3);
        Run(1.5f);
        guest.transform.position = player.transform.position + new Vector3(0, 0, 1.6f);
        Frame();
        Attack();
        Swing();
        // On the host the guest keeps its capsule beside its controller (only its own machine drops it): the fist touches both.
        Assert.Equal(194, guest.GetComponent<PlayerHability>().GetLife());

        // A goat, which has no body of its own, in reach of the fist.
        guest.transform.position += Vector3.right * 10;
        // The guest moved 10 aside is out of reach, so only the goat takes the next punch.
        Run(1.5f);
        var goat = UnityEngine.Object.Instantiate(World.GoatPrefab, player.transform.position + new Vector3(0, 0, 1.6f), Quaternion.identity, Find("MeadowSpawner").transform).GetComponent<Goat>();
        NetworkServer.Spawn(goat.gameObject);
        Frame();
        Attack();
        Swing();
        Assert.Equal(22, goat.CurrentHealth);
    }

    [Fact]
    public void J15_death_drops_chest_and_bags_respawn_menu_and_bed()
    {
        StartWorld();
        Inventory.AddItemToBackPack(World.Item("Stone"), 10);
        // A berry eaten first, so a life buffer is active when the player dies.
        Hotbar("Berry", 2);
        Tap(Key.Digit1);
        Attack();
        Run(1.2f);
        StandAt(2, -3);
        Vector3 deathPlace = player.transform.position;
        // 250 damage kills: the player is dead, the life buffers are cleared and the Death action
        // map is on.
        Body.TakeDamage(250, null);
        Run(0.04f);
        Assert.True(Body.GetDeath());
        Assert.Equal(0, Body.GetNumberBuffersActifLife());
        GameObject menu = Find("RespawnMenu");
        Assert.Equal("Death", Controller.playerInput.currentActionMap.name);
        // The backpack's stone goes into a loot chest at the death spot, the hotbar's last berry
        // into a bag, and both inventories end empty.
        var chest = Find("DeadPlayerLoot").GetComponent<ChestInventory>();
        Assert.Equal(new[] { "Stone" }, chest.InventoryChestItemsName);
        Assert.Equal(deathPlace, chest.transform.position);
        Assert.Equal(new[] { "Berry" }, Bags.Select(b => b.itemName));
        Assert.True(Inventory.BigInventory.isInventoryEmpty() && Inventory.InventorySystem.isInventoryEmpty());
        // While dead, walking moves nothing and stamina set to 100 stays.
        Body.Set("stamina", 100);
        Assert.Equal(0, Walk(2));
        Assert.Equal(100, Body.GetStaminaPlayer());

        // Respawning brings life 200, stamina 250, the Player map back and the player to the
        // origin.
        Click(menu.transform.Find("RespawnButton"));
        Run(0.1f);
        Assert.False(Body.GetDeath() || menu.activeSelf);
        Assert.Equal("Player", Controller.playerInput.currentActionMap.name);
        Assert.Equal((200, 250), (Body.GetLife(), Body.GetStaminaPlayer()));
        Assert.Equal(Vector3.zero, player.transform.position);

        // Taking the stone back empties the loot chest: it goes and the windows close, with no script error.
        StandAt(2, -4.5f);
        LookAt(chest.transform.Find("Lid").position + Vector3.up * 0.5f);
        Interact();
        // The chest window's first slot, holding the stone.
        InventorySlotUI stone = One<InventoryController>().chestInventory.SlotDictionary.Keys.First();
        uint chestId = chest.netId;
        Click(stone, Key.LeftCtrl);
        Run(0.1f);
        Assert.False(chest || Controller.isInChest);
        Assert.False(NetworkServer.spawned.ContainsKey(chestId));   // gone for every client too
        // All 10 stones are back in the backpack.
        Assert.Equal(10, Inventory.BigInventory.InventorySlots.Sum(s => s.ItemData == null ? 0 : s.StackSize));
        Assert.Equal("", Errors());

        // The bag of the one berry left still lies where the player died, and is taken back.
        Run(3);
        ItemObject berries = Bags.Single();
        Assert.Equal(deathPlace.y, berries.transform.position.y, 2);
        LookAt(berries.transform.position);
        Interact();
        Run(0.1f);
        Assert.False(berries);
        Assert.Equal(1, Inventory.BigInventory.InventorySlots.Where(s => s.ItemData?.itemName == "Berry").Sum(s => s.StackSize));

        // A bed used becomes the respawn point.
        GameObject bed = Find("Bed");
        // Using the bed, then dying and respawning, puts the player at the bed's x and z.
        StandAt(-8, 1.5f);
        LookAt(bed.transform.Find("Mattress").position);
        Interact();
        Body.TakeDamage(250, null);
        Run(0.1f);
        Click(menu.transform.Find("RespawnButton"));
        Run(0.1f);
        Assert.Equal(bed.transform.position.x, player.transform.position.x, 3);
        Assert.Equal(bed.transform.position.z, player.transform.position.z, 3);
    }

    [Fact]
    public void Stamina_weight_and_cooldowns_gate_jump_run_crouch_block_attack_and_slot_change()
    {
        StartWorld();
        StandAt(0, -12);
        // A second jump 0.4 s into the first is refused: the peak over 60 frames stays near 1.
        Jump();
        Run(0.4f);
        Jump();
        float top = 0;
        for (int i = 0; i < 60; i++) { Frame(); top = Math.Max(top, player.transform.position.y); }
        Assert.InRange(top, 0.8f, 1.2f);

        // While blocking, the second block and the attack are refused: one Block trigger, no
        // Punch, 220 stamina.
        Block();
        Block();
        Attack();
        Assert.Equal((1, 0, 220), (Fired("Block"), Fired("Punch"), Body.GetStaminaPlayer()));
        // Shortly after an attack the slot change is refused (-1 stays); a second later Digit2
        // selects slot 1.
        Run(1.3f);
        Attack();
        Tap(Key.Digit2);
        Assert.Equal(-1, Body.GetIdSlotSelected());
        Run(1);
        Tap(Key.Digit2);
        Assert.Equal(1, Body.GetIdSlotSelected());

        // A Fight hit's cost takes 25 stamina to 10, too little to jump, block or attack; Shift
        // then only walks, at about 4, without spending any.
        Body.Set("stamina", 25);
        Body.PlayerConsumeStaminaHitting(Skills.Fight);
        Jump();
        Block();
        Attack();
        Run(0.3f);
        Assert.Equal(0, player.transform.position.y, 3);
        Assert.Equal((1, 1), (Fired("Block"), Fired("Punch")));
        Assert.InRange(Walk(1, Key.LeftShift), 3.9f, 4.2f);
        Assert.Equal(10, Body.GetStaminaPlayer());

        Body.Set("stamina", 250);
        // With 5400 stones running gives 3.2 and spends no stamina, crouching still 2; at 7200
        // crouching drops to 1.6.
        Weigh(5400);
        Assert.Equal(3.2f, Walk(1, Key.LeftShift), 1);
        Assert.Equal(250, Body.GetStaminaPlayer());
        Assert.Equal(2, Walk(1, Key.LeftCtrl), 1);
        Weigh(1800);
        Assert.Equal(1.6f, Walk(1, Key.LeftCtrl), 1);
    }

    [Fact]
    public void Armour_and_block_reduce_damage_and_food_buffers_refuse_repeats_and_expire_to_the_max()
    {
        StartWorld();
        // The helmet put straight into slot 6 and shown, so its armour of 5 counts: 100 damage
        // takes 95, leaving 105.
        Slot(6).UpdateInventorySlot(World.Item("Helmet"), 1);
        Inventory.UpdateHotbarUI(Slot(6));
        Body.TakeDamage(100, null);
        Assert.Equal(105, Body.GetLife());
        // Blocking, 100 damage leaves 13 and the Block skill reads level 5.
        Block();
        Body.TakeDamage(100, null);
        Assert.Equal((13, 5), (Body.GetLife(), Body.GetSkills((int)Skills.Block).GetExpLevel()));
        Body.Set("life", 200);

        Hotbar("Berry", 2);
        Hotbar("Meat", 1);
        Hotbar("Water", 2);
        Run(1.3f);
        // Berry, berry again, meat, water, water again: the repeats are refused, leaving one
        // berry, two life buffers, one stamina buffer and a life maximum of 260.
        foreach (var key in new[] { Key.Digit1, Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit3 })
        {
            Tap(key);
            Attack();
            Run(1.2f);
        }
        Assert.Equal((1, 2, 1, 260), (Slot(0).StackSize, Body.GetNumberBuffersActifLife(), Body.GetNumberBuffersActifStamina(), Body.GetLifeMaxWithBuffer()));
        // After 4.5 s the berry's buffer has gone (max 240, life 235); 5.5 s on life reaches 240;
        // 2 s later the meat's buffer ends too and life falls to the base 200.
        Host.Run(4.5f, 0.1f);
        Assert.Equal((235, 240), (Body.GetLife(), Body.GetLifeMaxWithBuffer()));
        Host.Run(5.5f, 0.1f);
        Assert.Equal(240, Body.GetLife());
        Host.Run(2, 0.1f);
        Assert.Equal((200, 0), (Body.GetLife(), Body.GetNumberBuffersActifLife()));

        // With the third buffer alone in use, the next food takes one buffer, the first.
        Item mushroom = World.Item("Mushroom");
        (mushroom.buff, mushroom.timerBuff, mushroom.prefab) = (30, 60, World.Item("Berry").prefab);
        Hotbar("Berry", 2);
        Hotbar("Meat", 1);
        Hotbar("Mushroom", 1);
        void Eat(Key key) { Tap(key); Attack(); Run(1.2f); }
        Eat(Key.Digit1);
        Eat(Key.Digit2);
        Eat(Key.Digit4);
        // After 16 s only the mushroom's 60 s buffer is left.
        Host.Run(16, 0.1f);
        Eat(Key.Digit1);
        Assert.Equal(new[] { World.Item("Berry"), null, mushroom }, Body.GetAllBufferLife());
        Assert.Equal(2, Body.GetNumberBuffersActifLife());
    }
}
