using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class DynamicInventory : InventoryDisplay
{
    [SerializeField] protected InventorySlotUI slotItem;

    protected override void Start()
    {
        base.Start();
    }

    public void UpdateDynamicInventory(InventorySystem _inventory)
    {
        Debug.Log("UpdateDynamicInventory");
        // delete all instantiation
        foreach (Transform child in transform.Cast<Transform>())
        { 
            Destroy(child.gameObject);
        }
        // clear the dictionnary
        slotDictionary?.Clear();

        // unsubscribe from the inventory shown before, then if not null subscribe the delegate
        if (inventorySystem != null)
        {
            InventorySystem.OnInventorySlotChanged -= UpdateSlot;
        }
        inventorySystem = _inventory;
        if (inventorySystem != null)
        {
            InventorySystem.OnInventorySlotChanged += UpdateSlot;
        }
        // create new instantiat and create dico
        AssignSlot(_inventory);
    }

    private void OnDisable()
    {
        // unsubscribe
        if (inventorySystem != null)
        {
            InventorySystem.OnInventorySlotChanged -= UpdateSlot;
        }
    }

    public override void AssignSlot(InventorySystem _inventoryDisplay)
    {
        // clear and create new instanciation based on inventorysystem and then add to dictionnary.
        slotDictionary = new Dictionary<InventorySlotUI, InventorySlot>();

        if (_inventoryDisplay == null) { return; }

        for (int i = 0; i < _inventoryDisplay.InventorySize; i++)
        {
            var uiSlot = Instantiate(slotItem, transform);
            slotDictionary.Add(uiSlot, _inventoryDisplay.InventorySlots[i]);
            // ajoute le slot a ce que l'on veut, par exemple faire un carreé de couleur. ou texte
            uiSlot.Init(_inventoryDisplay.InventorySlots[i]);
            uiSlot.UpdateUISlot();
        }
    }
}
