using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundTransitionMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (SoundManager.Instance.transitionLoading)
        {
            float volume = gameObject.GetComponent<SoundAmbiance>().GetVolumeAmbiance() - Time.deltaTime;
            if (volume < 0)
            {
                volume = 0;
                gameObject.SetActive(false);
            }

            gameObject.GetComponent<SoundAmbiance>().SetVolumeAmbiance(volume);
        }
    }
}
