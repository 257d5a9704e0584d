/*
 * Plays a checkbox sound from one FMOD instance created directly through RuntimeManager at Start
 * and released on destroy.
 */
using UnityEngine;
using FMOD.Studio;

public class SoundCheckBox : MonoBehaviour
{
    [SerializeField]
    private FMODUnity.EventReference CheckBoxEventString;
    EventInstance CheckBoxInstance;

    void Start()
    {
        CheckBoxInstance = FMODUnity.RuntimeManager.CreateInstance(CheckBoxEventString);
        CheckBoxInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
    }

    public void PlaySound()
    {
        float volume = 0.0f;

        CheckBoxInstance.getVolume(out volume);
        // Syncs with SoundManager only on a mismatch, including the zero level during loading
        // transitions.
        if (volume != SoundManager.Instance.GetVolumeForSoundEffect())
        {
            CheckBoxInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        }

        // Reapplied on each play because the object may have moved since Start.
        CheckBoxInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
        CheckBoxInstance.start();
    }

    private void OnDestroy()
    {
        CheckBoxInstance.release();
    }
}
