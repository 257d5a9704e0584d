/*
 * Shows the local player's stamina and stamina buff slots. Start caches PlayerHability from
 * UIManager's player, subscribes to OnStamChange, and calls the handler once so the bar starts
 * correct. Each Update walks the buff slots by index: a filled buffer shows its icon and remaining
 * time, and an empty one is cleared. Slot indices must match those GetOneBufferStamina accepts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerStaminaBar : MonoBehaviour
{
    [SerializeField] private Image stamVisual;
    [SerializeField] private TMP_Text StaminaText;
    [SerializeField] public GameObject[] buffs;

    private string tempTimeString;
    private PlayerHability playerHability;

    private void Start()
    {
        playerHability = UIManager._instance.player.GetComponent<PlayerHability>();
        playerHability.OnStamChange += OnStamChange;
        OnStamChange();
    }

    private void OnStamChange()
    {
        UpdateTextStamina();
        stamVisual.fillAmount = playerHability.GetStaminaRatio();
    }

    private void UpdateTextStamina()
    {
        StaminaText.text = playerHability.GetStaminaPlayer().ToString();
    }

    private void Update()
    {
        for (int i = 0; i < buffs.Length; i++)
        {
            if (playerHability.GetOneBufferStamina(i) != null)
            {
                // Index 1 of the images found on and under the slot is the icon target, so each
                // slot needs at least two Image components. The sprite and mask are set only when
                // the buffer's icon changes.
                if (buffs[i].GetComponentsInChildren<Image>()[1].sprite != playerHability.GetOneBufferStamina(i).icon)
                {
                    buffs[i].GetComponentsInChildren<Image>()[1].sprite = playerHability.GetOneBufferStamina(i).icon;
                    buffs[i].GetComponentInChildren<Mask>().showMaskGraphic = true;
                }

                // Times up to 60 show as seconds and longer ones as minutes. For example, 30 shows
                // "30s" and 180 shows "3m".
                if (playerHability.GetBufferTimerStamina(i) <= 60)
                {
                    tempTimeString = playerHability.GetBufferTimerStamina(i).ToString() + "s";
                }
                else
                {
                    tempTimeString = (playerHability.GetBufferTimerStamina(i) / 60).ToString() + "m";
                }
                buffs[i].GetComponentInChildren<TMP_Text>().text = tempTimeString;
            }
            else
            {
                // Each clear is guarded so an empty slot is not rewritten every frame; hiding the
                // mask graphic goes with removing the sprite.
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
