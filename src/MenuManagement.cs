/*
 * Drives the main menu's panels from UI button events. It switches between the main, settings,
 * play and credits panels, chooses a settings tab, quits, and starts the game through
 * LoadingManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManagement : MonoBehaviour
{
    public enum Menu { MAIN, SETTINGS, PLAY, CREDIT}
    public enum Setting { GRAPHICS, CONTROLS }

    [SerializeField] private GameObject mainMenu;
    [SerializeField] private GameObject settingsMenu;
    [SerializeField] private GameObject playMenu;
    [SerializeField] private GameObject creditMenu;
    [SerializeField] private Sprite[] creditBackground;
    [SerializeField] private GameObject graphicsSettings;
    [SerializeField] private GameObject controlsSettings;
    [SerializeField] private GameObject loadingScreen;


    /// <summary>
    /// The int from the button event is cast to Menu: 0 main, 1 settings, 2 play, 3 credits. Any
    /// other value matches no case.
    /// </summary>
    public void SwitchMenu(int _menu)
    {
        switch((Menu)_menu)
        {
            // Only this case hides every other panel; the rest only hide the main panel and show
            // their own.
            case Menu.MAIN:
                mainMenu.SetActive(true);
                settingsMenu.SetActive(false);
                playMenu.SetActive(false);
                creditMenu.SetActive(false);
                break;
            case Menu.SETTINGS:
                mainMenu.SetActive(false);
                settingsMenu.SetActive(true);
                break;
            case Menu.PLAY:
                mainMenu.SetActive(false);
                playMenu.SetActive(true);
                break;
            case Menu.CREDIT:
                mainMenu.SetActive(false);
                RandomCreditBackground();
                creditMenu.SetActive(true);
                break;
        }
    }

    public void SwitchSetting(int _setting)
    {
        switch((Setting)_setting)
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
        Application.Quit();
    }

    public void PlayGame()
    {
        // Loads the game scene additively and unloads this menu scene behind the fade.
        LoadingManager.Instance.LoadSceneWithFade(SceneIndexes.InGame, SceneIndexes.MainMenu);
    }

    public void RandomCreditBackground()
    {
        // The upper bound is exclusive, so this picks index 0, 1 or 2 of creditBackground.
        int rand = Random.Range(0, 3);
        // Passing true includes inactive objects, since the credit panel is still hidden when
        // SwitchMenu calls this.
        creditMenu.GetComponentsInChildren<Image>(true)[0].sprite = creditBackground[rand];

    }

}
