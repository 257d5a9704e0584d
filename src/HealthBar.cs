/*
 * Drives a bar that floats over an IA unit. Awake finds the IA on a parent, subscribes to its
 * damage and detection events, and shows its name. Health fill follows GetHealthRatio. The
 * detection eye fills with GetDetectionRatio, turns red when full, and hides at zero. LateUpdate
 * copies the main camera's rotation so the bar faces the view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HealthBar : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameIA;
    [SerializeField] private Image healthVisual;
    [SerializeField] private GameObject detectionIcon;
    [SerializeField] private Image detectionVisual;
    [SerializeField] private Sprite yellowEye;
    [SerializeField] private Sprite redEye;

    private IA IA;

    private void Awake()
    {
        IA = GetComponentInParent<IA>();
        IA.OnDamaged += OnDamaged;
        IA.OnDetection += OnDetection;

        nameIA.text = IA.GetName;
    }

    private void Start()
    {
        StartCoroutine(WaitForHealthSetCoroutine());
    }

    private void OnDamaged()
    {
        healthVisual.fillAmount = IA.GetHealthRatio();
    }

    private void OnDetection()
    {
        detectionVisual.fillAmount = IA.GetDetectionRatio();

        // The sprite checks avoid reassigning the same sprite every event. For example, a ratio of
        // 0.6 gives the yellow eye and 1.0 gives the red one.
        if (detectionVisual.fillAmount >= 1 && detectionVisual.sprite != redEye)
        {
            detectionVisual.sprite = redEye;
        }
        else if (detectionVisual.fillAmount < 1 && detectionVisual.sprite != yellowEye)
        {
            detectionVisual.sprite = yellowEye;
        }

        if (detectionVisual.fillAmount <= 0)
        {
            detectionIcon.SetActive(false);
        }
        else
        {
            detectionIcon.SetActive(true);
        }
    }

    private void LateUpdate()
    {
        transform.rotation = Camera.main.transform.rotation;
    }

    /// <summary>
    /// Polls once per frame until health reads nonzero or the unit is dead, then refreshes the
    /// fill. This covers a unit whose health is set after this Start runs.
    /// </summary>
    private System.Collections.IEnumerator WaitForHealthSetCoroutine()
    {
        float healthRatio = IA.GetHealthRatio();
        do
        {
            healthRatio = IA.GetHealthRatio();
            yield return null;
        }
        while (healthRatio == 0 && IA.IAState != IA.State.DEAD);
        OnDamaged();
    }
}
