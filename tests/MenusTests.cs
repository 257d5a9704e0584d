/*
 * Walks the game's menus end to end: main menu panels and exit, the fading scene loader with its
 * first-load intro, and the pause menu across a death and respawn. It also covers going back to
 * the menu and playing again, and saving and restoring the host's player in a chosen world folder.
 * Tests that start from the menu register and boot the game themselves; the others start a hosted
 * world through the base class. Buttons are pressed through their Button components and the pause
 * action through a Started callback context.
 */
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenusTests : GameTest
{
    static GameObject Find(string path) => GameObject.Find(path);
    /// <summary>
    /// Clicks the button on the named child of a panel.
    /// </summary>
    static void Click(Transform parent, string name) => parent.Find(name).GetComponent<Button>().Click();
    static InputAction.CallbackContext Started => new InputAction.CallbackContext(null, InputActionPhase.Started);

    [Fact]
    public void J1_main_menu_switches_panels_shows_credits_and_plays()
    {
        World.Register();
        World.Boot();
        Transform canvas = Find("MainMenuCanvas").transform;
        Transform main = canvas.Find("MainMenu"), settings = canvas.Find("SettingsMenu"), credit = canvas.Find("CreditMenu");

        // Settings replaces the main panel, its Controls tab hides the graphics settings, and Back
        // restores the main panel.
        Click(main, "SettingsButton");
        Assert.False(main.gameObject.activeSelf);
        Assert.True(settings.gameObject.activeSelf);
        Click(settings, "ControlsTab");
        Assert.True(settings.Find("ControlsSettings").gameObject.activeSelf);
        Assert.False(settings.Find("GraphicsSettings").gameObject.activeSelf);
        Click(settings, "SettingsBackButton");
        Assert.True(main.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);

        // Unity's random sequence is fixed before the credits open, so any random choice they make
        // repeats between runs.
        Random.InitState(3);
        Click(main, "CreditsButton");
        Assert.True(credit.gameObject.activeSelf);
        Assert.StartsWith("Credit", credit.GetComponent<Image>().sprite.name);

        Click(credit, "BackButton");
        Click(main, "ExitButton");
        // Exit only sets a quit request here, so the test goes on to Play from the same menu.
        Assert.True(Application.quitRequested);

        Click(main, "PlayButton");
        Click(canvas.Find("PlayMenu"), "StartButton");
        // Start sets loading at once; RunUntil then steps the game, with a limit of 20, until a
        // local player exists, and the world scene should be active.
        Assert.True(LoadingManager.Instance.IsLoading);
        World.RunUntil(() => NetworkClient.localPlayer != null, 20);
        Assert.Equal("DemoScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J2_loading_fades_loads_the_world_skips_the_intro_and_goes_back_to_the_menu()
    {
        World.Register();
        World.Boot();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The menu's background video plays from boot.
        Assert.True(Find("MainMenuCanvas").GetComponentInChildren<UnityEngine.Video.VideoPlayer>().isPlaying);
        LoadingScreen screen = LoadingManager.Instance.loadingScreen;

        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.InGame, SceneIndexes.MainMenu);
        Run(1f);
        // One second into the fade, the black screen should be about half opaque.
        Assert.InRange(screen.blackscreen.color.a, 0.4f, 0.6f);
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.MainMenu, SceneIndexes.InGame);
        World.RunUntil(() => screen.videoPlayer.isPlaying, 10);
        Assert.True(SceneManager.GetSceneByName("DemoScene").isLoaded);
        Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
        // Once the world is loaded, the client is ready and the intro image shows.
        Assert.True(NetworkClient.ready);
        Assert.True(screen.introImage.enabled);

        Keyboard.current.Press(Key.Enter);
        Frame();
        Keyboard.current.Release(Key.Enter);
        // Enter stops the intro video at once; the screen then fades to clear and the player gets
        // the Player action map.
        Assert.False(screen.videoPlayer.isPlaying);
        World.RunUntil(() => !LoadingManager.Instance.IsLoading && screen.blackscreen.color.a == 0, 10);
        Assert.False(screen.introImage.enabled);
        Assert.Equal("Player", NetworkClient.localPlayer.GetComponent<PlayerController>().playerInput.currentActionMap.name);

        // The next load call leads back to the menu: the server stops and the menu scene and its
        // canvas return.
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.MainMenu, SceneIndexes.InGame);
        World.RunUntil(() => !LoadingManager.Instance.IsLoading, 10);
        Assert.False(NetworkServer.active);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.NotNull(Find("MainMenuCanvas"));

        // The intro plays on the first world load only: a second load fades the loading sprite out and the game begins.
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.InGame, SceneIndexes.MainMenu);
        // Stopping on either the end of loading or a started intro means a replayed intro is
        // caught, not waited out.
        World.RunUntil(() => !LoadingManager.Instance.IsLoading || screen.videoPlayer.isPlaying, 10);
        Assert.False(screen.videoPlayer.isPlaying || screen.introImage.enabled || screen.loadingSprite.enabled);
        Assert.Equal(0, screen.blackscreen.color.a);

        // A new start: without Enter the intro plays its 30 s, then ends by itself and the game begins.
        NetworkManager.singleton.StopHost();
        // After the host stops, the game is registered and booted again, and the loading screen is
        // read again from the new manager.
        World.Register();
        World.Boot();
        screen = LoadingManager.Instance.loadingScreen;
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.InGame, SceneIndexes.MainMenu);
        World.RunUntil(() => screen.videoPlayer.isPlaying, 10);
        // Steps 29.8 s in 0.1 s steps, just short of the 30 s intro, so the video must still play;
        // loading must end within one more second.
        Host.Run(29.8f, 0.1f);
        Assert.True(screen.videoPlayer.isPlaying);
        World.RunUntil(() => !LoadingManager.Instance.IsLoading, 1);
        Assert.False(screen.introImage.enabled);
    }

    [Fact]
    public void J5_escape_pauses_switches_settings_resumes_and_leaves()
    {
        StartWorld();
        PlayerController controller = player.GetComponent<PlayerController>();
        Transform ui = UIManager._instance.playerUI.transform;
        Transform pauseMenu = ui.Find("PauseMenu"), settings = ui.Find("SettingsMenu");

        // A Started pause opens the pause panel and switches input to the UI map.
        controller.Pause(Started);
        Assert.True(pauseMenu.gameObject.activeSelf);
        Assert.Equal("UI", controller.playerInput.currentActionMap.name);
        Click(pauseMenu, "SettingsButton");
        Assert.True(settings.gameObject.activeSelf);
        Click(settings, "ControlsTab");
        Assert.True(settings.Find("ControlsSettings").gameObject.activeSelf);

        // With settings open, the pause action goes back to the pause panel; the next one closes
        // it and restores the Player map.
        controller.Pause(Started);
        Assert.True(pauseMenu.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);
        controller.Pause(Started);
        Assert.False(pauseMenu.gameObject.activeSelf);
        Assert.Equal("Player", controller.playerInput.currentActionMap.name);

        // Killed while the settings show: after the respawn, Escape opens the pause panel alone, and closes it.
        controller.Pause(Started);
        Click(pauseMenu, "SettingsButton");
        // 250 damage is more than the 200 life of a fresh player (see the guest in the save test),
        // so the player dies and the respawn menu is there after 0.1 s.
        player.GetComponent<PlayerHability>().TakeDamage(250, null);
        Run(0.1f);
        Click(ui.Find("RespawnMenu"), "RespawnButton");
        controller.Pause(Started);
        Assert.True(pauseMenu.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);
        controller.Pause(Started);
        Assert.False(pauseMenu.gameObject.activeSelf);

        controller.Pause(Started);
        // Back to menu stops the server at once; the scene change finishes through the loader.
        Click(pauseMenu, "BackToMenuButton");
        Assert.False(NetworkServer.active);
        World.RunUntil(() => !LoadingManager.Instance.IsLoading, 10);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        // Play again: the network manager kept from the first session hosts once more, with the player and its UI.
        player = World.Play();
        Assert.True(NetworkServer.active);
        // The replay hosts with the network manager the menu manager holds, and the lobby counts
        // one player.
        Assert.Same(NetworkManager.singleton, MainMenuManager.instance.networkManagerSteam);
        Assert.Same(player, UIManager._instance.player);
        Assert.Equal("Host", player.GetComponent<PlayerController>().username);
        Assert.Equal(1, SteamLobby.instance.nbPlayer);
    }

    [Fact]
    public void Exit_from_the_pause_menu_stops_the_session_and_quits()
    {
        StartWorld();
        player.GetComponent<PlayerController>().Pause(Started);
        Click(UIManager._instance.playerUI.transform.Find("PauseMenu"), "ExitButton");
        Assert.False(NetworkServer.active);
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J16_stopping_saves_the_player_and_a_new_session_in_that_world_restores_it()
    {
        // The World2 folder exists before boot, so the play panel lists a slot for it.
        Saved("World2");
        World.Register();
        // A backpack of more than twice the hotbar's slots saves whole.
        World.PlayerPrefab.GetComponent<PlayerInventory>().Set("bigInventorySize", 24);
        World.Boot();
        SelectSave("World2");
        player = World.Play();
        // Choosing the slot makes the world's name the lobby's host address.
        Assert.Equal("World2", SteamLobby.instance.hostAddress2);
        PlayerHability hability = player.GetComponent<PlayerHability>();
        // The life is read back after the damage, so the checks below do not depend on the
        // starting value.
        hability.TakeDamage(30, player);
        player.GetComponent<PlayerInventory>().AddItemToBackPack(World.Item("Stone"), 7);
        player.GetComponent<ChoosePlayer>().SetSkinPlayer((int)ChooseSkinPlayer.MONKEY);
        player.GetComponent<CharacterController>().Move(new Vector3(3, 0, 4));
        int life = hability.GetLife();

        NetworkManager.singleton.StopHost();
        // Stopping the host writes playerData.txt in the world's folder, starting with the life
        // and a newline and ending with the skin's name.
        string saved = File.ReadAllText(Path.Combine(dataFolder, "World2", "playerData.txt"));
        Assert.StartsWith(life + "\n", saved);
        Assert.EndsWith("MONKEY", saved);

        World.Register();
        // The second session uses the same backpack size, so the saved 24-slot backpack fits when
        // it is restored.
        World.PlayerPrefab.GetComponent<PlayerInventory>().Set("bigInventorySize", 24);
        World.Boot();
        SelectSave("World2");
        player = World.Play();
        // Life, position, skin and the 7 stones all come back from the save.
        Assert.Equal(life, player.GetComponent<PlayerHability>().GetLife());
        Assert.Equal(new Vector3(3, 0, 4), player.transform.position);
        Assert.Equal(ChooseSkinPlayer.MONKEY, player.GetComponent<ChoosePlayer>().choosePlayerSkin);
        Assert.Contains(player.GetComponent<PlayerInventory>().bigInventory.InventorySlots, s => s.ItemData == World.Item("Stone") && s.StackSize == 7);

        // A guest joining keeps its own fresh state, and the host's save still holds the host's.
        GameObject guest = World.Join(1, "Guest");
        // The guest starts with 200 life and an empty backpack, not with the host's saved state.
        Assert.Equal(200, guest.GetComponent<PlayerHability>().GetLife());
        Assert.True(guest.GetComponent<PlayerInventory>().bigInventory.isInventoryEmpty());
        NetworkManager.singleton.StopHost();
        // After the guest's session, the first line of the save still holds the host's life.
        Assert.StartsWith(life + "\n", File.ReadAllText(Path.Combine(dataFolder, "World2", "playerData.txt")));
    }
}
