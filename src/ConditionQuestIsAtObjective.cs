/*
 * Condition true when the current objective of quest parameters[0] equals integer parameters[1].
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionQuestIsAtObjective
{
    public static bool Condition(List<string> parameters)
    {
        return QuestManager.GetCurrentObjective(parameters[0]) == int.Parse(parameters[1]);
    }
}
