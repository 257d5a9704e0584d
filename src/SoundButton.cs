/*
 * Plays a click sound from one FMOD instance created at Start, syncing its volume and position on
 * each click and releasing it on destroy.
 */
using UnityEngine;

public class SoundButton : MonoBehaviour
{
    [SerializeField]
    private FMODUnity.EventReference ButtonEventString;
    FMOD.Studio.EventInstance ButtonInstance;

    void Start()
    {
        ButtonInstance = SoundManager.Instance.InstanceSound(ButtonInstance, ButtonEventString);
    }

    public void PlaySound()
    {
        float volume = 0.0f;

        ButtonInstance.getVolume(out volume);
        // The values differ whenever the settings changed, and the target is zero while a loading
        // transition runs.
        if (volume != SoundManager.Instance.GetVolumeForSoundEffect())
        {
            ButtonInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        }
        ButtonInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        
        ButtonInstance.start();
    }

    private void OnDestroy()
    {
        ButtonInstance.release();
    }
}
