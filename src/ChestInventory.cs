/*
 * Mirrors a chest's contents over the network as three parallel synced lists holding item name,
 * amount and slot index, and renders them into the inherited slot inventory while the chest is
 * open. Clients append or remove entries through server commands that anyone may call. The server
 * checks each value on its own before adding it. Each frame an open chest rebuilds its slots from
 * the lists and clears slots that no entry names. Destroying a chest spawns one dropped bag per
 * occupied slot.
 */
using Mirror;
using UnityEngine;

public class ChestInventory : InventoryHolder
{
    public bool isInChest;

    /// <summary>
    /// Entry i across these three lists describes one stack, so adds must reach all three lists and
    /// removals take the same index from each to keep them aligned.
    /// </summary>
    public readonly SyncList<string> InventoryChestItemsName = new SyncList<string>();
    public readonly SyncList<int> InventoryChestItemsAmount = new SyncList<int>();
    public readonly SyncList<int> InventoryChestSlotID = new SyncList<int>();
    Animator chestAnimator;

    [SerializeField] GameObject bagPrefab;
    public int newStackSize;
    private int entriesInSlot;

    void Start()
    {
        // Each slot's slotID is set to its list index here, so a slot number stored in the lists
        // can index InventorySlots directly.
        isInChest = false;

        int index = 0;

        foreach (InventorySlot slot in inventorySystem.InventorySlots)
        {
            slot.isInChestInventory = true;
            slot.slotID = index;
            index++;

        }

        chestAnimator = GetComponent<Animator>();
    }

    void Update()
    {
        // While the chest is open its slots are rebuilt from the synced lists on every frame.
        if (isInChest)
        {
            UpdateChestWithData();
        }

        chestAnimator.SetBool("isOpen", isInChest);

        // A dead player's loot chest with no entries left asks the server to remove it and closes
        // the local player's inventory.
        if (gameObject.name == "DeadPlayerLoot" && InventoryChestItemsName.Count == 0)
        {
            CmdDestroyChestOfDeadPlayer();
            UIManager._instance.player.GetComponent<PlayerController>().CloseInventory();
        }
    }

    /// <summary>
    /// Callable without authority, so the server rejects names missing from the item dictionary,
    /// amounts below 1 and slot numbers outside the inventory.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdAddItemNameInChestInventory(string _itemName)
    {
        // the server takes only an item that exists
        if (!ScriptableDictionnary.Instance.itemDictionnary.ContainsKey(_itemName)) return;
        InventoryChestItemsName.Add(_itemName);
    }
    [Command(requiresAuthority = false)]
    public void CmdAddItemAmountInChestInventory(int _itemAmount)
    {
        if (_itemAmount < 1) return;
        InventoryChestItemsAmount.Add(_itemAmount);
    }

    [Command(requiresAuthority = false)]
    public void CmdAddSlotIDInChestInventory(int _SlotID)
    {
        if (_SlotID < 0 || _SlotID >= inventorySystem.InventorySize) return;
        InventoryChestSlotID.Add(_SlotID);
    }

    [Command(requiresAuthority = false)]
    public void CmdRemoveItemInChestInventory(int _SlotID)
    {

        // IndexOf finds only the first entry for the slot, and the count checks guard against the
        // three lists having different lengths.
        int entryIndex = InventoryChestSlotID.IndexOf(_SlotID);

        if (entryIndex < 0 || entryIndex >= InventoryChestItemsName.Count || entryIndex >= InventoryChestItemsAmount.Count)
        {
            return;
        }

        InventoryChestItemsName.RemoveAt(entryIndex);
        InventoryChestItemsAmount.RemoveAt(entryIndex);
        InventoryChestSlotID.RemoveAt(entryIndex);

    }

    /// <summary>
    /// Merges all entries for one slot into a single entry: for example, entries of 4 and 6 in slot
    /// 3 are removed and one entry of 10 for slot 3 is appended.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdFixStackSize(int _slotForUpdate)
    {
        newStackSize = 0;
        string itemName = string.Empty;
        for (int i = 0; i < InventoryChestSlotID.Count; i++)
        {
            if (InventoryChestSlotID[i] == _slotForUpdate)
            {
                newStackSize += InventoryChestItemsAmount[i];
                entriesInSlot++;
            }

        }

        if (entriesInSlot >= 2)
        {
            // The walk runs backwards so each RemoveAt shifts only entries already visited.
            // itemName ends as the name of the lowest-index match.
            for (int i = InventoryChestSlotID.Count; i > 0; i--)
            {
                if (InventoryChestSlotID[i - 1] == _slotForUpdate)
                {
                    itemName = InventoryChestItemsName[i - 1];
                    InventoryChestItemsName.RemoveAt(i - 1);
                    InventoryChestItemsAmount.RemoveAt(i - 1);
                    InventoryChestSlotID.RemoveAt(i - 1);

                }
            }
            entriesInSlot = 0;
            InventoryChestItemsName.Add(itemName);
            InventoryChestItemsAmount.Add(newStackSize);
            InventoryChestSlotID.Add(_slotForUpdate);
        }
    }



    /// <summary>
    /// Registers this chest with the manager and raises the shared display event before turning on
    /// per-frame syncing.
    /// </summary>
    public void OpenChest()
    {
        InventoryManager.Instance.chestInventory = this;
        onDynamicInventoryDisplayRequested?.Invoke(inventorySystem);
        

        isInChest = true;
    }

    public void UpdateChestWithData()
    {
        // Entries overwrite slots by their stored slot number, so the lists decide what each slot
        // shows.
        for (int i = 0; i < InventoryChestItemsName.Count; i++)
        {
            inventorySystem.AddToInventoryWithID(ScriptableDictionnary.Instance.itemDictionnary[InventoryChestItemsName[i]], InventoryChestItemsAmount[i], InventoryChestSlotID[i]);
        }
        for (int i = 0; i < inventorySystem.InventorySize; i++)
        {
            if (inventorySystem.InventorySlots[i].ItemData != null)
            {
                // A filled slot that no entry points at was emptied elsewhere, so it is cleared
                // and listeners are told.
                if (!InventoryChestSlotID.Contains(inventorySystem.InventorySlots[i].slotID))
                {
                    inventorySystem.InventorySlots[i].ClearSlot();
                    inventorySystem.OnInventorySlotChanged?.Invoke(inventorySystem.InventorySlots[i]);
                }

            }

        }

    }

    [Command(requiresAuthority = false)]
    public void CmdDestroyChest()
    {
        foreach (InventorySlot slot in inventorySystem.InventorySlots)
        {
            if (slot.ItemData != null)
            {
                // Each bag spawns one unit above the chest and carries that slot's item name and
                // stack size.
                Vector3 dropPosition = this.transform.position;
                dropPosition.y = dropPosition.y + 1;
                GameObject item = Instantiate(bagPrefab, dropPosition, Quaternion.identity);

                item.GetComponent<ItemObject>().ReduceVelocity();

                item.GetComponent<ItemObject>().itemName = slot.ItemData.name;
                item.GetComponent<ItemObject>().quantity = slot.StackSize;

                item.GetComponent<ItemObject>().SetItemDropped();

                NetworkServer.Spawn(item);
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdDestroyChestOfDeadPlayer()
    {
        // Unity defers Destroy to the end of the frame, so UnSpawn still finds the object.
        Destroy(this.gameObject);

        NetworkServer.UnSpawn(this.gameObject);
    }


}
