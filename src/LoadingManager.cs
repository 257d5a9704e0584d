/*
 * Keeps one persistent loader that fades a black screen over scene changes and plays an intro
 * video on the first entry into the game. LoadSceneWithFade and LoadMainMenu start their coroutine
 * only while isLoading is false, so overlapping transitions are ignored. Each coroutine fades the
 * LoadingScreen in and loads the target scene with activation held back until loading is ready. It
 * then fades out and hands control to the player or the main menu. The LoadingScreen is built in
 * Awake and kept across scenes with this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class LoadingManager : MonoBehaviour
{
    /// <summary>
    /// Cleared after the first in-game load, so the intro video plays only on that load.
    /// </summary>
    public bool isFirstWorldLoad = true;
    /// <summary>
    /// Holds the mouse sensitivity chosen while no player exists; SettingManager writes it from its
    /// slider.
    /// </summary>
    public float sensiMouse = 0.5f;
    public LoadingScreen loadingScreen;

    private static LoadingManager instance;
    private bool isLoading;

    public static LoadingManager Instance
    {
        get
        {
            if (instance == null)
            {
                // AddComponent runs Awake before returning, so an instance made here also builds
                // its loading screen.
                GameObject loadingManagerObject = new GameObject("LoadingManager");
                instance = loadingManagerObject.AddComponent<LoadingManager>();
                DontDestroyOnLoad(loadingManagerObject);
            }
            return instance;
        }
    }
    public bool IsLoading
    {
        get { return isLoading; }
    }

    private void Awake()
    {
        if (instance != null)
        {
            // Any later copy destroys itself, so the persistent first instance stays the only one.
            Destroy(gameObject);
        }
        else
        {
            sensiMouse = 0.5f;
            instance = this;
            DontDestroyOnLoad(gameObject);
            // Loads the LoadingScreen prefab from Resources and keeps it across loads so fades can
            // span scene changes.
            loadingScreen = Instantiate(Resources.Load<LoadingScreen>("LoadingScreen"));
            loadingScreen.gameObject.name = "LoadingScreen";
            DontDestroyOnLoad(loadingScreen);
        }
    }

    public void LoadSceneWithFade(SceneIndexes _sceneToLoad, SceneIndexes _sceneToUnload)
    {
        if (!isLoading)
        {
            StartCoroutine(LoadSceneWithFadeCoroutine(_sceneToLoad, _sceneToUnload));
        }
    }

    public void LoadMainMenu()
    {
        if (!isLoading)
        {
            StartCoroutine(LoadMainMenuCoroutine());
        }
    }

    private IEnumerator LoadSceneWithFadeCoroutine(SceneIndexes _sceneToLoad, SceneIndexes _sceneToUnload)
    {
        isLoading = true;

        yield return StartCoroutine(loadingScreen.FadeIn(2f, loadingScreen.blackscreen));

        if(_sceneToLoad == SceneIndexes.InGame)
        {
            AsyncOperation handle;

            loadingScreen.loadingSprite.enabled = true;

            SoundManager.Instance.transitionLoading = true;
            handle = SceneManager.LoadSceneAsync((int)_sceneToLoad, LoadSceneMode.Additive);
            // Unity holds progress at 0.9 while activation is off, so the wait below ends when
            // loading is done, and only then is activation allowed.
            handle.allowSceneActivation = false;
            yield return new WaitUntil(() => handle.progress >= 0.9f);

            handle.allowSceneActivation = true;
            yield return new WaitUntil(() => handle.isDone);

            handle = SceneManager.UnloadSceneAsync((int)_sceneToUnload);
            yield return new WaitUntil(() => handle.isDone);
            if (isFirstWorldLoad)
            {
                // The intro waits for both the network client and the video to be ready. The Enter
                // handler in LoadingScreen can stop the video early, which ends the isPlaying
                // wait.
                yield return new WaitUntil(() => Mirror.NetworkClient.ready);
                yield return new WaitUntil(() => loadingScreen.videoPlayer.isPrepared);

                loadingScreen.introImage.enabled = true;
                loadingScreen.introImage.GetComponent<FMODUnity.StudioEventEmitter>().enabled=true;
                loadingScreen.introImage.GetComponent<FMODUnity.StudioEventEmitter>().EventInstance.setVolume(SoundManager.Instance.GetVolumeForMusic());
                loadingScreen.loadingSprite.enabled = false;
                loadingScreen.videoPlayer.Play();
                yield return new WaitUntil(()=> loadingScreen.videoPlayer.isPlaying == false);
                loadingScreen.introImage.enabled = false;
            }
            else
            {

                yield return new WaitUntil(() => Mirror.NetworkClient.ready);
                // Clearing the black screen here leaves only the loading sprite to fade, and its
                // alpha of 0 makes the later fade-out check skip.
                loadingScreen.SetAlpha(0, loadingScreen.blackscreen);
                yield return StartCoroutine(loadingScreen.FadeOut(2f, loadingScreen.loadingSprite));
                loadingScreen.loadingSprite.enabled = false;
            }
            isLoading = false;

            isFirstWorldLoad = false;
        }
        else
        {
            // Leaving the game stops the network session as host or client before the single-mode
            // load replaces all scenes.
            if(MainMenuManager.instance.networkManagerSteam.GetComponent<PlayerSelectInfo>().isHosting)
            {
                MainMenuManager.instance.networkManagerSteam.StopHost();
            }
            else
            {
                MainMenuManager.instance.networkManagerSteam.StopClient();
            }

            AsyncOperation handle;

            handle = SceneManager.LoadSceneAsync((int)_sceneToLoad, LoadSceneMode.Single);
            handle.allowSceneActivation = false;
            yield return new WaitUntil(() => handle.progress >= 0.9f);

            handle.allowSceneActivation = true;
            yield return new WaitUntil(() => handle.isDone);

        }

        isLoading = false;

        // FadeIn always ends at exactly alpha 1. So this matches after the intro path and after
        // leaving the game, but not after the path that cleared the black screen above.
        if (loadingScreen.blackscreen.color.a == 1)
        {
            yield return StartCoroutine(loadingScreen.FadeOut(2f, loadingScreen.blackscreen));
            loadingScreen.introImage.GetComponent<FMODUnity.StudioEventEmitter>().enabled=false;
        }

        // Only when a Player-tagged object exists is input handed back to the player's action map,
        // with the camera free and the cursor locked.
        if (GameObject.FindGameObjectWithTag("Player"))
        {
            UIManager._instance.player.GetComponent<PlayerController>().playerInput.SwitchCurrentActionMap("Player");
            UIManager._instance.player.GetComponent<PlayerController>().DelockCamera();
            UIManager._instance.player.GetComponent<PlayerController>().LockCursor();
        }
    }

    IEnumerator LoadMainMenuCoroutine()
    {
        isLoading = true;

        yield return StartCoroutine(loadingScreen.FadeIn(2f, loadingScreen.blackscreen));

        AsyncOperation handle;

        handle = SceneManager.LoadSceneAsync((int)SceneIndexes.MainMenu, LoadSceneMode.Single);
        handle.allowSceneActivation = false;
        yield return new WaitUntil(() => handle.progress >= 0.9f);

        handle.allowSceneActivation = true;
        yield return new WaitUntil(() => handle.isDone);

        isLoading = false;

        GameObject mainMenuCanvas = GameObject.Find("MainMenuCanvas");

        // The menu video is prepared and started under the black screen, then revealed by a 2
        // second fade after a 1 second pause.
        mainMenuCanvas.GetComponentInChildren<UnityEngine.Video.VideoPlayer>().Prepare();
        yield return new WaitUntil(() => mainMenuCanvas.GetComponentInChildren<UnityEngine.Video.VideoPlayer>().isPrepared);
        mainMenuCanvas.GetComponentInChildren<UnityEngine.Video.VideoPlayer>().Play();
        yield return new WaitForSeconds(1);
        yield return StartCoroutine(loadingScreen.FadeOut(2f, loadingScreen.blackscreen));
        loadingScreen.videoPlayer.Prepare();
    }
}
