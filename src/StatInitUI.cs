/*
 * Builds one UI row per player skill in Start from PlayerHability.GetAllSkills, naming each row
 * after the skill plus "Skill". While statPanel is active, every frame refreshes the level text
 * and experience bar of skills that come before Skills.Dodge. Skills from Dodge on show only their
 * name, with the progress bar hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Open / Close the UI of stat in PlayerUI
/// </summary>
public class StatInitUI : MonoBehaviour
{
    [SerializeField] GameObject listOfSkills;
    [SerializeField] GameObject skillPrefab;


    private SkillsPlayer[] playerSkillList;
    [SerializeField] GameObject statPanel;

    private void Start()
    {

        playerSkillList = UIManager._instance.player.GetComponent<PlayerHability>().GetAllSkills();

        foreach (SkillsPlayer skill in playerSkillList)
        {
            GameObject skillObj = Instantiate(skillPrefab, listOfSkills.transform);
            skillObj.name = skill.GetName() + "Skill";
            skillObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = skill.GetName();
            // Enum order splits skills, and values before Dodge are levelled. The float cast keeps
            // the fill from rounding down to 0: 30 of 120 experience gives 0.25.
            if(skill.enumSkills < Skills.Dodge)
            {
                skillObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = skill.GetLevel().ToString();
                skillObj.GetComponentsInChildren<Image>()[2].fillAmount = (float)skill.GetExpLevel() / skill.GetMaxExpLevel();
            }
            else
            {
                skillObj.transform.Find("ProgressBar").gameObject.SetActive(false);
            }


        }
    }

    private void Update()
    {
        if (statPanel.activeSelf)
        {
            UpdateSkills();
        }
    }

    private void UpdateSkills()
    {
        foreach (SkillsPlayer skill in playerSkillList)
        {
            if (skill.enumSkills < Skills.Dodge)
            {
                // GameObject.Find searches all active objects in the scene for the name given in
                // Start.
                GameObject skillObj = GameObject.Find(skill.GetName() + "Skill");
                if (skillObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text != skill.GetLevel().ToString())
                    skillObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = skill.GetLevel().ToString();
                // Fill and level text are written only when they differ from the skill's current
                // values.
                if (skillObj.GetComponentsInChildren<Image>()[2].fillAmount != (float)skill.GetExpLevel() / skill.GetMaxExpLevel())
                    skillObj.GetComponentsInChildren<Image>()[2].fillAmount = (float)skill.GetExpLevel() / skill.GetMaxExpLevel();
            }
            
        }
    }
}
