/*
 * Tracks quest progress in one static list and moves it forward from game events. Kill and item
 * events go through UpdateKillTasks or UpdateItemTasks into UpdateProgress, which steps the
 * current objective's task counters and calls AdvanceQuest once all are reached; AdvanceQuest
 * updates the quest UI and the player controller. Counters live on the Quest assets, and Save and
 * Load persist them with each entry's objective and completion in a line-based file.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class QuestManager : MonoBehaviour
{

    [SerializeField]
    GameObject VFXQuestCompleted;

    /// <summary>
    /// Entries are matched by asset reference in GiveQuest and AdvanceQuest and by asset name in
    /// the lookups.
    /// </summary>
    public static List<QuestProgress> questList = new List<QuestProgress>();

    public class QuestProgress
    {
        public Quest quest;
        /// <summary>
        /// A completed quest keeps this at its last index, so indexing objectives with it stays in
        /// range.
        /// </summary>
        public int currentObjective;
        public bool complete;
    }

    public static void GiveQuest(Quest quest, int objective = 0, bool complete = false)
    {
        // Giving a quest zeroes every task counter on the asset; Load restores saved counters
        // after this.
        foreach (Quest.Objective objec in quest.objectives)
        {
            foreach (Quest.Task t in objec.tasks)
            {
                t.currentValue = 0;
            }
        }
        bool alreadyHaveQuest = false;
        QuestProgress q = new QuestProgress
        {
            quest = quest,
            currentObjective = objective,
            complete = complete
        };

        // The break exits right after Remove, before enumeration resumes over the changed list;
        // only one earlier entry is replaced.
        foreach (QuestProgress x in questList.Where(x => x.quest == quest))
        {
            questList.Remove(x);
            alreadyHaveQuest = true;
            break;
        }

        // The new entry is always appended last, which Load relies on to fetch it.
        questList.Add(q);

        // Only a quest not held before gets a new UI entry.
        if (!alreadyHaveQuest)
            FindObjectOfType<QuestInitUI>().AddQuest(q.quest, objective);

    }

    public static void AdvanceQuest(Quest quest)
    {
        foreach (QuestProgress x in questList.Where(x => x.quest == quest))
        {
            if (!x.complete)
            {
                // With three objectives, index 2 marks the quest complete and index 0 moves to 1.
                if (x.currentObjective == x.quest.objectives.Count - 1)
                {
                    x.complete = true;
                    UIManager._instance.playerUI.transform.Find("UI_Inventory").GetComponentInChildren<QuestInitUI>().RemoveQuest(x.quest);
                    UIManager._instance.player.GetComponent<PlayerController>().questCompleted();
                }
                else
                {
                    x.currentObjective++;
                    FindObjectOfType<QuestInitUI>().LoadObjective(quest, x.currentObjective);
                }
            }
        }
    }

    public static bool HasQuest(string quest)
    {
        if (questList.Where(x => x.quest.name == quest).Any())
            return true;
        return false;
    }
    public static bool IsQuestComplete(string quest)
    {
        if (questList.Where(x => x.quest.name == quest).Any())
            return questList.Where(x => x.quest.name == quest).First().complete;
        return false;
    }
    public static int GetCurrentObjective(string quest)
    {
        if (questList.Where(x => x.quest.name == quest).Any())
            return questList.Where(x => x.quest.name == quest).First().currentObjective;
        return 0;
    }

    public static void UpdateItemTasks()
    {
        UpdateProgress("Mushroom_Quest");
    }

    public static void UpdateKillTasks(string enemy)
    {
        foreach (QuestProgress x in questList)
        {

            // A task matches when it has a progress rule and its parameter equals the enemy name;
            // two matching tasks in one objective run UpdateProgress twice.
            foreach (Quest.Task t in x.quest.objectives[x.currentObjective].tasks)
            {
                if (t.taskProgress != null)
                {
                    if (t.parameter == enemy)
                    {
                        UpdateProgress(x.quest.name);


                    }
                }
            }
        }
    }

    public static void UpdateProgress(string quest)
    {
        foreach (QuestProgress x in questList.Where(x => x.quest.name == quest))
        {
            if (!x.complete)
            {
                bool advance = true;

                if (x.quest.objectives[x.currentObjective].tasks.Count == 0)
                    advance = false;

                // Each task with a rule is stepped here, whether or not it matched the event that
                // led to this call.
                foreach (Quest.Task t in x.quest.objectives[x.currentObjective].tasks)
                {

                    if (t.taskProgress != null)
                    {
                        // With target 3, counter 2 and the kill rule, the result is min(3, 3) = 3;
                        // a further kill stays at 3.
                        t.currentValue = Mathf.Min(t.taskProgress.UpdateProgress(t.parameter, t.currentValue), t.targetValue);

                        if (t.currentValue < t.targetValue || !t.autocomplete)
                        {
                            advance = false;
                        }
                    }
                    // Tasks without a rule or with target 0 block auto-advance; only a direct
                    // AdvanceQuest call moves past them.
                    if (t.taskProgress == null || t.targetValue == 0)
                    {
                        advance = false;
                    }
                }
                if (advance)
                {
                    AdvanceQuest(x.quest);
                }
            }
        }
        FindObjectOfType<QuestInitUI>().UpdateQuests();
    }
    
    /// <summary>
    /// Writes, per quest, a _quest_ marker, the asset name, objective index and completion flag,
    /// then per objective an _objective_ marker followed by one counter line per task.
    /// </summary>
    public static void Save()
    {
        string hostAddress = null;
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
        {
            hostAddress = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2;
        }
        if (GameObject.Find("@NetworkManager 2"))
        {
            hostAddress = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress;
        }
        string persistentFilePath = Application.persistentDataPath + "/" + hostAddress + "/quests.txt";
        if (!File.Exists(persistentFilePath))
        {
            File.WriteAllText(persistentFilePath, "");
        }
        StreamWriter writer = new StreamWriter(persistentFilePath);
        foreach (QuestProgress x in questList)
        {
            writer.WriteLine("_quest_");
            writer.WriteLine(x.quest.name);
            writer.WriteLine(x.currentObjective);
            writer.WriteLine(x.complete);
            foreach (Quest.Objective y in x.quest.objectives)
            {
                writer.WriteLine("_objective_");
                foreach (Quest.Task z in y.tasks)
                {
                    writer.WriteLine(z.currentValue);
                }
            }
        }

        writer.Close();
        writer.Dispose();
    }
    
    public static void Load()
    {
        string hostAddress = null;
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
        {
            hostAddress = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2;
        }
        if (GameObject.Find("@NetworkManager 2"))
        {
            hostAddress = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress;
        }
        string persistentFilePath = Application.persistentDataPath + "/" + hostAddress + "/quests.txt";
        if (!File.Exists(persistentFilePath))
            return;

        // Lines are split on line feeds and carriage returns trimmed, so files written with either
        // line ending parse the same.
        string[] strings = File.ReadAllText(persistentFilePath).TrimEnd('\n').Split('\n');

        for (int i = 0; i < strings.Length; i++)
        {
            strings[i] = strings[i].TrimEnd('\r');
        }

        QuestProgress progress = null;
        int objectiveIndex = 0;
        for (int i = 0; i < strings.Length; i++)
        {
            if (strings[i] == "_quest_")
            {
                // i moves to the name line; the next two lines hold the objective index and flag,
                // and i += 2 leaves i on the flag so the loop's increment reaches the next marker.
                i++;
                GiveQuest(Resources.Load<Quest>("ScriptableObjects/Quests/" + strings[i]), int.Parse(strings[i + 1]), bool.Parse(strings[i + 2]));
                progress = questList[questList.Count - 1];

                i += 2;
                objectiveIndex = 0;
            }
            else if (strings[i] == "_objective_")
            {
                // Counter lines are read using the asset's current task count per objective, so
                // the file must match the asset's structure or int.Parse reaches a marker line.
                foreach (Quest.Task z in progress.quest.objectives[objectiveIndex].tasks)
                {
                    i++;
                    z.currentValue = int.Parse(strings[i]);
                }
                objectiveIndex++;
            }
        }
        FindObjectOfType<QuestInitUI>().UpdateQuests();
    }
}
