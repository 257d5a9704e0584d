/*
 * Holds the images and video used during scene loads and fades an Image's alpha in coroutines that
 * LoadingManager waits on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.InputSystem;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField] public Image blackscreen;
    [SerializeField] public Image loadingSprite;
    [SerializeField] public RawImage introImage;
    [SerializeField] public VideoPlayer videoPlayer; 

    private void Update()
    {
        // Enter stops a playing intro video, which ends LoadingManager's wait for playback to
        // finish.
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Stop();
                
            }
        }
    }

    public void SetAlpha(float _alpha, Image _image)
    {
        // Color is a struct, so it is copied, changed and assigned back.
        Color tempColor = _image.color;
        tempColor.a = _alpha;
        _image.color = tempColor;

    }

    public IEnumerator FadeIn(float _duration = 1f, Image _image = null)
    {
        float timer = 0;

        while(timer < _duration)
        {
            // Alpha follows elapsed time over duration, so 1 second into a 2 second fade gives
            // 0.5.
            SetAlpha(timer / _duration, _image);
            timer += Time.deltaTime;

            yield return null;
        }
        // The final set makes the end value exactly 1, since timer rarely lands on the duration.
        SetAlpha(1f, _image);
    }

    public IEnumerator FadeOut(float _duration = 1f, Image _image = null)
    {
        float timer = 0;

        while (timer < _duration)
        {
            SetAlpha(1 - (timer / _duration), _image);
            timer += Time.deltaTime;

            yield return null;
        }
        SetAlpha(0f, _image);
    }
}
