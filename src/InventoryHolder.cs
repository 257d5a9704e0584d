/*
 * Network component that gives an object a slot inventory sized from the inspector, built in Awake
 * so subclasses can use it in Start.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.Events;
using static InventorySlot;

[Serializable]

public class InventoryHolder : NetworkBehaviour
{
    [SerializeField] private int inventorySize;
    [SerializeField] public InventorySystem inventorySystem;
    /// <summary>
    /// Static, so one subscriber receives display requests from every holder.
    /// </summary>
    public static UnityAction<InventorySystem> onDynamicInventoryDisplayRequested;

    public InventorySystem InventorySystem => inventorySystem;


    protected virtual void Awake()
    {
        inventorySystem = new InventorySystem(inventorySize);
    }




}
