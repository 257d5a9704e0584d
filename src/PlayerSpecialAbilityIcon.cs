/*
 * Shows the local player's special ability state each frame. While the skill is active, the icon
 * is dimmed to 0.4 alpha and the remaining time is shown in seconds. Otherwise the text is
 * cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerSpecialAbilityIcon : MonoBehaviour {
    [SerializeField] private Image abilityIcon;
    [SerializeField] private TMP_Text abilityCooldown;

    private string tempTimeString;
    private Color tempColor;

    private PlayerHability playerHability;

    private void Start()
    {
        playerHability = UIManager._instance.player.GetComponent<PlayerHability>();
    }

    private void Update()
    {
        if (playerHability.isSpecialSkillActive())
        {
            if (abilityIcon.color.a != 0.4f)
            {
                tempColor = new Color(abilityIcon.color.r, abilityIcon.color.g, abilityIcon.color.b, 0.4f);
                abilityIcon.color = tempColor;
            }

            tempTimeString = playerHability.GetTimeSpecialSkill().ToString() + "s";
            abilityCooldown.text = tempTimeString;
        }
        else 
        {
            if (abilityCooldown.text != string.Empty)
            {
                abilityCooldown.text = string.Empty;
            }

            // Full alpha returns only once the cooldown has also ended, so the icon stays dimmed
            // through the cooldown after the skill stops.
            if (!playerHability.isCoolDownSpecialSkillActive() && abilityIcon.color.a != 1)
            {
                tempColor = new Color(abilityIcon.color.r, abilityIcon.color.g, abilityIcon.color.b, 1);
                abilityIcon.color = tempColor;
            }
        }
    }
}
