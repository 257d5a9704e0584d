/*
 * Holds the player's two inventories: the inherited hotbar, whose last four slots are gear slots,
 * and a separate backpack. Awake sets up both of them. The add and remove methods change the
 * contents and keep the weight in PlayerHability in step, always by item weight times quantity,
 * and only when the change succeeds. The static request event asks the display controller to show
 * the backpack.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerInventory : InventoryHolder
{
    // inventory needed if player is in a chest.
    [SerializeField] private int bigInventorySize;
    [SerializeField] public InventorySystem bigInventory;

    public InventorySystem BigInventory => bigInventory;

    private PlayerHability playerStat;

    public static UnityAction<InventorySystem> onPlayerInventoryDisplayRequested;
    public UnityAction OnInventoryOpen;

    protected override void Awake()
    {
        base.Awake();
        // normal inventory. For nap, build, weapon... 
        // big inventory for chest or storage
        bigInventory = new InventorySystem(bigInventorySize);

        // BackPack Player Part 1.
        int index;
        // The last four slots are locked. With InventorySize 10, slots 9, 8, 7 and 6 are locked,
        // and the lines below make 6 Helmet, 7 Chestplate, 8 Pants and 9 Boots. A size below four
        // would index out of range.
        for (int x=0; x<4; x++)
        {
            InventorySystem.InventorySlots[InventorySystem.InventorySize - 1 - x].isLock = true;
        }
        inventorySystem.InventorySlots[inventorySystem.InventorySize - 1 - 3].itemAllowed = InventorySlot.typeOfItem.Helmet;
        inventorySystem.InventorySlots[inventorySystem.InventorySize - 1 - 2].itemAllowed = InventorySlot.typeOfItem.Chestplate;
        inventorySystem.InventorySlots[inventorySystem.InventorySize - 1 - 1].itemAllowed = InventorySlot.typeOfItem.Pants;
        inventorySystem.InventorySlots[inventorySystem.InventorySize - 1].itemAllowed = InventorySlot.typeOfItem.Boots;

        // BackPack Player Part 2.
        for (int x = 0; x < inventorySystem.InventorySize - 4; x++)
        {
            // Every other slot is unlocked and takes any usable item; with size 10, these are
            // slots 0 to 5.
            InventorySystem.InventorySlots[x].isLock = false;
            InventorySystem.InventorySlots[x].itemAllowed = InventorySlot.typeOfItem.Usable;
        }

        playerStat = GetComponent<PlayerHability>();

        index = 0;
        foreach (InventorySlot slot in bigInventory.InventorySlots)
        {
            // Each backpack slot's ID is set to its position in the array, 0 to n-1.
            slot.slotID = index;
            index++;
        }
    }

    public void GetBigInventory()
    {
        // InventoryController subscribes DisplayPlayerInventory to this event, which shows the
        // backpack.
        onPlayerInventoryDisplayRequested?.Invoke(bigInventory);
    }

    // use for adding item in inventory
    public bool AddItemToBackPack(Item _item, int _quantity)
    {
        if(bigInventory.AddToInventory(_item, _quantity))
        {
            AddWeightInventory(_item, _quantity);
            return true;
        }
        return false;
    }
    public bool AddItemToHotbar(Item _item, int _quantity)
    {
        // The hotbar is tried first and the backpack second. Weight is added only for the
        // inventory that took the item.
        if (InventorySystem.AddToInventory(_item, _quantity))
        {
            AddWeightInventory(_item, _quantity);
            return true;
        }
        if (bigInventory.AddToInventory(_item, _quantity))
        {
            AddWeightInventory(_item, _quantity);
            return true;
        }
        return false;
    }

    /// <summary>
    /// For example, an item weighing 2 with a quantity of 5 adds 10.
    /// </summary>
    public void AddWeightInventory(Item _item, int _quantity)
    {
        // add weight to player
        uint weightNew = (uint)(_item.weight * _quantity);
        playerStat.AddWeight(weightNew);
    }

    // use for removing item in inventory
    public bool RemoveItem(Item _item, int _quantity)
    {
        if (InventorySystem.RemoveFromInventory(_item, _quantity))
        {
            RemoveWeightInventory(_item, _quantity);
            return true;
        }

        if (bigInventory.RemoveFromInventory(_item, _quantity))
        {
            RemoveWeightInventory(_item, _quantity);
            return true;
        }

        // the amount split between the hotbar and the backpack: the hotbar's part, then the rest
        int inHotbar = InventorySystem.GetAmoutOfItemInInventory(_item);
        // If neither inventory removes the whole amount alone, the hotbar's share is removed first
        // and the rest is removed by recursion. For example, to remove 7 when the hotbar holds 3
        // and the backpack 5: the combined check passes, 3 come from the hotbar, and
        // RemoveItem(_item, 4) takes the rest from the backpack.
        if (isInventoryContainsItemWithAmount(_item, _quantity) && InventorySystem.RemoveFromInventory(_item, inHotbar))
        {
            RemoveWeightInventory(_item, inHotbar);
            return RemoveItem(_item, _quantity - inHotbar);
        }
        return false;
    }

    public void RemoveWeightInventory(Item _item, int _quantity)
    {
        // remove weight from player
        uint weightNew = (uint)(_item.weight * _quantity);
        playerStat.RemoveWeight(weightNew);
    }

    public void ResetInventoryWeight()
    {
        playerStat.ResetWeight();
    }

    public bool isInventoryContainsItemWithAmount(Item _item, int _quantity)
    {
        if (InventorySystem.isInventoryContainsItemWithAmount(_item, _quantity))
        {
            return true;
        }

        if (bigInventory.isInventoryContainsItemWithAmount(_item, _quantity))
        {
            return true;
        }
        // Reached only when neither inventory alone holds enough, so the two counts are summed.
        return InventorySystem.GetAmoutOfItemInInventory(_item) + bigInventory.GetAmoutOfItemInInventory(_item) >= _quantity;
    }

    // click on hotbar inventory
    // to check through all my selection slot 
    // and to change the rendering when click
    // get the item for more interaction.
    public Item getItemByPlayerSelection(int _idSlot)
    {
        // Selection is cleared on every slot except the four gear slots, then set on the chosen
        // one. _idSlot must be a valid index; an empty slot returns null.
        for (int x = 0; x < inventorySystem.InventorySize - 4; x++)
        {
            InventorySystem.InventorySlots[x].isSelected = false;
        }

        InventorySystem.InventorySlots[_idSlot].isSelected = true;
        
        return InventorySystem.InventorySlots[_idSlot].ItemData;
    }

    public void UpdateHotbarUI(InventorySlot _slot)
    {
        // Raises the slot-changed event so that a subscribed DynamicInventory redraws the UI slot
        // that is bound to _slot.
        inventorySystem.OnInventorySlotChanged?.Invoke(_slot);
    }
}
