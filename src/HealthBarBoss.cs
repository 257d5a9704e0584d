/*
 * Boss variant of the health bar, bound by SetBoss, which takes the boss object, subscribes to its
 * OnDamaged event and shows its name. SetBoss must run before Start, because the startup coroutine
 * reads IA at once and polls until health is nonzero or the boss is dead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HealthBarBoss : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameIA;
    [SerializeField] private Image healthVisual;

    private IA IA;

    private void Start()
    {
        StartCoroutine(WaitForHealthSetCoroutine());
    }

    public void SetBoss(GameObject _boss)
    {
        IA = _boss.GetComponent<IA>();
        IA.OnDamaged += OnDamaged;

        nameIA.text = IA.GetName;
    }

    private void OnDamaged()
    {
        healthVisual.fillAmount = IA.GetHealthRatio();
    }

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
