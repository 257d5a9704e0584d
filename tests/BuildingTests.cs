/*
 * Checks building through the hammer's radial menu and preview, the separate BuildingTest key
 * mode, interactions with placed pieces, saving into the world folder and rebuilding, seeds, and
 * the server's rules for a guest. Pieces are children of the @BuildingManager object; Placed keeps
 * those with a nonzero network id, which sets spawned pieces apart from local previews (netId 0)
 * under the same manager. Look puts the main camera at one point aimed at another and lets frames
 * pass, so every preview, placement, destroy and interaction follows from where the camera aims.
 * Build places pieces straight through Builder.CreateBuilding where a step needs them without the
 * menu.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class BuildingTests : GameTest
{
    PlayerController Controller => player.GetComponent<PlayerController>();
    Builder Builder => player.GetComponent<Builder>();
    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    static Transform Manager => GameObject.Find("@BuildingManager").transform;
    static GameObject Preview => Manager.Find("BuildingPreview")?.gameObject;
    /// <summary>
    /// The radial menu's entries under the player UI; whether this object is active tells whether
    /// the menu is open.
    /// </summary>
    static Transform Entries => UIManager._instance.playerUI.transform.Find("PlayerUI/RadialMenu/Entries");
    /// <summary>
    /// A performed context with value 1, used for the build and interaction keys.
    /// </summary>
    static InputAction.CallbackContext Performed => new InputAction.CallbackContext(null, InputActionPhase.Performed, 1f);

    static void Tap(Key key) { Keyboard.current.Press(key); Frame(); Keyboard.current.Release(key); Frame(); }
    /// <summary>
    /// Press, frame, release, frame, as Tap does for keys.
    /// </summary>
    static void Click(ButtonControl button) { button.Press(); Frame(); button.Release(); Frame(); }

    /// <summary>The view goes where the player looks (the camera brain puts the main camera on the first-person camera).</summary>
    static void Look(Vector3 at, Vector3 from)
    {
        Camera.main.transform.position = from;
        Camera.main.transform.LookAt(at);
        Frame(); Frame(); Frame();
    }

    /// <summary>
    /// Within 0.01; on failure the message shows both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    /// <summary>
    /// Totals the named item's stacks over the hotbar slots and then the backpack slots.
    /// </summary>
    int Count(string item) => Inventory.InventorySystem.InventorySlots.Concat(Inventory.BigInventory.InventorySlots)
        .Where(s => s.ItemData != null && s.ItemData.name == item).Sum(s => s.StackSize);

    /// <summary>Hammer in the first hotbar slot, in hand; resources in the backpack.</summary>
    void HammerInHand(int wood = 40)
    {
        Inventory.AddItemToHotbar(World.Item("Hammer"), 1);
        // A count of 0 adds nothing, so wood: 0 gives no wood; the costs checked later are read
        // against 40 wood, 10 stone and 10 flax.
        foreach (var (item, n) in new[] { ("Wood", wood), ("Stone", 10), ("Flax", 10), ("Flint", 5), ("Fur", 5), ("Leather", 5) })
            if (n > 0) Inventory.AddItemToBackPack(World.Item(item), n);
        Tap(Key.Digit1);
        Assert.Equal("Hammer", Controller.handItem);
    }

    /// <summary>BuildingTest's own preview of a piece (not spawned).</summary>
    static Transform TestPreview(string piece) => Manager.Cast<Transform>().Single(t => t.name == piece + "(Clone)" && t.GetComponent<NetworkIdentity>().netId == 0);

    /// <summary>
    /// Spawned pieces of that name (nonzero network id), in the manager's child order.
    /// </summary>
    GameObject[] Placed(string name) => Manager.Cast<Transform>().Where(t => t.name == name + "(Clone)" && t.GetComponent<NetworkIdentity>().netId != 0).Select(t => t.gameObject).ToArray();

    void Pick(string piece)
    {
        // The build key closes the building (when a piece is in hand) and opens the menu again.
        if (!Entries.gameObject.activeSelf && Controller.isInBuilding) Controller.InputBuilding(Performed);
        if (!Entries.gameObject.activeSelf) Controller.InputBuilding(Performed);
        // The entry's button chooses the piece; two frames pass before the caller moves on.
        Entries.Find(piece).GetComponent<Button>().Click();
        Frame(); Frame();
    }

    [Fact]
    public void J17_hammer_menu_preview_snap_rotate_place_pay_and_destroy()
    {
        StartWorld();
        HammerInHand();

        // The build key with the hammer in hand opens the menu, one entry per building piece.
        Controller.InputBuilding(Performed);
        Assert.True(Entries.gameObject.activeInHierarchy && Controller.isInBuilding);
        Assert.Equal(World.BuildingPieces.Select(p => p.name).OrderBy(n => n), Entries.Cast<Transform>().Select(t => t.name).OrderBy(n => n));

        // Foundation on the ground where the player looks: a green preview.
        Vector3 spot = new Vector3(0, 0, 6);
        Look(spot, new Vector3(0, 1.6f, 2));
        Pick("FBX_Fondation");
        Assert.True(Builder.buildingMode);
        // The preview sits on the aimed spot with the buildable, green, material.
        Near(spot, Preview.transform.position);
        Assert.Same(World.BuildableMaterial, Preview.GetComponent<Renderer>().material);

        // E, E, Q: turned by 45 degrees.
        Tap(Key.E); Tap(Key.E); Tap(Key.Q);
        Assert.Equal(45, Preview.transform.rotation.eulerAngles.y, 2);
        Tap(Key.Q);

        // A left click places it: collider on, 4 wood and 4 stone spent, and the construction
        // sound started.
        Click(Mouse.current.leftButton);
        GameObject foundation = Placed("FBX_Fondation").Single();
        Near(spot, foundation.transform.position);
        Assert.True(foundation.GetComponent<Collider>().enabled);
        Assert.Equal(36, Count("Wood"));
        Assert.Equal(6, Count("Stone"));
        Assert.Contains(FMODUnity.RuntimeManager.Instances, i => i.path == "event:/BuildConstruction" && i.starts > 0);

        // Snapping: a foundation beside it, a window wall on its far edge, a roof on that wall, a door wall
        // on its near edge and a door into it.
        void Snap(string piece, Vector3 at, Vector3 from, Vector3 snapped)
        {
            Pick(piece);
            Look(at, from);
            Near(snapped, Preview.transform.position);
            Click(Mouse.current.leftButton);
        }
        // Aimed 1.4 along x, the second foundation snaps to x = 3 beside the first; the walls go
        // on edges 1.5 from its centre and 1.75 up, the roof 4.25 up on the window wall, and the
        // door wall comes turned 90 degrees.
        Snap("FBX_Fondation", new Vector3(1.4f, 0.25f, 6), new Vector3(1, 1.6f, 3), new Vector3(3, 0, 6));
        Snap("FBX_Mur_Fenetre", new Vector3(0.1f, 0.25f, 7.4f), new Vector3(0, 1.6f, 4), new Vector3(0, 1.75f, 7.5f));
        Snap("FBX_Toit_Village_paille (2)", new Vector3(0, 3.1f, 7.4f), new Vector3(0, 1.6f, 4), new Vector3(0, 4.25f, 7.5f));
        Snap("FBX_Mur_Porte", new Vector3(-1.4f, 0.25f, 6.1f), new Vector3(1, 1.6f, 6), new Vector3(-1.5f, 1.75f, 6));
        Assert.Equal(90, Placed("FBX_Mur_Porte")[0].transform.rotation.eulerAngles.y, 1);
        Snap("FBX_Porte", new Vector3(-1.4f, 1.35f, 6), new Vector3(1, 1.6f, 6), new Vector3(-1.5f, 1.35f, 6.5f));
        Assert.Equal(new[] { 2, 1, 1, 1, 1 }, new[] { "FBX_Fondation", "FBX_Mur_Fenetre", "FBX_Toit_Village_paille (2)", "FBX_Mur_Porte", "FBX_Porte" }.Select(n => Placed(n).Length));
        // Wood: 4 per foundation, 3 per wall, 2 each for roof and door, leaving 22; 4 flax spent
        // as well.
        Assert.Equal(40 - 4 * 2 - 3 * 2 - 2 - 2, Count("Wood"));
        Assert.Equal(6, Count("Flax"));
        // Every manager child past the first, the preview aside, records the player as its
        // builder.
        Assert.All(Manager.Cast<Transform>().Skip(1).Where(t => t.name != "BuildingPreview"), t => Assert.Same(player, t.GetComponent<buildingComponent>().bComponent));

        // A middle click at the sky does nothing; one at a piece destroys it, with its effect and sound.
        Look(new Vector3(3, 20, 6), new Vector3(3, 1.6f, 4));
        Click(Mouse.current.middleButton);
        Look(new Vector3(3, 0.25f, 6), new Vector3(3, 1.6f, 4));
        Click(Mouse.current.middleButton);
        Assert.Single(Placed("FBX_Fondation"));
        Assert.NotNull(GameObject.Find("VFXBuildingDestruction(Clone)"));
        Assert.Contains(FMODUnity.RuntimeManager.Instances, i => i.path == "event:/BuildDestruction" && i.starts > 0);

        // The build key again puts the menu away and ends building mode.
        Controller.InputBuilding(Performed);
        Frame();
        Assert.False(Builder.buildingMode || Controller.isInBuilding);
        Assert.Null(Preview);

        // BuildingTest's own mode: P, numpad 2 (a floor), left click places it, middle click removes it on the
        // server. A guest's player here does not take the host's keys.
        GameObject guest = World.Join(1, "Guest");
        // P enters BuildingTest's mode and Numpad2 chooses the floor, whose unspawned preview must
        // exist.
        Look(new Vector3(6, 0, 6), new Vector3(6, 1.6f, 3));
        Tap(Key.P); Tap(Key.Numpad2);
        TestPreview("FBX_Sol");
        Click(Mouse.current.leftButton);
        GameObject floor = Placed("FBX_Sol").Single();
        uint floorId = floor.GetComponent<NetworkIdentity>().netId;
        Assert.Equal(World.BuildingLayer, floor.layer);
        // The middle click removes the floor from the server's spawned set too.
        Click(Mouse.current.middleButton);
        Assert.Empty(Placed("FBX_Sol"));
        Assert.False(NetworkServer.spawned.ContainsKey(floorId));
        // The guest's client sends its own piece, spot and turn.
        guest.GetComponent<BuildingTest>().Call("CreateBuilding", new Vector3(9, 0.1f, 9), 2, Quaternion.Euler(0, 90, 0));
        Near(new Vector3(9, 0.1f, 9), Placed("FBX_Mur").Single().transform.position);
        Assert.Equal(90, Placed("FBX_Mur")[0].transform.rotation.eulerAngles.y, 1);
        Assert.Equal("", Errors());
    }

    GameObject Build(string piece, Vector3 at, float yaw = 0, Builder by = null)
    {
        (by ?? Builder).CreateBuilding(at, piece, Quaternion.Euler(0, yaw, 0));
        Frame();
        return Placed(piece).Last();
    }

    void Interact(Vector3 at, Vector3 from)
    {
        Look(at, from);
        Controller.InputInteraction(Performed);
        Frame();
    }

    [Fact]
    public void J18_door_window_crafting_table_and_bed()
    {
        StartWorld();
        // Pieces placed straight, in a row at z = 5, 3 apart.
        GameObject door = Build("FBX_Porte", new Vector3(0, 1.1f, 5));
        GameObject window = Build("FBX_Fenetre", new Vector3(3, 1.5f, 5));
        GameObject table = Build("FBX_Etabli", new Vector3(-3, 0.5f, 5));
        GameObject bed = Build("FBX_Lit", new Vector3(6, 0.25f, 5));

        // The player stands behind the door (-z): it swings to +z, then closes back to its first rotation.
        Interact(new Vector3(0.5f, 1.1f, 5), new Vector3(0.5f, 1.6f, 3));
        Run(1.2f);
        Assert.Equal(270, door.transform.rotation.eulerAngles.y, 1);
        Assert.True(door.transform.TransformPoint(Vector3.right).z > 5.9f);
        // Aiming at the opened door and interacting again closes it back to 0.
        Interact(new Vector3(0, 1.1f, 5.5f), new Vector3(0.5f, 1.6f, 3));
        Run(1.2f);
        Assert.Equal(0, door.transform.rotation.eulerAngles.y, 1);

        // The window folds up and opens, then closes.
        Interact(new Vector3(3, 1.5f, 5), new Vector3(3, 1.6f, 3));
        Run(1.2f);
        // Open, the window is folded to 0.1 of its height; closed, back to 1.
        Assert.Equal(0.1f, window.transform.localScale.y, 2);
        Interact(new Vector3(3, 1.5f, 5), new Vector3(3, 1.6f, 3));
        Run(1.2f);
        Assert.Equal(1, window.transform.localScale.y, 2);

        // The crafting table opens the inventory with its craft tab, at a table.
        Interact(new Vector3(-3, 0.5f, 5), new Vector3(-3, 1.6f, 3));
        // The table opens the inventory in crafting-table state with the craft list showing,
        // Pickaxe among the recipes; CloseInventory clears that state.
        Assert.True(Controller.isInInventory && InventoryManager.Instance.isInCraftingTable);
        Transform recipes = UIManager._instance.playerUI.transform.Find("UI_Inventory/CraftTab/CraftList");
        Assert.True(recipes.gameObject.activeInHierarchy);
        Assert.Contains("Pickaxe", recipes.GetComponentsInChildren<DIsplayCraftUI>().Select(d => d.craftToDisplay.craftResult.itemName));
        Controller.CloseInventory();
        Assert.False(InventoryManager.Instance.isInCraftingTable);

        // The bed becomes the respawn point.
        Interact(new Vector3(6, 0.25f, 5), new Vector3(6, 1.6f, 3));
        // The NetworkManager's first child is the respawn point; the bed moves it to itself, and
        // the player's m_pointRespawn holds that same transform.
        Transform respawn = NetworkManager.singleton.transform.GetChild(0);
        Near(bed.transform.position, respawn.position);
        Assert.Same(respawn, player.GetComponent<PlayerHability>().Get("m_pointRespawn"));
        Assert.Equal("", Errors());
    }

    [Fact]
    public void J19_stopping_the_host_saves_the_pieces_and_the_world_rebuilds_them()
    {
        StartWorld();
        // Four pieces, the bed turned 90, with name, position and rotation kept for comparison
        // after the reload.
        var built = new[] { Build("FBX_Fondation", new Vector3(0, 0, 6)), Build("FBX_Mur_Porte", new Vector3(0, 1.75f, 7.5f)),
            Build("FBX_Porte", new Vector3(-0.5f, 1.35f, 7.5f)), Build("FBX_Lit", new Vector3(1, 0.5f, 6), 90) }
            .Select(p => (p.GetComponent<buildingComponent>().buildingComponentName, p.transform.position, p.transform.rotation)).ToArray();
        // The save's folder name, read from the lobby before the host stops.
        string world = SteamLobby.instance.hostAddress2;
        // A seed planted and the hammer's preview up, both under the manager too, are not placed pieces.
        Look(new Vector3(4, 0, 3), new Vector3(4, 1.6f, 1));
        // B and Numpad2 plant a flax seed and B again leaves seed mode; then the hammer's preview
        // is put up too.
        Tap(Key.B); Tap(Key.Numpad2);
        Click(Mouse.current.leftButton);
        Tap(Key.B);
        HammerInHand();
        Pick("FBX_Mur");
        Assert.NotNull(Preview);
        Assert.NotNull(Manager.Find("SeedFlaxPlant(Clone)"));

        // Stopping the host writes the building file: an empty first line, then the first
        // foundation's name and, among its values, 0, 0, 6.
        NetworkManager.singleton.StopHost();
        string[] lines = System.IO.File.ReadAllText(System.IO.Path.Combine(dataFolder, world, "WorldData_Building.txt")).Split('\n');
        Assert.Equal(new[] { "", "FBX_Fondation", "4", "0", "0", "6" }, lines.Take(6));

        // A new game: the save is chosen in the main menu, Play hosts that world.
        World.Register();
        World.Boot();
        MainMenuManager.instance.saveNameLobby = world;
        player = World.Play();
        Assert.Equal(world, SteamLobby.instance.hostAddress2);
        // Manager children past the first must match the four pieces in order, by name, position
        // within 0.01 and turn within 0.1 degrees: the seed and the preview were not saved.
        var rebuilt = Manager.Cast<Transform>().Skip(1).Select(t => (t.GetComponent<buildingComponent>().buildingComponentName, t.position, t.rotation)).ToArray();
        Assert.Equal(built.Length, rebuilt.Length);
        for (int i = 0; i < built.Length; i++)
        {
            Assert.Equal(built[i].buildingComponentName, rebuilt[i].buildingComponentName);
            Near(built[i].position, rebuilt[i].position);
            Assert.True(Quaternion.Angle(built[i].rotation, rebuilt[i].rotation) < 0.1f);
        }
        // A joining guest adds no pieces.
        World.Join(1, "Guest");
        Assert.Equal(built.Length, Manager.childCount - 1);
        Assert.Equal("", Errors());

        // More than a thousand pieces are all saved.
        for (int i = 0; i < 1000; i++) Builder.CreateBuilding(new Vector3(i * 3, 0, 60), "FBX_Sol", Quaternion.identity);
        NetworkManager.singleton.StopHost();
        // With 1004 pieces the file splits into 1 + 9 * 1004 = 9037 lines, nine per piece.
        Assert.Equal(1 + 9 * (built.Length + 1000), System.IO.File.ReadAllText(System.IO.Path.Combine(dataFolder, world, "WorldData_Building.txt")).Split('\n').Length);
    }

    [Fact]
    public void J20_plant_a_seed_watch_it_grow_and_harvest_it()
    {
        StartWorld();
        Look(new Vector3(2, 0, 5), new Vector3(2, 1.6f, 3));
        // B and Numpad2 choose the flax seed; a left click plants it at the aimed spot.
        Tap(Key.B); Tap(Key.Numpad2);
        Click(Mouse.current.leftButton);
        GameObject plant = Manager.Cast<Transform>().Single(t => t.name == "SeedFlaxPlant(Clone)" && t.GetComponent<NetworkIdentity>().netId != 0).gameObject;
        Near(new Vector3(2, 0, 5), plant.transform.position);
        Tap(Key.B);
        // One digit per child of the plant, 1 where active: the stage shown.
        string Phase() => string.Join("", plant.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf ? "1" : "0"));
        Assert.Equal("100", Phase());

        // Every 4 s the next stage shows; only in the last are the ItemObject and collider on, so
        // the plant can be picked.
        Run(4);
        Assert.Equal("010", Phase());
        Assert.False(plant.GetComponent<ItemObject>().enabled);
        Run(4);
        Assert.Equal("001", Phase());
        Assert.True(plant.GetComponent<ItemObject>().enabled && plant.GetComponent<CapsuleCollider>().enabled);

        // Harvesting gives 2 flax and removes the plant.
        Interact(new Vector3(2, 0.5f, 5), new Vector3(2, 1.6f, 3));
        Frame();
        Assert.Equal(2, Count("Flax"));
        Assert.False(plant);
        Assert.Equal("", Errors());
    }

    /// <summary>
    /// Any material other than the buildable one counts as red here.
    /// </summary>
    bool Green => Preview.GetComponent<Renderer>().material == World.BuildableMaterial;

    [Fact]
    public void Placing_needs_free_room_a_piece_to_join_and_the_resources()
    {
        StartWorld();
        // 8 wood: the first foundation leaves 4.
        HammerInHand(wood: 8);
        Pick("FBX_Fondation");
        Look(new Vector3(0, 0, 6), new Vector3(0, 1.6f, 2));
        Click(Mouse.current.leftButton);
        Assert.Equal(4, Count("Wood"));

        // Overlapping the placed foundation: red, and a click places and spends nothing.
        Look(new Vector3(0, 0, 7.8f), new Vector3(0, 3, 10));
        Assert.False(Green);
        Click(Mouse.current.leftButton);
        Assert.Single(Placed("FBX_Fondation"));
        Assert.Equal(4, Count("Wood"));
        // Aimed clear of the foundation's far side, the preview turns green.
        Look(new Vector3(0, 0, 9.5f), new Vector3(0, 3, 12));
        Assert.True(Green);

        // A wall needs a piece to stand on: red on the ground, green on the foundation's edge.
        Pick("FBX_Mur");
        Look(new Vector3(3, 0, 3), new Vector3(3, 1.6f, 0));
        Assert.False(Green);
        Click(Mouse.current.leftButton);
        Assert.Empty(Placed("FBX_Mur"));
        Look(new Vector3(0.1f, 0.25f, 7.4f), new Vector3(0, 1.6f, 4));
        Assert.True(Green);

        // Two wood left for a wall of three: red, nothing placed.
        Inventory.RemoveItem(World.Item("Wood"), 2);
        Frame();
        Assert.False(Green);
        Click(Mouse.current.leftButton);
        Assert.Empty(Placed("FBX_Mur"));
        Assert.Equal(2, Count("Wood"));
    }

    [Fact]
    public void Destroying_a_chest_drops_its_contents_and_a_bed_resets_the_respawn_point()
    {
        StartWorld();
        GameObject chest = Build("FBX_Coffre", new Vector3(0, 0.4f, 5));
        Build("FBX_Lit", new Vector3(3, 0.25f, 5));
        ChestInventory box = chest.GetComponent<ChestInventory>();
        // Two stacks put in through the chest's commands: 7 stones in slot 0 and 3 flint in slot
        // 4.
        foreach (var (item, n, slot) in new[] { ("Stone", 7, 0), ("Flint", 3, 4) })
        {
            box.CmdAddItemNameInChestInventory(item);
            box.CmdAddItemAmountInChestInventory(n);
            box.CmdAddSlotIDInChestInventory(slot);
        }
        // The chest is opened and closed again; using the bed moves the respawn point to it.
        Interact(new Vector3(0, 0.4f, 5), new Vector3(0, 1.6f, 3));
        Controller.CloseInventory();
        Interact(new Vector3(3, 0.25f, 5), new Vector3(3, 1.6f, 3));
        Transform respawn = NetworkManager.singleton.transform.GetChild(0);
        Near(new Vector3(3, 0.25f, 5), respawn.position);

        HammerInHand();
        Pick("FBX_Fondation");
        Look(new Vector3(0, 0.4f, 5), new Vector3(0, 1.6f, 3));
        // A middle click with the hammer destroys the chest and drops one bag per stack.
        Click(Mouse.current.middleButton);
        Assert.False(chest);
        var bags = Object.FindObjectsOfType<ItemObject>().Where(i => i.name == "Bag(Clone)").Select(i => i.itemName + " x" + i.quantity).OrderBy(b => b);
        Assert.Equal(new[] { "Flint x3", "Stone x7" }, bags);

        Look(new Vector3(3, 0.25f, 5), new Vector3(3, 1.6f, 3));
        // Destroying the bed moves the respawn point back to the fixed point the guest check
        // expects as well.
        Click(Mouse.current.middleButton);
        Assert.Empty(Placed("FBX_Lit"));
        Near(new Vector3(49.04f, 1.0249715f, -344.56824f), respawn.position);
        Assert.Equal("", Errors());
    }

    [Fact]
    public void A_guest_builds_destroys_and_plants_through_the_server()
    {
        StartWorld();
        GameObject guest = World.Join(1, "Guest");
        Builder builder = guest.GetComponent<Builder>();
        int spawned = NetworkServer.spawned.Count;
        // An unknown name and an item that is not a building piece spawn nothing.
        builder.CreateBuilding(new Vector3(5, 0, 5), "Nope", Quaternion.identity);
        builder.CreateBuilding(new Vector3(5, 0, 5), "Wood", Quaternion.identity);
        Assert.Equal(spawned, NetworkServer.spawned.Count);

        // The guest's destroy reaches its own pieces only, with the effect; its bed resets the respawn point.
        GameObject hosts = Build("FBX_Fondation", new Vector3(0, 0, 6));
        // Host's foundation, then the guest's foundation and bed; the respawn point is put on the
        // guest's bed.
        GameObject floor = Build("FBX_Fondation", new Vector3(6, 0, 6), by: builder);
        GameObject bed = Build("FBX_Lit", new Vector3(6, 0.25f, 2), by: builder);
        Transform respawn = NetworkManager.singleton.transform.GetChild(0);
        respawn.position = bed.transform.position;
        // The guest's destroy command for all three: only its own pieces go.
        foreach (GameObject piece in new[] { hosts, floor, bed })
            builder.Call("CmdDestroyBuilding", piece.GetComponent<NetworkIdentity>().netId);
        Frame();
        Assert.True(hosts && !floor && !bed);
        Assert.NotNull(GameObject.Find("VFXBuildingDestruction(Clone)"));
        Near(new Vector3(49.04f, 1.0249715f, -344.56824f), respawn.position);

        // The guest's client plants its own seed where it aims.
        guest.GetComponent<SeedPlanter>().Call("CmdPlantSeed", new Vector3(4, 0, 2), 1, Quaternion.Euler(0, 30, 0));
        // Planted at the sent spot with the sent 30 degree turn.
        Transform plant = Manager.Find("SeedFlaxPlant(Clone)");
        Near(new Vector3(4, 0, 2), plant.position);
        Assert.Equal(30, plant.rotation.eulerAngles.y, 1);
        Assert.Equal("", Errors());
    }

    [Fact]
    public void BuildingTest_preview_sits_on_the_surface_aimed_at()
    {
        StartWorld();
        // A floor twice as thick as its model, over a foundation tilted by a degree: on top, not beside it.
        World.BuildingPieces[1].transform.localScale = new Vector3(1, 2, 1);
        Builder.CreateBuilding(new Vector3(0, 0, 6), "FBX_Fondation", Quaternion.Euler(-1, 0, 0));
        Look(new Vector3(0, 0.25f, 6), new Vector3(0, 1.6f, 4));
        Tap(Key.P); Tap(Key.Numpad2); Frame();
        // On the tilted foundation's top, the doubled floor preview stands about 0.45 up, within
        // 0.05.
        Assert.True(Vector3.Distance(new Vector3(0, 0.45f, 6), TestPreview("FBX_Sol").position) < 0.05f);

        // A chest whose model is its child, beside a child without a renderer: on the ground.
        GameObject chest = World.BuildingPieces[6];
        // BuildingPieces[6] is the chest; without its own renderer and with an empty Hinge child,
        // Numpad7 selects it and its preview sits 0.4 above the ground.
        Object.DestroyImmediate(chest.GetComponent<MeshRenderer>());
        global::Build.Obj("Hinge", chest.transform);
        Look(new Vector3(3, 0, 3), new Vector3(3, 1.6f, 1));
        Tap(Key.Numpad7); Frame();
        Near(new Vector3(3, 0.4f, 3), TestPreview("FBX_Coffre").position);
        Assert.Equal("", Errors());
    }
}
