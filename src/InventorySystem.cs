/*
 * Holds a fixed list of slots and implements adding, finding, counting and removing items by
 * scanning that list in order. Each change raises per-slot and general change events for
 * listeners. The first six slots are treated as the hotbar. Free-slot lookups differ in which lock
 * and type filters they apply.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class InventorySystem
{
    private const int hotbarSize = 6;
    [SerializeField] private List<InventorySlot> inventorySlots;
    public UnityAction<InventorySlot> OnInventorySlotChanged;
    public UnityAction OnSlotChanged;
    public UnityAction OnItemDrop;





    public List<InventorySlot> InventorySlots => inventorySlots;
    public int InventorySize => InventorySlots.Count;


    /// <summary>
    /// Every slot is created empty up front, so any index below _size is valid.
    /// </summary>
    public InventorySystem(int _size)
    {
        inventorySlots = new List<InventorySlot>(_size);

        for (int i = 0; i < _size; i++)
        {
            inventorySlots.Add(new InventorySlot());
        }
    }

    /// <summary>
    /// Stacks onto the first slot holding the item only if the whole amount fits there. Otherwise
    /// the whole amount goes into the first free general slot, and nothing is split.
    /// </summary>
    public bool AddToInventory(Item _itemData, int _amount)
    {

        if (isInventoryContainsItem(_itemData, out List<InventorySlot> invSlot))
        {
            foreach (var slot in invSlot)
            {
                if (slot.RoomLeftInStack(_amount))
                {
                    slot.AddToSlot(_amount);
                    OnInventorySlotChanged?.Invoke(slot);
                    OnSlotChanged?.Invoke();
                    return true;

                }

            }

        }


        if (isInventoryHasFreeSlot(out InventorySlot freeSlot))
        {
            if (!freeSlot.isLock)
            {
                freeSlot.UpdateInventorySlot(_itemData, _amount);
                OnInventorySlotChanged?.Invoke(freeSlot);
                OnSlotChanged?.Invoke();
                return true;
            }

        }

        return false;

    }
    /// <summary>
    /// Same search as AddToInventory, but returns the chosen slot's slotID or -1. A slotID that was
    /// never assigned is 0.
    /// </summary>
    public int AddToInventoryAndGetSlotID(Item _itemData, int _amount)
    {

        if (isInventoryContainsItem(_itemData, out List<InventorySlot> invSlot))
        {
            foreach (var slot in invSlot)
            {
                if (slot.RoomLeftInStack(_amount))
                {
                    slot.AddToSlot(_amount);
                    OnInventorySlotChanged?.Invoke(slot);
                    OnSlotChanged?.Invoke();
                    return slot.slotID;

                }

            }

        }


        if (isInventoryHasFreeSlot(out InventorySlot freeSlot))
        {
            if (!freeSlot.isLock)
            {
                freeSlot.UpdateInventorySlot(_itemData, _amount);
                OnInventorySlotChanged?.Invoke(freeSlot);
                OnSlotChanged?.Invoke();
                return freeSlot.slotID;
            }

        }

        return -1;

    }
    /// <summary>
    /// Overwrites the slot regardless of its contents, so _slotID must lie within the list.
    /// </summary>
    public void AddToInventoryWithID(Item _itemData, int _amount, int _slotID)
    {
        inventorySlots[_slotID].UpdateInventorySlot(_itemData, _amount);
        OnInventorySlotChanged?.Invoke(inventorySlots[_slotID]);
        OnSlotChanged?.Invoke();
    }

    public bool isInventoryContainsItem(Item _itemData, out List<InventorySlot> _inventorySlot)
    {


        // Matches by ==, so passing a null item returns every empty slot.
        _inventorySlot = InventorySlots.Where(i => i.ItemData == _itemData).ToList();
        if (_inventorySlot.Count > 0)
        {
            return true;
        }
        else
        {
            return false;
        }


    }

    public bool isInventoryHasFreeSlotWithLimit(out InventorySlot _freeSlot)
    {
        // GetRange needs at least six slots.
        List<InventorySlot> maxhotbarslot = InventorySlots.GetRange(0, hotbarSize);
        _freeSlot = maxhotbarslot.FirstOrDefault(i => i.ItemData == null);

        if (_freeSlot != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool isInventoryHasFreeSlot(out InventorySlot _freeSlot)
    {
        // the first empty slot that may take any item: a locked or gear slot is skipped
        _freeSlot = InventorySlots.FirstOrDefault(i => i.ItemData == null && !i.isLock &&
            (i.itemAllowed == InventorySlot.typeOfItem.All || i.itemAllowed == InventorySlot.typeOfItem.Usable));
        if (_freeSlot != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike the overload above, this checks only for All slots and ignores locks.
    /// </summary>
    public bool isInventoryHasFreeSlot()
    {

        if (InventorySlots.FirstOrDefault(i => i.ItemData == null && i.itemAllowed == InventorySlot.typeOfItem.All) != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool isHotBarHasFreeSlot()
    {

        if (InventorySlots.FirstOrDefault(i => i.ItemData == null && i.itemAllowed == InventorySlot.typeOfItem.Usable) != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }





    /// <summary>
    /// Slots are drained in list order: for example, stacks of 3 and 5 minus 6 clear the first
    /// stack, and the recursive call takes 3 from the second, leaving 2.
    /// </summary>
    public bool RemoveFromInventory(Item _itemData, int _amount)
    {
        // nothing is taken unless the whole amount is there
        if (isInventoryContainsItemWithAmount(_itemData, _amount) && isInventoryContainsItem(_itemData, out List<InventorySlot> invSlot))
        {
            foreach (var slot in invSlot)
            {
                if (slot.StackSize >= _amount)
                {
                    slot.RemoveFromSlot(_amount);
                    // A stack reaching exactly 0 is reset to the empty state.
                    if (slot.StackSize == 0) slot.ClearSlot();
                    OnInventorySlotChanged?.Invoke(slot);
                    OnSlotChanged?.Invoke();

                    return true;
                }
                else if (slot.StackSize < _amount)
                {
                    int removed = slot.StackSize;
                    slot.RemoveFromSlot(slot.StackSize);
                    slot.ClearSlot();
                    RemoveFromInventory(_itemData, _amount - removed);
                    OnInventorySlotChanged?.Invoke(slot);
                    OnSlotChanged?.Invoke();
                    return true;
                }
            }

        }
        return false;

    }

    public bool isInventoryContainsItemWithAmount(Item _itemData, int _amount)
    {
        int currentAmount = 0;
        if (isInventoryContainsItem(_itemData, out List<InventorySlot> slots))
        {
            foreach (var slot in slots)
            {
                currentAmount += slot.StackSize;
            }
            if (currentAmount >= _amount)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns 0 when no slot holds the item.
    /// </summary>
    public int GetAmoutOfItemInInventory(Item _itemData)
    {
        int count = 0;
        if (isInventoryContainsItem(_itemData, out List<InventorySlot> slots))
        {
            foreach (var slot in slots)
            {
                count += slot.StackSize;
            }
        }
        return count;
    }

    public int GetSizeHotBar()
    {
        return hotbarSize;
    }

    public bool isInventoryEmpty()
    {
        bool empty = true;
        foreach (InventorySlot slot in inventorySlots)
        {
            if (slot.ItemData != null)
            {
                empty = false;
            }
        }
        return empty;
    }

}
