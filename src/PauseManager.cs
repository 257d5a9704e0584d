/*
 * Switches the in-game pause panels and settings tabs and records which panel is open. It also
 * handles quitting, or returning to the main menu, with the network session shut down first.
 */
using UnityEngine;

public class PauseManager : MonoBehaviour
{
    public enum Menu { PAUSE, SETTINGS }
    public enum Setting { GRAPHICS, CONTROLS }

    [SerializeField] private GameObject pauseMenu;
    [SerializeField] private GameObject settingsMenu;
    [SerializeField] private GameObject graphicsSettings;
    [SerializeField] private GameObject controlsSettings;

    /// <summary>
    /// Set by SwitchMenu to the panel last opened.
    /// </summary>
    public Menu currentMenuState;

    /// <summary>
    /// Same int-to-enum switch as the main menu: 0 pause, 1 settings; other values do nothing.
    /// </summary>
    public void SwitchMenu(int _menu)
    {
        switch ((Menu)_menu)
        {
            case Menu.PAUSE:
                currentMenuState = PauseManager.Menu.PAUSE;
                pauseMenu.SetActive(true);
                settingsMenu.SetActive(false);
                break;
            case Menu.SETTINGS:
                currentMenuState = PauseManager.Menu.SETTINGS;
                pauseMenu.SetActive(false);
                settingsMenu.SetActive(true);
                break;

        }
    }

    public void SwitchSetting(int _setting)
    {
        switch ((Setting)_setting)
        {
            case Setting.GRAPHICS:
                graphicsSettings.SetActive(true);
                controlsSettings.SetActive(false);
                break;

            case Setting.CONTROLS:
                graphicsSettings.SetActive(false);
                controlsSettings.SetActive(true);
                break;
        }

    }

    public void ExitGame()
    {
        // Stops the session in the role this player holds, read from the isHosting flag on the
        // network manager object, before quitting.
        if(MainMenuManager.instance.networkManagerSteam.GetComponent<PlayerSelectInfo>().isHosting)
        {
            MainMenuManager.instance.networkManagerSteam.StopHost();
        }
        else
        {
            MainMenuManager.instance.networkManagerSteam.StopClient();
        }
        Application.Quit();
    }

    public void BackMainMenu()
    {
        // The player disconnects first. The loader's main-menu branch then stops host or client
        // again and replaces all scenes with the menu.
        UIManager._instance.player.GetComponent<PlayerController>().disconnect();
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.MainMenu, SceneIndexes.InGame);
    }

    /// <summary>
    /// Toggles the pause panel. Closing it locks and hides the cursor and resumes play. Opening it
    /// shows the pause panel alone and frees the cursor for the menu.
    /// </summary>
    public void PauseMenuOpening()
    {
        if (pauseMenu.activeSelf)
        {
            pauseMenu.SetActive(false);

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            UIManager._instance.player.GetComponent<PlayerController>().ResumePause();
        }
        else
        {
            // Going through SwitchMenu also sets currentMenuState to PAUSE.
            SwitchMenu((int)Menu.PAUSE);

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
