/*
 * Shows the item stack currently held by the cursor and makes the icon follow the mouse. The held
 * stack is dropped into the world through a server command when the player clicks outside any UI
 * element, or when the dynamic inventory panel is hidden. Each drop removes the carried weight,
 * raises the inventory's drop event and empties the cursor slot.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Mirror;

public class MouseItemData : NetworkBehaviour
{
    public Image itemSprite;
    public TextMeshProUGUI itemQuantity;
    public InventorySlot mouseInventorySlot;
    public InventoryHolder inventoryHolder;
    public GameObject dynamicInventory;

    [SyncVar] string itemName;
    [SyncVar] int itemAmount;

    void Awake()
    {
        itemSprite.color = Color.clear;
        itemQuantity.text = "";
    }

    void Start()
    {
        inventoryHolder = UIManager._instance.player.GetComponent<InventoryHolder>();
    }


    /// <summary>
    /// Merges the given stack into the held one, so the incoming slot must carry an item for the
    /// icon lookup.
    /// </summary>
    public void UpdateMouseSlot(InventorySlot _mouseInventorySlot)
    {
        mouseInventorySlot.AssignItem(_mouseInventorySlot);
        itemSprite.sprite = mouseInventorySlot.ItemData.icon;
        itemQuantity.text = mouseInventorySlot.StackSize.ToString();
        itemSprite.color = Color.white;
    }

    void Update()
    {

        if (mouseInventorySlot.ItemData != null)
        {
            transform.position = Mouse.current.position.ReadValue();

            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                // A click that hits no UI element counts as dropping onto the world.
                if (!isMouseOverUIObject())
                {
                    itemName = mouseInventorySlot.ItemData.name;
                    itemAmount = mouseInventorySlot.StackSize;

                    UIManager._instance.player.GetComponent<PlayerInventory>().RemoveWeightInventory(mouseInventorySlot.ItemData, itemAmount);
                    inventoryHolder.GetComponent<PlayerController>().CmdDropTheItem(itemName, itemAmount);




                    inventoryHolder.inventorySystem.OnItemDrop?.Invoke();


                    ClearSlot();
                }
            }

            // Closing the inventory panel while holding a stack drops it the same way, so the
            // stack is never left on the cursor.
            if (dynamicInventory.activeInHierarchy == false)
            {
                itemName = mouseInventorySlot.ItemData.name;
                itemAmount = mouseInventorySlot.StackSize;

                UIManager._instance.player.GetComponent<PlayerInventory>().RemoveWeightInventory(mouseInventorySlot.ItemData, itemAmount);
                inventoryHolder.GetComponent<PlayerController>().CmdDropTheItem(itemName, itemAmount);

                inventoryHolder.inventorySystem.OnItemDrop?.Invoke();


                ClearSlot();
            }

        }
    }

    public void ClearSlot()
    {
        mouseInventorySlot.ClearSlot();
        itemSprite.sprite = null;
        itemQuantity.text = string.Empty;
        itemSprite.color = Color.clear;
    }

    /// <summary>
    /// Raycasts the current pointer position through the EventSystem, so any hit UI element blocks
    /// the drop.
    /// </summary>
    public static bool isMouseOverUIObject()
    {

        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Mouse.current.position.ReadValue();
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        return results.Count > 0;

    }

}
