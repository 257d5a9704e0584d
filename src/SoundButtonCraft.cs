/*
 * Holds two FMOD instances for crafting feedback and plays the clothing one when the current craft
 * yields armor and the general one otherwise, both positioned on this object.
 */
using UnityEngine;

public class SoundButtonCraft : MonoBehaviour
{
    [SerializeField]
    private FMODUnity.EventReference CraftEventString;
    FMOD.Studio.EventInstance CraftInstance;
    [SerializeField]
    private FMODUnity.EventReference CraftClothesEventString;
    FMOD.Studio.EventInstance CraftClothesInstance;


    void Start()
    {
        // Both fields are still default handles here, so InstanceSound creates a fresh instance
        // for each.
        CraftInstance = SoundManager.Instance.InstanceSound(CraftInstance, CraftEventString);
        CraftClothesInstance = SoundManager.Instance.InstanceSound(CraftClothesInstance, CraftClothesEventString);
    }

    public void PlaySound()
    {
        // Reads InventoryManager's current craft at click time, so it must be set before PlaySound
        // runs.
        if (InventoryManager.Instance.currentCraft.craftResult.isArmor == true)
        {
            CraftClothesInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            CraftClothesInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
            CraftClothesInstance.start();
        }
        else
        { 
            CraftInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            CraftInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
            CraftInstance.start();
        }
    }

    private void OnDestroy()
    {
        CraftInstance.release();
        CraftClothesInstance.release();
    }
}
