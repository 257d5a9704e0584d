/*
 * Each frame copies life, stamina and each skill's name, level and experience from the assigned
 * PlayerHability into UI Text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiPlayer : MonoBehaviour
{
    [SerializeField] private Text textLife;
    [SerializeField] private Text textStamina;
    [SerializeField] private PlayerHability playerUi;
    [SerializeField] private Text[] TextSkills;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        textLife.text = "Life = " + playerUi.GetLife();
        textStamina.text = "Stamina = " + playerUi.GetStaminaPlayer();
        // GetSkills is asked for every index below TextSkills.Length, and skill i is shown in
        // TextSkills[i].
        for (int i = 0; i < TextSkills.Length; i++)
        {
            TextSkills[i].text = playerUi.GetSkills(i).GetName() + " level:" + playerUi.GetSkills(i).GetLevel()+ "   exp:" + playerUi.GetSkills(i).GetExpLevel();
        }
    }
}
