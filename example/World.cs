/*
 * Builds, in code, the engine-side setup that the scripts expect to find, and drives a fresh
 * engine into a hosted game. Register resets the host and clears the item table so it can run
 * again. It then names the layers, creates the shared items and each area's assets, and builds the
 * loading screen and the player UI prefab before the player prefab. Last, it registers the three
 * scenes by their builder methods. Boot, then Play, step frames through RunUntil until each stage
 * is reached, and StartHostedWorld runs the three in that order. Join adds another connection's
 * player to the running host, and the static fields and the item table are shared by all of these.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using static Build;

/// <summary>
/// Unity's part of the game: the project's layers, the Resources folder, the prefabs and the scenes
/// (0 the boot scene, 1 the main menu, 2 the world "DemoScene"), built in code with only the objects,
/// names and fields that the scripts look up. The example and the tests start from here.
/// </summary>
public static partial class World
{
    #region Layers
    /// <summary>
    /// These constants serve both for naming layers in Register and for building masks in Player,
    /// e.g. 1 &lt;&lt; GroundLayer is 8 and 1 &lt;&lt; InteractableLayer is 512.
    /// </summary>
    public const int GroundLayer = 3;
    public const int InteractableLayer = 9;
    public const int BuildingLayer = 12;
    public const int PlayerLayer = 13;
    public const int BuildingComponentLayer = 14;
    #endregion

    /// <summary>The player prefab the network manager spawns for each connection.</summary>
    public static GameObject PlayerPrefab;
    /// <summary>
    /// Register builds this before PlayerPrefab, because Player() hands it to PlayerSetup.
    /// </summary>
    public static GameObject PlayerUIPrefab;

    /// <summary>
    /// Keyed by asset name. NewItem overwrites an entry with the same name, Register clears the
    /// table, and Item(name) throws KeyNotFoundException for a name never created.
    /// </summary>
    static readonly Dictionary<string, Item> items = new Dictionary<string, Item>();

    /// <summary>An item asset by its asset name.</summary>
    public static Item Item(string name) => items[name];

    #region Areas
    // Each area of the game (World.<Area>.cs) adds its assets, the parts of the player and of its UI,
    // and the objects of the menu and of the world that its jobs need.
    static partial void ChatAssets();
    static partial void ChatPlayer(GameObject player);
    static partial void ChatPlayerUI(GameObject ui, GameObject playerUI);
    static partial void ChatMainMenu(GameObject canvas);
    static partial void ChatWorld();
    static partial void BodyAssets();
    static partial void BodyPlayer(GameObject player);
    static partial void BodyPlayerUI(GameObject ui, GameObject playerUI);
    static partial void BodyMainMenu(GameObject canvas);
    static partial void BodyWorld();
    static partial void InventoryAssets();
    static partial void InventoryPlayer(GameObject player);
    static partial void InventoryPlayerUI(GameObject ui, GameObject playerUI);
    static partial void InventoryMainMenu(GameObject canvas);
    static partial void InventoryWorld();
    static partial void BuildingAssets();
    static partial void BuildingPlayer(GameObject player);
    static partial void BuildingPlayerUI(GameObject ui, GameObject playerUI);
    static partial void BuildingMainMenu(GameObject canvas);
    static partial void BuildingWorld();
    static partial void SettingsAssets();
    static partial void SettingsPlayer(GameObject player);
    static partial void SettingsPlayerUI(GameObject ui, GameObject playerUI);
    static partial void SettingsMainMenu(GameObject canvas);
    static partial void SettingsWorld();
    static partial void CreaturesAssets();
    static partial void CreaturesPlayer(GameObject player);
    static partial void CreaturesPlayerUI(GameObject ui, GameObject playerUI);
    static partial void CreaturesMainMenu(GameObject canvas);
    static partial void CreaturesWorld();
    static partial void NpcAssets();
    static partial void NpcPlayer(GameObject player);
    static partial void NpcPlayerUI(GameObject ui, GameObject playerUI);
    static partial void NpcMainMenu(GameObject canvas);
    static partial void NpcWorld();
    static partial void MenusAssets();
    static partial void MenusPlayer(GameObject player);
    static partial void MenusPlayerUI(GameObject ui, GameObject playerUI);
    static partial void MenusMainMenu(GameObject canvas);
    static partial void MenusWorld();

    /// <summary>
    /// Each Area method calls the same hook of all eight areas in a fixed order: Chat, Body,
    /// Inventory, Building, Settings, Creatures, Npc, Menus. A partial method with no implementing
    /// part is removed by the compiler along with its calls, so an area without a file costs
    /// nothing.
    /// </summary>
    static void AreaAssets() { ChatAssets(); BodyAssets(); InventoryAssets(); BuildingAssets(); SettingsAssets(); CreaturesAssets(); NpcAssets(); MenusAssets(); }
    static void AreaPlayer(GameObject p) { ChatPlayer(p); BodyPlayer(p); InventoryPlayer(p); BuildingPlayer(p); SettingsPlayer(p); CreaturesPlayer(p); NpcPlayer(p); MenusPlayer(p); }
    /// <summary>
    /// ui is the whole canvas prefab and p its "PlayerUI" child, which holds the heads-up display.
    /// </summary>
    static void AreaPlayerUI(GameObject ui, GameObject p) { ChatPlayerUI(ui, p); BodyPlayerUI(ui, p); InventoryPlayerUI(ui, p); BuildingPlayerUI(ui, p); SettingsPlayerUI(ui, p); CreaturesPlayerUI(ui, p); NpcPlayerUI(ui, p); MenusPlayerUI(ui, p); }
    static void AreaMainMenu(GameObject c) { ChatMainMenu(c); BodyMainMenu(c); InventoryMainMenu(c); BuildingMainMenu(c); SettingsMainMenu(c); CreaturesMainMenu(c); NpcMainMenu(c); MenusMainMenu(c); }
    static void AreaWorld() { ChatWorld(); BodyWorld(); InventoryWorld(); BuildingWorld(); SettingsWorld(); CreaturesWorld(); NpcWorld(); MenusWorld(); }
    #endregion

    /// <summary>A fresh engine with the project's layers, Resources and scenes registered.</summary>
    public static void Register()
    {
        // Resetting the host and clearing the item table first lets Register run again, such as
        // once per test, without keeping items from an earlier run.
        Host.Reset();
        items.Clear();
        Application.quitRequested = false;
        // Layers 6, 7, 8, 10 and 11 have no constant here and are known only by these names.
        LayerMask.SetLayerName(GroundLayer, "Ground");
        LayerMask.SetLayerName(6, "Vegetation");
        LayerMask.SetLayerName(7, "Grass");
        LayerMask.SetLayerName(8, "Trees");
        LayerMask.SetLayerName(InteractableLayer, "Interactable");
        LayerMask.SetLayerName(10, "Enemies");
        LayerMask.SetLayerName(11, "Boss");
        LayerMask.SetLayerName(BuildingLayer, "Building");
        LayerMask.SetLayerName(PlayerLayer, "Player");
        LayerMask.SetLayerName(BuildingComponentLayer, "BuildingComponent");

        // CoreItems runs before AreaAssets so that areas can fetch the shared items through
        // Item(name) and give them their prefab and values.
        CoreItems();
        AreaAssets();
        Resources.Register("LoadingScreen", LoadingScreen());
        // This order matters: built after Player(), PlayerUIPrefab would still be null, or an
        // earlier run's prefab, when PlayerSetup stores it.
        PlayerUIPrefab = PlayerUI();
        PlayerPrefab = Player();

        // Each scene is registered with the method that builds its objects. The enum values give
        // the main menu and world indices.
        SceneManager.Register(0, "Boot", BootScene);
        SceneManager.Register((int)SceneIndexes.MainMenu, "MainMenu", MainMenu);
        SceneManager.Register((int)SceneIndexes.InGame, "DemoScene", DemoScene);
    }

    #region Start
    /// <summary>Unity loads the first scene; its loading manager brings up the main menu.</summary>
    public static void Boot()
    {
        // Scene 0 builds the LoadingManager that LoadingManager.Instance returns on the next line.
        SceneManager.LoadScene(0);
        LoadingManager.Instance.LoadMainMenu();
        // Waits up to 10 s for the menu canvas to exist and for the black fade to be fully clear,
        // with alpha exactly 0.
        RunUntil(() => GameObject.Find("MainMenuCanvas") != null && LoadingManager.Instance.loadingScreen.blackscreen.color.a == 0, 10);
    }

    /// <summary>Play in the main menu: the world loads, the host starts and the intro is skipped.</summary>
    public static GameObject Play()
    {
        // Needs Boot to have run first; without the menu canvas, Find returns null and this line
        // throws.
        GameObject.Find("MainMenuCanvas").GetComponent<MenuManagement>().PlayGame();
        // && binds tighter than ||, so this stops either when the intro video plays or when the
        // local player exists and loading is over, whichever comes first, within 20 s.
        RunUntil(() => LoadingManager.Instance.loadingScreen.videoPlayer.isPlaying || NetworkClient.localPlayer != null && !LoadingManager.Instance.IsLoading, 20);
        if (LoadingManager.Instance.loadingScreen.videoPlayer.isPlaying)
        {
            // Enter is held for one 0.02 s frame, then released.
            Keyboard.current.Press(Key.Enter);
            Host.Frame(0.02f);
            Keyboard.current.Release(Key.Enter);
        }
        // Waits up to 10 s for loading to end and the fade to clear, then runs 0.1 s more before
        // returning.
        RunUntil(() => !LoadingManager.Instance.IsLoading && LoadingManager.Instance.loadingScreen.blackscreen.color.a == 0, 10);
        Host.Run(0.1f);
        // By now the host's local player must exist; otherwise this throws.
        return NetworkClient.localPlayer.gameObject;
    }

    /// <summary>From a fresh engine to the host's player in the world.</summary>
    public static GameObject StartHostedWorld()
    {
        // Register, Boot, then Play: each step needs what the previous one built.
        Register();
        Boot();
        return Play();
    }

    /// <summary>Runs frames until the condition holds, or fails after the given seconds.</summary>
    public static void RunUntil(Func<bool> condition, float seconds, float deltaTime = 0.02f)
    {
        // The condition is checked before every frame, so one that already holds runs no frame.
        // With seconds 10 and deltaTime 0.02, t passes 10 after about 500 frames, and the check
        // then throws instead of stepping again.
        for (float t = 0; !condition(); t += deltaTime)
        {
            if (t > seconds) throw new TimeoutException("The game did not get there in " + seconds + " s");
            Host.Frame(deltaTime);
        }
    }

    /// <summary>Another player joins the host's session.</summary>
    public static GameObject Join(int connectionId, string username)
    {
        // The connection id also places the player, 2 units per id along x; id 3 spawns at (6, 0,
        // 0), so joined players do not overlap each other or the host at the origin.
        var conn = new NetworkConnectionToClient(connectionId);
        GameObject player = UnityEngine.Object.Instantiate(PlayerPrefab, Vector3.right * 2 * connectionId, Quaternion.identity);
        NetworkServer.AddPlayerForConnection(conn, player);
        player.GetComponent<PlayerController>().Call("CmdSetupPlayer", username); // as the joining client sends its name
        ChoosePlayer skin = player.GetComponent<ChoosePlayer>();
        if (skin.enabled) skin.Call("CmdSetSkinPlayer", skin.choosePlayerSkin); // and its skin, from its own Start
        // One frame lets the commands above take effect before the player is returned.
        Host.Frame(0.02f);
        return player;
    }
    #endregion

    #region Items
    /// <summary>An item asset in Resources/ScriptableObjects/folder, as ScriptableDictionnary loads them.</summary>
    public static Item NewItem(string folder, string name, Action<Item> init = null)
    {
        // Name, itemName and id all take the same string. Defaults are a stack of 20, a weight of
        // 1 and an icon named name + "Icon".
        Item item = ScriptableObject.CreateInstance<Item>();
        item.name = name;
        item.itemName = name;
        item.id = name;
        item.maxStackQuantity = 20;
        item.weight = 1;
        item.icon = new Sprite { name = name + "Icon" };
        // init runs after the defaults, so it can override them. It also runs before the item is
        // stored and registered, so both see its values. The asset path is
        // "ScriptableObjects/<folder>/<name>", e.g. "ScriptableObjects/Tools/Axe".
        init?.Invoke(item);
        items[name] = item;
        Resources.Register("ScriptableObjects/" + folder + "/" + name, item);
        return item;
    }

    /// <summary>The items more than one area uses; each area gives them the prefab and values its jobs need.</summary>
    static void CoreItems()
    {
        // Resources stack to 50 and get a world prefab, with only Wood keeping its model in a
        // child. Tools and gear stack to 1, tools weigh 5 and gear gives 5 armor. Water is
        // consumable but not food. Each lambda runs inside NewItem at once, so its captured loop
        // variable is the current one.
        foreach (string resource in new[] { "Wood", "Stone", "Flint", "Fur", "Leather", "Flax" })
            NewItem("ResourceHarvestable", resource, i => { i.isResource = true; i.maxStackQuantity = 50; i.prefab = WorldItem(resource, resource == "Wood"); });
        foreach (string tool in new[] { "Axe", "Pickaxe", "Knife", "Spear", "Hammer" })
            NewItem("Tools", tool, i => { i.isCraftable = true; i.isTool = true; i.maxStackQuantity = 1; i.weight = 5; });
        foreach (string food in new[] { "Berry", "Meat", "Water" })
            NewItem("Food", food, i => { i.isConsumable = true; i.isFood = food != "Water"; });
        foreach (string gear in new[] { "Helmet", "Chestplate", "Pants", "Boots" })
            NewItem("Gear", gear, i => { i.isCraftable = true; i.isArmor = true; i.maxStackQuantity = 1; i.armor = 5; });
    }

    /// <summary>An item lying in the world, on the interactable layer, that a player picks up.</summary>
    public static GameObject WorldItem(string itemName, bool modelInChild)
    {
        // Put on the interactable layer so that the player's interactableMask (1 << 9) hits it.
        // The rigidbody is kinematic and the ItemObject starts with a quantity of 1.
        GameObject go = Prefab(itemName + "Item", layer: InteractableLayer);
        go.Add<NetworkIdentity>();
        go.Add<BoxCollider>();
        go.Add<Rigidbody>().isKinematic = true;
        go.Add<ItemObject>().itemName = itemName;
        go.GetComponent<ItemObject>().quantity = 1;
        // With modelInChild the renderer and outline go on a child named "Model", otherwise on the
        // root. In both cases the renderer's last material is the outline.
        GameObject model = modelInChild ? Obj("Model", go.transform, layer: InteractableLayer) : go;
        model.Add<MeshRenderer>().sharedMaterials = new[] { new Material(), OutlineMaterial() };
        model.Add<Outline>();
        return go;
    }

    /// <summary>The outline material a renderer ends with; it starts with its shader's properties.</summary>
    public static Material OutlineMaterial()
    {
        // Both shader flags start at 0, so the outline and skill effect start off.
        var m = new Material { name = "Outline" };
        m.SetInt("_SkillActive", 0);
        m.SetInt("_OutlineActive", 0);
        return m;
    }

    /// <summary>A bag dropped in the world, for any item.</summary>
    static GameObject Bag()
    {
        // The empty item name gives a generic world item. Because modelInChild is false, the root
        // already has a renderer, and a "Model" child gets a second one below.
        GameObject bag = WorldItem("", false);
        bag.name = "Bag";
        // Unlike the other world items, the bag's rigidbody is not kinematic, so physics moves it.
        bag.GetComponent<Rigidbody>().isKinematic = false;
        // A bag of wood or berries looks for its mesh on its first child, as those items' own prefabs keep it.
        Obj("Model", bag.transform, layer: InteractableLayer).Add<MeshRenderer>().sharedMaterials = new[] { new Material(), OutlineMaterial() };
        return bag;
    }
    #endregion

    #region Boot and loading screen
    static void BootScene()
    {
        // The boot scene holds only the LoadingManager, tagged "LoadingManager", that Boot and
        // Play reach through LoadingManager.Instance.
        Obj("LoadingManager", tag: "LoadingManager").Add<LoadingManager>();
    }

    static GameObject LoadingScreen()
    {
        // The black screen starts as transparent black (alpha 0), which is what Boot waits for.
        // The loading sprite and intro image start disabled.
        GameObject root = Prefab("LoadingScreen", ui: true);
        LoadingScreen screen = root.Add<LoadingScreen>();
        screen.blackscreen = Ui("Blackscreen", root.transform).Add<Image>();
        screen.blackscreen.color = new Color(0, 0, 0, 0);
        screen.loadingSprite = Ui("LoadingSprite", root.transform).Add<Image>();
        screen.loadingSprite.enabled = false;
        GameObject intro = Ui("Intro", root.transform);
        screen.introImage = intro.Add<RawImage>();
        screen.introImage.enabled = false;
        // The intro music is set to play when its object is enabled and stop when it is disabled,
        // but the emitter itself starts disabled.
        StudioEventEmitter music = intro.Add<StudioEventEmitter>();
        music.EventReference = new EventReference { Path = "event:/Music/Intro" };
        music.PlayEvent = EmitterGameEvent.ObjectEnable;
        music.StopEvent = EmitterGameEvent.ObjectDisable;
        music.enabled = false;
        screen.videoPlayer = intro.Add<VideoPlayer>();
        // The intro video is 30 s long, longer than Play's 20 s wait; Play stops waiting as soon
        // as the video is playing and skips it.
        screen.videoPlayer.clipLength = 30;
        return root;
    }
    #endregion

    #region Main menu
    static void MainMenu()
    {
        Obj("EventSystem").Add<EventSystem>();

        // The network manager carries the player prefab, so Register must have built PlayerPrefab
        // before this scene loads. SteamLobby gets the user name "Host" and PlayerSelectInfo marks
        // this side as hosting.
        GameObject manager = Obj("@NetworkManager 1", tag: "NetworkManagerSteam");
        CustomNetworkManager network = manager.Add<CustomNetworkManager>();
        network.playerPrefab = PlayerPrefab;
        manager.Add<SteamLobby>().nameUser = "Host";
        manager.Add<PlayerSelectInfo>().isHosting = true;
        Obj("RespawnPoint", manager.transform).transform.position = new Vector3(0, 0, 0);

        // Boot and Play find the menu by this exact name, "MainMenuCanvas".
        GameObject canvas = Ui("MainMenuCanvas", null);
        canvas.Add<MainMenuManager>().newLobby = false;
        MenuManagement menu = canvas.Add<MenuManagement>();
        Ui("MenuVideo", canvas.transform).Add<VideoPlayer>().clipLength = 10;
        GameObject main = Ui("MainMenu", canvas.transform);
        GameObject settings = Ui("SettingsMenu", canvas.transform);
        GameObject play = Ui("PlayMenu", canvas.transform);
        GameObject credit = Ui("CreditMenu", canvas.transform);
        credit.Add<Image>();
        GameObject graphics = Ui("GraphicsSettings", settings.transform);
        GameObject controls = Ui("ControlsSettings", settings.transform);
        // Set assigns fields by their name string and returns the component, which lets the calls
        // chain. Three credit sprites are given for the credit background.
        menu.Set("mainMenu", main).Set("settingsMenu", settings).Set("playMenu", play).Set("creditMenu", credit)
            .Set("graphicsSettings", graphics).Set("controlsSettings", controls)
            .Set("creditBackground", new[] { new Sprite { name = "Credit0" }, new Sprite { name = "Credit1" }, new Sprite { name = "Credit2" } });
        Settings(settings.transform);
        // Only the main menu and the menu video stay active. GraphicsSettings keeps its own active
        // flag, so it is hidden only through its inactive parent, while ControlsSettings starts
        // off itself.
        settings.SetActive(false);
        play.SetActive(false);
        credit.SetActive(false);
        controls.SetActive(false);
        // Areas add to the canvas last, after every standard child exists.
        AreaMainMenu(canvas);
    }

    /// <summary>The settings panel: volume and mouse sensitivity sliders.</summary>
    static void Settings(Transform parent)
    {
        // Shared by the main menu and the pause menu, so both get a SettingManager with the same
        // four sliders. The local Slider function makes a child of that name holding a Slider.
        GameObject panel = Ui("Settings", parent);
        SettingManager setting = panel.Add<SettingManager>();
        Slider Slider(string name) => Ui(name, panel.transform).Add<Slider>();
        setting.Set("SliderMouse", Slider("SliderMouse")).Set("SliderVolumeMaster", Slider("SliderVolumeMaster"))
            .Set("SliderVolumeMusic", Slider("SliderVolumeMusic")).Set("SliderVolumeSoundEffect", Slider("SliderVolumeSoundEffect"));
    }
    #endregion

    #region World scene
    static void DemoScene()
    {
        // The box is 1000 × 1 × 1000 with its center at y = -0.5, so it spans -1 to 0 and its top
        // face is the y = 0 plane that players stand on.
        GameObject ground = Obj("Ground", layer: GroundLayer);
        BoxCollider groundBox = ground.Add<BoxCollider>();
        groundBox.size = new Vector3(1000, 1, 1000);
        groundBox.center = new Vector3(0, -0.5f, 0);

        // Tagged MainCamera, placed at eye height 1.6 and 4 units behind the origin.
        GameObject camera = Obj("Main Camera", tag: "MainCamera");
        camera.Add<Camera>();
        camera.Add<CullingCam>();
        camera.transform.position = new Vector3(0, 1.6f, -4);
        Obj("FreeLook").Add<CinemachineFreeLook>();

        Obj("Day Night Cycle").Add<DayNightCycle>().timeOfDay = 0.1f;

        GameObject buildingManager = Obj("@BuildingManager");
        buildingManager.Add<NetworkIdentity>();
        buildingManager.Add<saveBuilding>();

        // An empty object; only its name exists in the scene.
        Obj("Terrain_Village");
        AreaWorld();
    }
    #endregion

    #region Player
    static GameObject Player()
    {
        // The character controller is centered at y = 1 with a height of 2, so it spans 0 to 2 and
        // its feet sit at the player's origin. The capsule collider shares the same center.
        GameObject player = Prefab("Player", "Player", PlayerLayer);
        player.Add<NetworkIdentity>();
        player.Add<NetworkTransform>();
        CharacterController body = player.Add<CharacterController>();
        body.center = new Vector3(0, 1, 0);
        body.height = 2;
        player.Add<CapsuleCollider>().center = new Vector3(0, 1, 0);
        // Input starts disabled, with "Player" as its default map.
        PlayerInput input = player.Add<PlayerInput>();
        input.actions = InputActions();
        input.defaultActionMap = "Player";
        input.enabled = false;

        // Children by index: 0 the body with the skin, 1 the name plate, 2 the first-person camera target.
        GameObject model = Obj("Body", player.transform, layer: PlayerLayer);
        // Children are created in call order, so a new child must go after FpsTarget to keep the
        // indexes listed above.
        Obj("Skin", model.transform);
        GameObject floating = Obj("FloatingInfo", player.transform);
        GameObject textBg = Obj("TextBg", floating.transform);
        TextMeshProUGUI nameText = Obj("Name", floating.transform).Add<TextMeshProUGUI>();
        Obj("FpsTarget", player.transform).transform.localPosition = new Vector3(0, 1.6f, 0.2f);
        Transform groundCheck = Obj("GroundCheck", player.transform).transform;
        Transform lookAt = Obj("LookAt", player.transform).transform;
        lookAt.localPosition = new Vector3(0, 1.5f, 0);
        // The hand is a trigger box in front and to the right of the player, at y = 1.2.
        GameObject hand = Obj("Hand", player.transform);
        hand.transform.localPosition = new Vector3(0.4f, 1.2f, 0.4f);
        hand.Add<BoxCollider>().isTrigger = true;
        // Armor slots follow the same order as the Gear items: helmet, chest, pants, boots.
        GameObject[] armors = { Obj("HelmetSlot", player.transform), Obj("ChestSlot", player.transform), Obj("PantsSlot", player.transform), Obj("BootsSlot", player.transform) };
        // The first-person camera starts inactive, with its script disabled.
        GameObject fps = Obj("FpsCamera", player.transform);
        fps.Add<CinemachineVirtualCamera>();
        fps.Add<camerafpsScript>().enabled = false;
        fps.SetActive(false);

        NetworkAnimator netAnimator = player.Add<NetworkAnimator>();
        PlayerController controller = player.Add<PlayerController>();
        controller.interactionText = Obj("InteractionText", player.transform);
        controller.interactionText.SetActive(false);
        controller.floatingInfo = floating;
        controller.textBg = textBg;
        controller.playerNameText = nameText;
        controller.handInPlayerRig = hand;
        // The fields are private and set by name. The masks hold one layer each: ground 8 and
        // interactables 512. A new bag prefab is built on each Player() call, and the sounds are
        // paths like "event:/Step".
        controller.Set("groundCheck", groundCheck).Set("LookAt", lookAt)
            .Set("groundMask", (LayerMask)(1 << GroundLayer)).Set("interactableMask", (LayerMask)(1 << InteractableLayer))
            .Set("armors", armors).Set("fpsCamera", fps.GetComponent<CinemachineVirtualCamera>()).Set("camerafps", fps)
            .Set("bagPrefab", Bag()).Set("VFXQuestCompleted", Vfx("QuestCompleted"))
            .Set("fmodStepEvent", Sound("Step")).Set("fmodAttackEvent", Sound("Attack")).Set("fmodEatEvent", Sound("Eat"))
            .Set("fmodHurtEvent", Sound("Hurt")).Set("fmodChestOpenEvent", Sound("ChestOpen")).Set("fmodChestCloseEvent", Sound("ChestClose"))
            .Set("fmodInteractableEvent", Sound("Interactable"));
        player.Add<PlayerHability>().Set("VFXGetHit", Vfx("GetHit"));
        PlayerInventory inventory = player.Add<PlayerInventory>();
        // The hotbar in Inventory() is given 10 slots, matching inventorySize.
        inventory.Set("inventorySize", 10).Set("bigInventorySize", 20);
        player.Add<Builder>();
        ChoosePlayer skin = player.Add<ChoosePlayer>();
        // The default skin is DOGGO; the prefab array lists Doggo, Rabbit, Monkey and Feline in
        // that order.
        skin.choosePlayerSkin = ChooseSkinPlayer.DOGGO;
        skin.Set("prefabsSkinPlayer", new[] { Skin("Doggo", netAnimator), Skin("Rabbit", netAnimator), Skin("Monkey", netAnimator), Skin("Feline", netAnimator) });
        // Reads PlayerUIPrefab, so PlayerUI() must already have run.
        player.Add<PlayerSetup>().Set("playerUIPrefab", PlayerUIPrefab);
        AreaPlayer(player);
        return player;
    }

    /// <summary>A skin model: its animator drives the player's animations.</summary>
    static GameObject Skin(string name, NetworkAnimator netAnimator)
    {
        GameObject skin = Prefab(name);
        Animator animator = skin.Add<Animator>();
        // The skin's animator controller holds a single clip, named "Throw".
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Throw" } } };
        skin.Add<AutoRootChoosePlayer>();
        skin.Add<AnimEvenPlayer>();
        return skin;
    }

    /// <summary>The game's input actions: the maps the scripts switch between and the actions they read.</summary>
    static InputActionAsset InputActions()
    {
        // Four maps are created. Only the UI map gets actions here, Next and Pause, so the default
        // "Player" map starts empty.
        InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
        foreach (string name in new[] { "Player", "UI", "Chat", "Death" })
            asset.actionMaps.Add(new InputActionMap(name));
        asset.FindActionMap("UI").AddAction("Next");
        asset.FindActionMap("UI").AddAction("Pause");
        return asset;
    }

    /// <summary>
    /// Sound("Step") gives the path "event:/Step".
    /// </summary>
    public static EventReference Sound(string name) => new EventReference { Path = "event:/" + name };

    /// <summary>A visual effect: a network object that plays nothing.</summary>
    public static GameObject Vfx(string name)
    {
        // The name is prefixed, so Vfx("GetHit") makes "VFXGetHit".
        GameObject vfx = Prefab("VFX" + name);
        vfx.Add<NetworkIdentity>();
        return vfx;
    }
    #endregion

    #region Player UI
    static GameObject PlayerUI()
    {
        // The canvas root holds the managers and menus, while its "PlayerUI" child holds the HUD
        // handed to the areas.
        GameObject ui = Prefab("PlayerUICanvas", ui: true);
        ui.Add<UIManager>();
        GameObject playerUI = Ui("PlayerUI", ui.transform);

        PauseManager pause = ui.Add<PauseManager>();
        GameObject pauseMenu = Ui("PauseMenu", ui.transform);
        GameObject settingsMenu = Ui("SettingsMenu", ui.transform);
        GameObject graphics = Ui("GraphicsSettings", settingsMenu.transform);
        GameObject controls = Ui("ControlsSettings", settingsMenu.transform);
        // The same settings panel as in the main menu, built under the pause menu's settings page.
        // Pause and settings pages start hidden, and graphics stays active inside its hidden
        // parent.
        Settings(settingsMenu.transform);
        pause.Set("pauseMenu", pauseMenu).Set("settingsMenu", settingsMenu).Set("graphicsSettings", graphics).Set("controlsSettings", controls);
        pauseMenu.SetActive(false);
        settingsMenu.SetActive(false);
        controls.SetActive(false);

        GameObject respawnMenu = Ui("RespawnMenu", ui.transform);
        respawnMenu.SetActive(false);
        ui.Add<RespawnManager>().Set("respawnMenu", respawnMenu);

        // The loot pop-up has an Icon image plus Name and Quantity texts. LootPanel is created
        // under PlayerUI with no field pointing to it.
        ui.Add<ItemPopUpList>().Set("popUpTemplate", PopUp("LootPopUp", "Icon", "Name", "Quantity"));
        Ui("LootPanel", playerUI.transform);
        GameObject skillPanel = Ui("SkillPanel", playerUI.transform);
        // Skill pop-ups have Name and Level texts and are placed under SkillPanel.
        ui.Add<SkillPopUp>().Set("popUpTemplate", PopUp("SkillPopUp", "Name", "Level")).Set("popUpPanel", skillPanel.transform);

        GameObject demoEnd = Ui("DemoEndMenu", ui.transform);
        demoEnd.SetActive(false);
        ui.Add<DemoEnd>().Set("demoEndMenu", demoEnd);

        Bars(playerUI.transform);
        GameObject radial = Ui("RadialMenu", playerUI.transform);
        GameObject radialPanel = Ui("Entries", radial.transform);
        // Both menu and entries point at the same Entries panel, which starts hidden.
        radial.Add<RadialMenu>().Set("menu", radialPanel).Set("entries", radialPanel.transform).Set("entryPrefab", RadialEntry());
        radialPanel.SetActive(false);

        Inventory(ui.transform);
        AreaPlayerUI(ui, playerUI);
        return ui;
    }

    /// <summary>A pop-up with an image or a text per named child.</summary>
    static GameObject PopUp(string name, params string[] parts)
    {
        GameObject popUp = Prefab(name, ui: true);
        foreach (string part in parts)
        {
            GameObject child = Ui(part, popUp.transform);
            // Only a part named exactly "Icon" becomes an Image; every other part becomes a text.
            if (part == "Icon") child.Add<Image>(); else child.Add<TextMeshProUGUI>();
        }
        return popUp;
    }

    static GameObject RadialEntry()
    {
        GameObject entry = Prefab("RadialEntry", ui: true);
        entry.Add<Image>();
        entry.Add<Button>();
        Ui("Name", entry.transform).Add<TextMeshProUGUI>();
        return entry;
    }

    /// <summary>Health, stamina and special ability.</summary>
    static void Bars(Transform playerUI)
    {
        GameObject health = Ui("HealthBar", playerUI);
        // Set returns the bar component, so .buffs is assigned on it. The health bar gets 3 buff
        // slots and stamina 1; "heathText" is the field's name as it stands.
        health.Add<PlayerHealthBar>().Set("healthVisual", Ui("Fill", health.transform).Add<Image>())
            .Set("heathText", Ui("Text", health.transform).Add<TextMeshProUGUI>()).buffs = BuffSlots(health.transform, 3);
        GameObject stamina = Ui("StaminaBar", playerUI);
        stamina.Add<PlayerStaminaBar>().Set("stamVisual", Ui("Fill", stamina.transform).Add<Image>())
            .Set("StaminaText", Ui("Text", stamina.transform).Add<TextMeshProUGUI>()).buffs = BuffSlots(stamina.transform, 1);
        GameObject ability = Ui("SpecialAbility", playerUI);
        ability.Add<PlayerSpecialAbilityIcon>().Set("abilityIcon", Ui("Icon", ability.transform).Add<Image>())
            .Set("abilityCooldown", Ui("Cooldown", ability.transform).Add<TextMeshProUGUI>());
    }

    static GameObject[] BuffSlots(Transform bar, int count)
    {
        // Makes children Buff0 to Buff<count-1>, each with a background image, a masked Icon whose
        // mask graphic is hidden, and a Timer text. A count of 0 returns an empty array.
        var slots = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            slots[i] = Ui("Buff" + i, bar);
            slots[i].Add<Image>();
            GameObject icon = Ui("Icon", slots[i].transform);
            icon.Add<Image>();
            icon.Add<Mask>().showMaskGraphic = false;
            Ui("Timer", slots[i].transform).Add<TextMeshProUGUI>();
        }
        return slots;
    }

    /// <summary>The hotbar, the backpack and chest windows, the craft tab and the item held by the mouse.</summary>
    static void Inventory(Transform ui)
    {
        GameObject window = Ui("UI_Inventory", ui);
        InventoryManager manager = window.Add<InventoryManager>();
        GameObject craftTab = Ui("CraftTab", window.transform);
        manager.Set("craftTab", craftTab);

        // The held item lives under the canvas root, not in the window. Its icon ignores raycasts,
        // so clicks reach the slot under the cursor.
        GameObject mouse = Ui("MouseItem", ui);
        MouseItemData mouseItem = mouse.Add<MouseItemData>();
        mouseItem.itemSprite = Ui("Icon", mouse.transform).Add<Image>();
        mouseItem.itemSprite.raycastTarget = false;
        mouseItem.itemQuantity = Ui("Quantity", mouse.transform).Add<TextMeshProUGUI>();
        mouseItem.mouseInventorySlot = new InventorySlot();

        GameObject controllerObj = Ui("Controller", window.transform);
        InventoryController controller = controllerObj.Add<InventoryController>();
        // One slot prefab is shared by both dynamic inventories and cloned ten times into the
        // hotbar.
        InventorySlotUI slot = SlotPrefab();
        DynamicInventory Dynamic(string name)
        {
            GameObject go = Ui(name, controllerObj.transform);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 400);
            go.Add<Image>();
            return go.Add<DynamicInventory>().Set("slotItem", slot).Set("mouseInventoryItem", mouseItem);
        }
        controller.chestInventory = Dynamic("ChestInventory");
        controller.playerInventory = Dynamic("PlayerInventory");
        controller.chestInventoryBackgroundImage = Ui("ChestBackground", controllerObj.transform);
        controller.weightText = Ui("Weight", controllerObj.transform).Add<TextMeshProUGUI>();
        // Must follow Dynamic("PlayerInventory"), since it reads controller.playerInventory.
        mouseItem.dynamicInventory = controller.playerInventory.gameObject;

        GameObject hotbar = Ui("Hotbar", ui);
        var slots = new InventorySlotUI[10];
        for (int i = 0; i < slots.Length; i++)
            slots[i] = UnityEngine.Object.Instantiate(slot, hotbar.transform);
        StaticInventoryDisplay display = hotbar.Add<StaticInventoryDisplay>();
        display.Set("inventorySlots", slots).Set("armorText", Ui("Armor", hotbar.transform).Add<TextMeshProUGUI>()).Set("mouseInventoryItem", mouseItem);
        // The craft tab is hidden only after everything that references it is set.
        craftTab.SetActive(false);
    }

    /// <summary>An inventory slot: background, selection square, icon (with its mask) and quantity.</summary>
    static InventorySlotUI SlotPrefab()
    {
        GameObject slot = Prefab("Slot", ui: true);
        slot.Add<Image>();
        slot.Add<Button>();
        // The selection square starts disabled, so no slot looks selected at first. The icon's
        // Image, the one under its Mask, becomes itemSprite.
        Ui("SelectionSquare", slot.transform).Add<Image>().enabled = false;
        GameObject icon = Ui("Icon", slot.transform);
        icon.Add<Image>();
        icon.Add<Mask>();
        return slot.Add<InventorySlotUI>().Set("itemSprite", icon.GetComponent<Image>()).Set("itemQuantity", Ui("Quantity", slot.transform).Add<TextMeshProUGUI>());
    }
    #endregion
}
