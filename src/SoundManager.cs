/*
 * Holds the global master, music and sound effect levels in a lazily created singleton that
 * survives scene loads, derives playback volumes as their products, and drives ambience fades by
 * stepping volume by frame time. inTransition and transitionLoading are shared flags that fade
 * scripts read and clear.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;

public class SoundManager : MonoBehaviour
{
    public float masterVolume = 0.5f;
    public float musicVolume = 0.5f;
    public float soundEffectVolume = 0.5f;

    public bool inTransition = false;
    public bool transitionLoading = false;

    private static SoundManager instance;

    public static SoundManager Instance
    {
        get
        {
            // Accessing Instance before any SoundManager exists creates one on a new object, so
            // callers get a manager even if none was placed in the scene.
            if (instance == null)
            {
                GameObject go = new GameObject("SoundManager");
                instance = go.AddComponent<SoundManager>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    private void Awake()
    {
        // A second copy, such as one placed in a reloaded scene, destroys itself so only the first
        // stays.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    public void SetVolumeMaster(Slider slide)
    {
        masterVolume = slide.value;
    }

    public void SetVolumeMusic(Slider slide)
    {
        musicVolume = slide.value;
    }

    public void SetVolumeSoundEffects(Slider slide)
    {
        soundEffectVolume = slide.value;
    }


    public float GetVolumeForMusic()
    {
        // Example: master 0.5 and music 0.5 give 0.25.
        return masterVolume * musicVolume;
    }

    public float GetVolumeForSoundEffect()
    {
        if (transitionLoading)
            return 0;
        return masterVolume * soundEffectVolume;
    }

    public void TransitionSoundDown(GameObject goActive, GameObject goInactive)
    {

        // Volume drops by frame time, so from 1.0 a fade lasts about one second; at zero the
        // active object is turned off, the other turned on silently, and inTransition set so
        // TransitionSoundUp takes over.
        float volume = goActive.GetComponent<SoundAmbiance>().GetVolumeAmbiance() - Time.deltaTime;
        

        if (volume < 0)
        {
            volume = 0;

            goActive.SetActive(false);
            if (goInactive != null)
            {
                goInactive.SetActive(true);
                goInactive.GetComponent<SoundAmbiance>().SetVolumeAmbiance(0);
            }
                
            inTransition = true;
        }
        
        goActive.GetComponent<SoundAmbiance>().SetVolumeAmbiance(volume);


    }

    public void TransitionSoundUp(GameObject goActive)
    {

        float volume = goActive.GetComponent<SoundAmbiance>().GetVolumeAmbiance() + Time.deltaTime;

        if (volume > GetVolumeForMusic())
        {
            volume = GetVolumeForMusic();

            inTransition = false;
        }

        goActive.GetComponent<SoundAmbiance>().SetVolumeAmbiance(volume);
      
    }

    public EventInstance InstanceSound(EventInstance eventIns, EventReference eventRef)
    {
        if (!eventIns.isValid())
        {
            eventIns = RuntimeManager.CreateInstance(eventRef);
        }
        return eventIns;
    }
}
