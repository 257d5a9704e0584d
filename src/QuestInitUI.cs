/*
 * Builds and refreshes quest tracker entries under listOfQuests. Each quest becomes a prefab
 * instance named title plus "Quest", whose "Tasks" child holds rows named "Task-0", "Task-1", and
 * so on. LoadObjective, UpdateQuests and RemoveQuest all find entries by these names, so titles
 * must be unique and AddQuest must run first. LoadObjective rebuilds the rows for one objective
 * and sizes the entry, and AddQuest pads the background around it. Texts and images are reached by
 * index in GetComponentsInChildren order, so the prefab's hierarchy order fixes which element each
 * index means.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestInitUI : MonoBehaviour
{
    [SerializeField] GameObject listOfQuests;
    [SerializeField] GameObject questPrefab;
    [SerializeField] GameObject taskPrefab;
    [SerializeField] GameObject questPanel;
    [SerializeField] Sprite completedSprite;
    [SerializeField] Sprite unCompletedSprite;


    /// <summary>
    /// add the specifier quest in the list of quest on the UI Panel
    /// </summary>
    /// <param name="quest"></param>
    /// <param name="objective"></param>
    public void AddQuest(Quest quest, int objective = 0)
    {
        // The check reads the last entry of QuestManager.questList, not the quest argument. If
        // that entry is complete, nothing is built.
        if (!(QuestManager.questList[QuestManager.questList.Count-1].complete))
        {
            GameObject questObj = Instantiate(questPrefab, listOfQuests.transform);
            // LoadObjective locates the entry by this name, so the name must be set before it
            // runs.
            questObj.name = quest.title + "Quest";
            questObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = quest.title;

            float height = LoadObjective(quest, objective);

            // The background is 50 wider than the entry and 50 taller than the content height. For
            // example, width 300 and height 120 give a background of 350 by 170.
            questObj.transform.Find("QuestBackground").GetComponent<RectTransform>().sizeDelta = new Vector2(questObj.GetComponent<RectTransform>().sizeDelta.x + 50, height + 50);

            questObj.transform.Find("Complete").GetComponent<Image>().sprite = unCompletedSprite;
        }
    }

    /// <summary>
    /// Refresh the progration of the quest in the UI Tracker
    /// </summary>
    public void UpdateQuests()
    {
        if (questPanel.activeSelf)
        {
            // Rows are read for currentObjective, so they must already have been rebuilt by
            // LoadObjective for that objective. A missing Task-n row throws.
            foreach (QuestManager.QuestProgress quest in QuestManager.questList.Where(x => !x.complete))
            {
                GameObject questObj = listOfQuests.transform.Find(quest.quest.title + "Quest").gameObject;

                int completedTasks = 0;
                int taskIndex = 0;
                foreach (Quest.Task task in quest.quest.objectives[quest.currentObjective].tasks)
                {
                    GameObject taskObj = questObj.transform.Find("Tasks").Find("Task-" + taskIndex).gameObject;

                    if (taskObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text != task.description)
                    {
                        taskObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = task.description;
                    }

                    if(task.targetValue > 0)
                    {
                        // Text index 1 is the progress label and image index 3 the bar fill. For
                        // example, 7 of a target of 5 writes "7 / 5" and fills to 1.
                        if(taskObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text != $"{task.currentValue} / {task.targetValue}")
                        {
                            taskObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = $"{task.currentValue} / {task.targetValue}";
                        }
                        if(taskObj.GetComponentsInChildren<Image>()[3].fillAmount != Mathf.Min((float)task.currentValue / task.targetValue, 1))
                        {
                            taskObj.GetComponentsInChildren<Image>()[3].fillAmount = Mathf.Min((float)task.currentValue / task.targetValue, 1);
                        }
                        // A task counts once it reaches targetValue, and tasks without a target
                        // never count. An objective with no tasks shows the completed sprite.
                        if (task.currentValue >= task.targetValue)
                        {
                            completedTasks++;
                        }
                    }
                    else
                    {
                        taskObj.transform.Find("ProgressBar").gameObject.SetActive(false);
                    }
                    taskIndex++;
                }

                if (completedTasks == quest.quest.objectives[quest.currentObjective].tasks.Count)
                {
                    // The icon is set on every pass, so it goes back to the uncompleted sprite if
                    // progress falls below a target.
                    questObj.transform.Find("Complete").GetComponent<Image>().sprite = completedSprite;
                }
                else
                {
                    questObj.transform.Find("Complete").GetComponent<Image>().sprite = unCompletedSprite;
                }
            }
        }
    }

    public float LoadObjective(Quest quest, int objective)
    {
        GameObject questObj = null;
        // The entry comes from the last questList item holding this quest. If the quest is absent,
        // questObj stays null and the next step throws.
        foreach (QuestManager.QuestProgress listQuest in QuestManager.questList.Where(x => x.quest == quest))
        {
            questObj = listOfQuests.transform.Find(listQuest.quest.title + "Quest").gameObject;

        } 

        // Destroy takes effect at the end of the frame, so the old rows stay children until then.
        foreach (Transform task in questObj.transform.Find("Tasks"))
        {
            Destroy(task.gameObject);
        }

        float height = 0;

        int ind = 0;
        // Text index 0 holds the title and index 1 the objective description.
        questObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = quest.objectives[objective].description;
        foreach (Quest.Task task in quest.objectives[objective].tasks)
        {
            GameObject taskObj = Instantiate(taskPrefab, questObj.transform.Find("Tasks"));
            taskObj.name = "Task-" + ind;
            taskObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = task.description;
            if (task.targetValue > 0)
            {
                taskObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = $"{task.currentValue} / {task.targetValue}";
                taskObj.GetComponentsInChildren<Image>()[3].fillAmount = Mathf.Min((float)task.currentValue / task.targetValue, 1);
            }
            else
            {
                taskObj.transform.Find("ProgressBar").gameObject.SetActive(false);
            }
            // The height is the sum of the row heights, then the title and description heights.
            // The Complete icon is placed at that depth and its height added. For example, rows of
            // 40 and 40 with a title of 30 and a description of 20 put the icon at -130.
            height += taskObj.GetComponent<RectTransform>().rect.height;
            ind++;
        }

        height += questObj.GetComponentsInChildren<TextMeshProUGUI>()[0].gameObject.GetComponent<RectTransform>().rect.height;
        height += questObj.GetComponentsInChildren<TextMeshProUGUI>()[1].gameObject.GetComponent<RectTransform>().rect.height;
        questObj.transform.Find("Complete").GetComponent<RectTransform>().anchoredPosition = new Vector2(questObj.transform.Find("Complete").GetComponent<RectTransform>().anchoredPosition.x, -height);
        height += questObj.transform.Find("Complete").GetComponent<RectTransform>().rect.height;
        // The entry gets the unpadded height. AddQuest adds the 50 of background padding.
        questObj.GetComponent<RectTransform>().sizeDelta = new Vector2(questObj.GetComponent<RectTransform>().sizeDelta.x, height);

        return height;

    }

    /// <summary>
    /// Remove the Quest that need to be remove
    /// </summary>
    /// <param name="_quest"></param>
    public void RemoveQuest(Quest _quest)
    {
        // Throws if no entry with that name exists.
        Destroy(listOfQuests.transform.Find(_quest.title + "Quest").gameObject);
    }



}
