/*
 * Default task progress rule: returns the counter unchanged; subclasses override UpdateProgress.
 */
using Mirror;
using UnityEngine;

//Classe "mère"
public class TaskProgress : ScriptableObject
{
    public virtual int UpdateProgress(string parameter, int currentValue)
    {
        return currentValue;
    }
}
