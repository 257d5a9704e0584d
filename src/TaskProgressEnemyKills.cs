/*
 * Counts one step per call regardless of the parameter; QuestManager clamps the result to the
 * target.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TaskProgressEnemyKills", menuName = "Quest/Task progress/Killed enemy")]
public class TaskProgressEnemyKills : TaskProgress {

    public override int UpdateProgress(string parameter, int currentValue)
    {
        return currentValue+1;
    }
}
