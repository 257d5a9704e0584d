/*
 * Binds the settings sliders to the sound volumes and the mouse sensitivity. Sensitivity goes to
 * the player when one exists and to the LoadingManager otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingManager : MonoBehaviour
{
    [SerializeField] private Slider SliderMouse;
    [SerializeField] private Slider SliderVolumeMaster;
    [SerializeField] private Slider SliderVolumeMusic;
    [SerializeField] private Slider SliderVolumeSoundEffect;
    [SerializeField] private GameObject Loadingmanager;

    private void Start()
    {
        // Sliders take the stored volumes before the listeners are added, so setting them here
        // does not trigger the listeners below.
        SliderVolumeMaster.value = SoundManager.Instance.masterVolume;
        SliderVolumeMusic.value = SoundManager.Instance.musicVolume;
        SliderVolumeSoundEffect.value = SoundManager.Instance.soundEffectVolume;
        // Each listener ignores the float argument and passes the whole slider to SoundManager.
        SliderVolumeMaster.onValueChanged.AddListener(((float a) => SoundManager.Instance.SetVolumeMaster(SliderVolumeMaster)));
        SliderVolumeMusic.onValueChanged.AddListener(((float a) => SoundManager.Instance.SetVolumeMusic(SliderVolumeMusic)));
        SliderVolumeSoundEffect.onValueChanged.AddListener(((float a) => SoundManager.Instance.SetVolumeSoundEffects(SliderVolumeSoundEffect)));

    }

    public void SetSensibilityMouse()
    {
        // With a Player-tagged object present the value goes straight to the player; otherwise it
        // is stored in sensiMouse on the referenced LoadingManager object.
        if (GameObject.FindGameObjectWithTag("Player") != null)
        {
            UIManager._instance.player.GetComponent<PlayerController>().SetSensibilityMouseXAxis(SliderMouse.value);
        }
        else
        {
            Debug.Log(Loadingmanager);
            Loadingmanager.GetComponent<LoadingManager>().sensiMouse = SliderMouse.value;
        }
    }
}
