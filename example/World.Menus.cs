/*
 * Wires the menu buttons onto screens whose panels and manager components already exist. Button
 * makes a child UI object with an Image and a Button and hooks one action to its click.
 * MenusMainMenu looks up the main canvas's panels by name, points each button at MenuManagement
 * and hands MainMenuManager a save slot prefab and the list it fills. MenusPlayerUI does the same
 * for the in-game pause, settings and respawn panels with PauseManager and RespawnManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The menus: the main menu's buttons and save slots, the pause menu's buttons.
/// </summary>
public static partial class World
{
    /// <summary>A button whose click runs the given action, as the inspector wires a persistent listener.</summary>
    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        GameObject go = Ui(name, parent);
        go.Add<Image>();
        Button button = go.Add<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    static partial void MenusMainMenu(GameObject canvas)
    {
        MenuManagement menu = canvas.GetComponent<MenuManagement>();
        Transform main = canvas.transform.Find("MainMenu");
        // SwitchMenu takes an int, so each lambda casts its enum member; the lambda also carries
        // the argument, which a plain method group could not.
        Button("PlayButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.PLAY));
        Button("SettingsButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.SETTINGS));
        Button("CreditsButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.CREDIT));
        // ExitGame takes no argument, so it is passed as a method group.
        Button("ExitButton", main, menu.ExitGame);

        Transform settings = canvas.transform.Find("SettingsMenu");
        Button("GraphicsTab", settings, () => menu.SwitchSetting((int)MenuManagement.Setting.GRAPHICS));
        Button("ControlsTab", settings, () => menu.SwitchSetting((int)MenuManagement.Setting.CONTROLS));
        Button("BackButton", canvas.transform.Find("CreditMenu"), () => menu.SwitchMenu((int)MenuManagement.Menu.MAIN));

        // The play panel: the list that the menu fills with a save slot per world, then Start.
        Transform play = canvas.transform.Find("PlayMenu");
        // One save slot prefab is built here and handed over with a new Saves container under the
        // play panel; Set returns the component, so the two assignments chain.
        canvas.GetComponent<MainMenuManager>().Set("savePrefab", SaveSlot()).Set("saveList", Ui("Saves", play).transform);
        Button("StartButton", play, menu.PlayGame);
        Button("BackButton", play, () => menu.SwitchMenu((int)MenuManagement.Menu.MAIN));
    }

    /// <summary>The save slot prefab: its button selects the save, its text shows the save's name.</summary>
    static SavePrefabScript SaveSlot()
    {
        GameObject slot = Prefab("SaveSlot", ui: true);
        SavePrefabScript save = slot.Add<SavePrefabScript>();
        Button button = slot.Add<Button>();
        save.Set("button", button).Set("child1", Ui("Name", slot.transform).Add<TextMeshProUGUI>());
        button.onClick.AddListener(save.onClickButton);
        return save;
    }

    static partial void MenusPlayerUI(GameObject ui, GameObject playerUI)
    {
        PauseManager pause = ui.GetComponent<PauseManager>();
        Transform pauseMenu = ui.transform.Find("PauseMenu");
        Button("ResumeButton", pauseMenu, pause.PauseMenuOpening);
        Button("SettingsButton", pauseMenu, () => pause.SwitchMenu((int)PauseManager.Menu.SETTINGS));
        Button("BackToMenuButton", pauseMenu, pause.BackMainMenu);
        Button("ExitButton", pauseMenu, pause.ExitGame);

        // The pause screen's settings panel is a sibling of PauseMenu under the UI root, not its
        // child; only its tab buttons are made here.
        Transform settings = ui.transform.Find("SettingsMenu");
        Button("GraphicsTab", settings, () => pause.SwitchSetting((int)PauseManager.Setting.GRAPHICS));
        Button("ControlsTab", settings, () => pause.SwitchSetting((int)PauseManager.Setting.CONTROLS));

        Transform respawn = ui.transform.Find("RespawnMenu");
        RespawnManager respawnManager = ui.GetComponent<RespawnManager>();
        // The respawn button calls the RespawnManager on the same UI root as PauseManager.
        Button("RespawnButton", respawn, respawnManager.OnRespawn);
    }
}
