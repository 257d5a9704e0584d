/*
 * Reports how many of the item whose asset name equals parameter the local player holds in
 * bigInventory.
 */
using UnityEngine;
using Mirror;
using System.Linq;

[CreateAssetMenu(fileName = "TaskProgressHasItem", menuName = "Quest/Task progress/Has item")]
public class TaskProgressHasItem : TaskProgress
{
    public override int UpdateProgress(string parameter, int currentValue)
    {
        // If no item matches, currentValue is returned unchanged; with several matches, the last
        // one's count wins.
        foreach (var item in Resources.FindObjectsOfTypeAll<Item>().Where(x => x.name == parameter))
        {
            currentValue = NetworkClient.localPlayer.GetComponent<PlayerInventory>().bigInventory.GetAmoutOfItemInInventory(item);
        }

        return currentValue;
    }
}
