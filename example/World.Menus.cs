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
        Button("PlayButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.PLAY));
        Button("SettingsButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.SETTINGS));
        Button("CreditsButton", main, () => menu.SwitchMenu((int)MenuManagement.Menu.CREDIT));
        Button("ExitButton", main, menu.ExitGame);

        Transform settings = canvas.transform.Find("SettingsMenu");
        Button("GraphicsTab", settings, () => menu.SwitchSetting((int)MenuManagement.Setting.GRAPHICS));
        Button("ControlsTab", settings, () => menu.SwitchSetting((int)MenuManagement.Setting.CONTROLS));
        Button("BackButton", canvas.transform.Find("CreditMenu"), () => menu.SwitchMenu((int)MenuManagement.Menu.MAIN));

        // The play panel: a save slot per world, then Start.
        Transform play = canvas.transform.Find("PlayMenu");
        Transform saves = Ui("Saves", play).transform;
        for (int i = 1; i <= 3; i++)
        {
            GameObject slot = Ui("Save" + i, saves);
            SavePrefabScript save = slot.Add<SavePrefabScript>();
            save.textName = "World" + i;
            Button button = slot.Add<Button>();
            save.Set("button", button).Set("child1", Ui("Name", slot.transform).Add<TextMeshProUGUI>());
            button.onClick.AddListener(save.onClickButton);
            save.setName();
        }
        Button("StartButton", play, menu.PlayGame);
        Button("BackButton", play, () => menu.SwitchMenu((int)MenuManagement.Menu.MAIN));
    }

    static partial void MenusPlayerUI(GameObject ui, GameObject playerUI)
    {
        PauseManager pause = ui.GetComponent<PauseManager>();
        Transform pauseMenu = ui.transform.Find("PauseMenu");
        Button("ResumeButton", pauseMenu, pause.PauseMenuOpening);
        Button("SettingsButton", pauseMenu, () => pause.SwitchMenu((int)PauseManager.Menu.SETTINGS));
        Button("BackToMenuButton", pauseMenu, pause.BackMainMenu);
        Button("ExitButton", pauseMenu, pause.ExitGame);

        Transform settings = ui.transform.Find("SettingsMenu");
        Button("GraphicsTab", settings, () => pause.SwitchSetting((int)PauseManager.Setting.GRAPHICS));
        Button("ControlsTab", settings, () => pause.SwitchSetting((int)PauseManager.Setting.CONTROLS));

        Transform respawn = ui.transform.Find("RespawnMenu");
        RespawnManager respawnManager = ui.GetComponent<RespawnManager>();
        Button("RespawnButton", respawn, respawnManager.OnRespawn);
    }
}
