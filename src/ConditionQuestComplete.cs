/*
 * Condition returning QuestManager.IsQuestComplete for parameters[0].
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionQuestComplete
{
    public static bool Condition(List<string> parameters)
    {
        return QuestManager.IsQuestComplete(parameters[0]);
    }
}
