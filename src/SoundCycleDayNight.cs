/*
 * Switches between day and night ambience as the cycle's timeOfDay crosses 0.5, using
 * SoundManager's two-phase fade: the playing ambience fades down and swaps, then the new one fades
 * up. Both start silent, and the active one is raised to music volume once a loading transition
 * ends.
 */
using UnityEngine;
using UnityEngine.Video;

public class SoundCycleDayNight : MonoBehaviour
{
    [SerializeField]
    private GameObject Day;
    [SerializeField]
    private GameObject Night;
    [SerializeField]
    private DayNightCycle Cycle;

    // Start is called before the first frame update
    void Start()
    {
        Day.GetComponent<SoundAmbiance>().SetVolumeAmbiance(0);
        Night.GetComponent<SoundAmbiance>().SetVolumeAmbiance(0);


        // Below 0.5 counts as day, so night is deactivated; at 0.5 or above, day is deactivated.
        if (Cycle.timeOfDay < 0.5)
        {
            Night.SetActive(false);
        }
        else
        {
            Day.SetActive(false);
        }
    }

    void Update()
    {
        if (!LoadingManager.Instance.IsLoading && SoundManager.Instance.transitionLoading)
        {
            SoundManager.Instance.transitionLoading = false;
            if (Cycle.timeOfDay < 0.5)
            {
                Day.GetComponent<SoundAmbiance>().SetVolumeAmbiance(SoundManager.Instance.GetVolumeForMusic());
            }
            else
            {
                Night.GetComponent<SoundAmbiance>().SetVolumeAmbiance(SoundManager.Instance.GetVolumeForMusic());
            }
        }
        // Example: time passes 0.5 while Day is active and no transition runs, so Day fades down;
        // at zero Night is activated and inTransition turns true, and the else branch fades Night
        // up until inTransition clears.
        if (Cycle.timeOfDay > 0.5 && (Day.activeInHierarchy && !SoundManager.Instance.inTransition || Night.activeInHierarchy && SoundManager.Instance.inTransition))
        {
            if (!SoundManager.Instance.inTransition)
            {
                SoundManager.Instance.TransitionSoundDown(Day, Night);
            }
            else
            {
                SoundManager.Instance.TransitionSoundUp(Night);
            }
        }
        else if (Cycle.timeOfDay < 0.5 && (Day.activeInHierarchy && SoundManager.Instance.inTransition || Night.activeInHierarchy && !SoundManager.Instance.inTransition))
        {
            if (!SoundManager.Instance.inTransition)
            {
                SoundManager.Instance.TransitionSoundDown(Night, Day);
            }
            else
            {
                SoundManager.Instance.TransitionSoundUp(Day);
            }
        }
    }
  
}
