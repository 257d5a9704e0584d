/*
 * Plays a positioned construction sound when a placed building starts and a destruction sound when
 * it is destroyed, both at the sound effect volume, while preview copies stay silent.
 */
using UnityEngine;
using FMOD.Studio;

public class SoundBuild : MonoBehaviour
{
    [SerializeField]
    FMODUnity.EventReference fmodBuildConstructionEvent;
    EventInstance fmodBuildConstructionInstance;

    [SerializeField]
    FMODUnity.EventReference fmodBuildDestructionEvent;
    EventInstance fmodBuildDestructionInstance;

    public bool isPreview;

    void Start()
    {
        // Preview objects never create their instances, so OnDestroy must also return early for
        // them.
        if (isPreview == true)
            return;

        fmodBuildConstructionInstance = SoundManager.Instance.InstanceSound(fmodBuildConstructionInstance, fmodBuildConstructionEvent);
        fmodBuildDestructionInstance = SoundManager.Instance.InstanceSound(fmodBuildDestructionInstance, fmodBuildDestructionEvent);

        fmodBuildConstructionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodBuildConstructionInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());

        fmodBuildConstructionInstance.start();
    }

    private void OnDestroy()
    {
        if (isPreview == true || SoundManager.Instance == null)
            return;
       
        // Position is read at destruction so the sound plays where the building stood, and the
        // volume is fetched now so settings changed since Start apply.
        fmodBuildDestructionInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodBuildDestructionInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());

        fmodBuildDestructionInstance.start();
    }
}
