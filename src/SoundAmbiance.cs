/*
 * Ties an FMOD emitter's volume to SoundManager's music volume, rechecked every frame, and offers
 * a setter and getter that fade scripts use directly.
 */
using UnityEngine;

public class SoundAmbiance : MonoBehaviour
{
    FMODUnity.StudioEventEmitter audioEvent;

    float Volume;

    void Awake()
    {
        audioEvent = GetComponent<FMODUnity.StudioEventEmitter>();
        Volume = SoundManager.Instance.GetVolumeForMusic();
        audioEvent.EventInstance.setVolume(Volume);
    }

    // Update is called once per frame
    void Update()
    {
        // Compares against the last applied music value, so a fade set through SetVolumeAmbiance
        // persists until the music setting itself changes.
        if (Volume != SoundManager.Instance.GetVolumeForMusic())
        {
            Volume = SoundManager.Instance.GetVolumeForMusic();
            audioEvent.EventInstance.setVolume(Volume);
        }    
    }

    public void SetVolumeAmbiance(float volume)
    {
        audioEvent.EventInstance.setVolume(volume);
    }

    public float GetVolumeAmbiance()
    {
        float volume = 0;
        audioEvent.EventInstance.getVolume(out volume);

        return volume;
    }

}
