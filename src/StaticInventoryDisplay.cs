/*
 * Inventory view bound to a fixed array of slot UIs assigned in the inspector. Start replaces the
 * serialized holder with the player's InventoryHolder, subscribes UpdateSlot to slot changes, and
 * pairs each slot UI with the inventory slot at the same index. Update rewrites the armor text
 * only when the value changes and redraws every slot while the player is dead.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StaticInventoryDisplay : InventoryDisplay
{
    [SerializeField] InventoryHolder inventoryHolder;
    [SerializeField] InventorySlotUI[] inventorySlots;
    [SerializeField] TextMeshProUGUI armorText; 

    /// <summary>
    /// Starting at -1 makes the first Update write the armor text, unless GetArmor itself returns
    /// -1.
    /// </summary>
    private int oldArmor = -1;
    private int newArmor;

    protected override void Start()
    {
        base.Start();

        inventoryHolder = UIManager._instance.player.GetComponent<InventoryHolder>();

        if (inventoryHolder != null)
        {
            inventorySystem = inventoryHolder.inventorySystem;
            inventorySystem.OnInventorySlotChanged += UpdateSlot;
        }
        else Debug.LogWarning($"No inventory assigned to {this.gameObject}");
        AssignSlot(inventorySystem);
    }


    private void Update()
    {
        newArmor = UIManager._instance.player.GetComponent<PlayerHability>().GetArmor();
        if (newArmor != oldArmor)
        {
            oldArmor = newArmor;
            armorText.text = UIManager._instance.player.GetComponent<PlayerHability>().GetArmor().ToString();
        }

        // While GetDeath is true, all slots are redrawn every frame in addition to the change
        // event.
        if(inventoryHolder.gameObject.GetComponent<PlayerHability>().GetDeath())
        {
            foreach (InventorySlot slot in inventoryHolder.inventorySystem.InventorySlots)
            {
                UpdateSlot(slot);
            }
        }

    }

    public override void AssignSlot(InventorySystem inventoryDisplay)
    {
        slotDictionary = new Dictionary<InventorySlotUI, InventorySlot>();

        // A size mismatch is only logged. The loop still runs to InventorySize, so fewer UI slots
        // than inventory slots throws on inventorySlots[i].
        if(inventorySlots.Length != inventorySystem.InventorySize) 
        {
            Debug.Log($"Inventory slots out of sync on {this.gameObject}");
        }
        for(int i = 0; i < inventorySystem.InventorySize; i++)
        {
            slotDictionary.Add(inventorySlots[i], inventorySystem.InventorySlots[i]);

            inventorySlots[i].Init(inventorySystem.InventorySlots[i]);
        }

    }


}
