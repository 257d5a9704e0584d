using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Queues skill level-ups and shows at most maxSkillPopUp pop-ups at a time, each for PopUpSkill's
/// 2 seconds, as ItemPopUpList does for loot.
/// </summary>
public class SkillPopUp : MonoBehaviour
{
    [SerializeField] private GameObject popUpTemplate;
    [SerializeField] private Transform popUpPanel;

    private List<PopUpSkill> skillsMainList = new List<PopUpSkill>();
    private List<PopUpSkill> skillsDisplayList = new List<PopUpSkill>();
    private Dictionary<PopUpSkill, GameObject> popUps = new Dictionary<PopUpSkill, GameObject>();
    private int maxSkillPopUp = 3;
    private int spaceUsed = 0;

    void Update()
    {
        // New level-ups are inserted at index 0, so the oldest waiting ones are shown first.
        for (int i = skillsMainList.Count - spaceUsed - 1; i > -1 && spaceUsed < maxSkillPopUp; i--)
        {
            skillsDisplayList.Insert(0, skillsMainList[i]);
            spaceUsed += 1;
        }

        for (int i = skillsDisplayList.Count - 1; i > -1; i--)
        {
            PopUpSkill skill = skillsDisplayList[i];
            if (skill.IsDisplayed == false)
            {
                skill.IsDisplayed = true;
                GameObject popUp = Instantiate(popUpTemplate, popUpPanel);
                popUp.name = skill.Name + "PopUp";
                popUp.transform.Find("Name").GetComponent<TMP_Text>().text = skill.Name;
                popUp.transform.Find("Level").GetComponent<TMP_Text>().text = "Lvl " + skill.Level;
                popUps[skill] = popUp;
            }
            else if (skill.RemoveTimer <= 0)
            {
                Destroy(popUps[skill]);
                popUps.Remove(skill);
                skillsMainList.Remove(skill);
                skillsDisplayList.RemoveAt(i);
                spaceUsed--;
            }
            else
            {
                skill.RemoveTimer -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// A skill already queued is not added again: its level is raised and, if shown, its timer restarts.
    /// </summary>
    public void AddToMainList(string _name, int _level)
    {
        PopUpSkill queued = skillsMainList.Find(x => x.Name == _name);
        if (queued == null)
        {
            skillsMainList.Insert(0, new PopUpSkill(_name, _level));
            return;
        }
        queued.Level = _level;
        if (popUps.TryGetValue(queued, out GameObject popUp))
        {
            queued.RemoveTimer = queued.ResetTimer();
            popUp.transform.Find("Level").GetComponent<TMP_Text>().text = "Lvl " + _level;
        }
    }
}
