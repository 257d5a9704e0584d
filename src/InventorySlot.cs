/*
 * One inventory cell: an item reference and a count, with an empty slot encoded as a null item and
 * a count of -1, plus lock, allowed-type, selection and slot-number fields used by the
 * inventories.
 */
using UnityEngine;

[System.Serializable]
public class InventorySlot
{
    [SerializeField] private Item itemData;
    [SerializeField] private int stackSize;
    [SerializeField] public bool isLock;
    [SerializeField] public typeOfItem itemAllowed;

    [SerializeField] public bool isSelected;
    public bool isInChestInventory;
    public int slotID;

    public Item ItemData => itemData;
    public int StackSize => stackSize;
    public bool IsLock => isLock;

    public InventorySlot(Item _item, int _amount)
    {
        itemData = _item;
        stackSize = _amount;
        isLock = false;
        itemAllowed = typeOfItem.All;

        isSelected = false;
        isInChestInventory = false;
        slotID = 0;
    }

    public InventorySlot()
    {
        ClearSlot();
    }

    public void ClearSlot()
    {
        itemData = null;
        stackSize = -1;
    }

    /// <summary>
    /// The incoming count is added to the current one when the item matches (compared with ==);
    /// otherwise the item is replaced and the count restarts from 0.
    /// </summary>
    public void AssignItem(InventorySlot _inventorySlot)
    {
        if (itemData == _inventorySlot.itemData)
        {
            AddToSlot(_inventorySlot.stackSize);
        }
        else
        {
            itemData = _inventorySlot.itemData;
            stackSize = 0;
            AddToSlot(_inventorySlot.stackSize);
        }
    }

    public void UpdateInventorySlot(Item data, int amount)
    {
        itemData = data;
        stackSize = amount;
    }

    /// <summary>
    /// Reports the space left before adding: for example, a maximum of 10 and a stack of 7 give 3.
    /// </summary>
    public bool RoomLeftInStack(int _amountToAdd, out int _amountRemaining)
    {
        _amountRemaining = ItemData.maxStackQuantity - stackSize;
        return RoomLeftInStack(_amountToAdd);

    }

    public bool RoomLeftInStack(int _amountToAdd)
    {
        // The slot must hold an item, since the maximum comes from itemData.
        if (stackSize + _amountToAdd <= itemData.maxStackQuantity) return true;
        else return false;
    }

    public void AddToSlot(int _amount)
    {
        stackSize += _amount;
    }

    public void RemoveFromSlot(int _amount)
    {
        stackSize -= _amount;
    }

    internal bool SplitStack(out InventorySlot splitsStack)
    {
        if (stackSize <= 1)
        {
            splitsStack = null;
            return false;
        }

        // stackSize / 2 is integer division, so 5 yields 2: this slot keeps 3 and the new slot
        // gets 2.
        int halfStack = Mathf.RoundToInt(stackSize / 2);

        RemoveFromSlot(halfStack);

        splitsStack = new InventorySlot(itemData, halfStack);

        return true;
    }


    public enum typeOfItem
    {
        All,
        Usable,
        Armor,
        Helmet,
        Chestplate,
        Pants,
        Boots
    }


}
