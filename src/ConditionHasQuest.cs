/*
 * Condition that passes parameters[0] to QuestManager.HasQuest and returns its answer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionHasQuest
{
    public static bool Condition(List<string> parameters)
    {
        return QuestManager.HasQuest(parameters[0]);
    }
}
