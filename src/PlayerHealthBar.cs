/*
 * Shows the local player's health and life buff slots. Start caches PlayerHability from
 * UIManager's player, subscribes to OnDamaged, and calls the handler once so the bar is correct
 * before any damage. Each Update walks the buff slots by index: a filled buffer shows its icon and
 * remaining time, and an empty one is cleared. The buffs array index must line up with the indices
 * GetOneBufferLife accepts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerHealthBar : MonoBehaviour
{
    [SerializeField] private Image healthVisual;
    [SerializeField] private TMP_Text heathText;
    [SerializeField] public GameObject[] buffs;
    
    private string tempTimeString;
    private PlayerHability playerHability;

    private void Start()
    {
        playerHability = UIManager._instance.player.GetComponent<PlayerHability>();
        playerHability.OnDamaged += OnDamaged;
        OnDamaged();
    }

    private void OnDamaged()
    {
        UpdateTextLife();
        healthVisual.fillAmount = playerHability.GetHealthRatio();
    }

    private void UpdateTextLife()
    {
        heathText.text = playerHability.GetLife().ToString();
    }

    private void Update()
    {
        for (int i = 0; i < buffs.Length; i++)
        {
            if (playerHability.GetOneBufferLife(i) != null)
            {
                // Index 1 of the images found on and under the slot receives the icon, so each
                // slot needs at least two Image components in that order.
                if (buffs[i].GetComponentsInChildren<Image>()[1].sprite != playerHability.GetOneBufferLife(i).icon)
                {
                    buffs[i].GetComponentsInChildren<Image>()[1].sprite = playerHability.GetOneBufferLife(i).icon;
                    buffs[i].GetComponentInChildren<Mask>().showMaskGraphic = true;
                }

                // Times up to 60 show as seconds and longer ones as minutes. For example, 45 shows
                // "45s" and 120 shows "2m".
                if (playerHability.GetBufferTimerLife(i) <= 60)
                {
                    tempTimeString = playerHability.GetBufferTimerLife(i).ToString() + "s";
                }
                else
                {
                    tempTimeString = (playerHability.GetBufferTimerLife(i) / 60).ToString() + "m";
                }            
                buffs[i].GetComponentInChildren<TMP_Text>().text = tempTimeString;
            }
            else
            {
                // Both clears are guarded so an already empty slot is not rewritten every frame.
                if (buffs[i].GetComponentInChildren<TMP_Text>().text != string.Empty)
                {
                    buffs[i].GetComponentInChildren<TMP_Text>().text = string.Empty;
                }

                if (buffs[i].GetComponentsInChildren<Image>()[1].sprite != null)
                {
                    buffs[i].GetComponentsInChildren<Image>()[1].sprite = null;
                    buffs[i].GetComponentInChildren<Mask>().showMaskGraphic = false;
                }
            }
        }
    }
}
