using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;


public abstract class InventoryDisplay : MonoBehaviour
{
    // the script of item in mouse to show at we click on inventory
    [SerializeField] MouseItemData mouseInventoryItem;

    // we get the inventory from holder
    protected InventorySystem inventorySystem;

    // the dictionnary is the link between ui slot and inventory inventory slot
    protected Dictionary<InventorySlotUI, InventorySlot> slotDictionary;
    public InventorySystem InventorySystem => inventorySystem;
    public Dictionary<InventorySlotUI, InventorySlot> SlotDictionary => slotDictionary;

    // to update the player hotbar
    protected PlayerInventory playerInventory;


    protected virtual void Start()
    {
        playerInventory = UIManager._instance.player.GetComponent<PlayerInventory>();
    }

    public abstract void AssignSlot(InventorySystem inventoryDisplay);

    protected virtual void UpdateSlot(InventorySlot _updatedSlot)
    {
        foreach (var slot in SlotDictionary)
        {
            if (slot.Value == _updatedSlot)
            {  
                slot.Key.UpdateUISlot(_updatedSlot);
            }
        }
    }

    // all my behaviour for emplace my item or not in inventory chest or inventory player
    public void SlotClicked(InventorySlotUI clickedSlot)
    {
        // input for some return :
        // action for split number of item and put in inventory player

        // shift input to split stack into 2 part 
        bool shiftPressed = Keyboard.current.leftShiftKey.isPressed;
        // ctrl is pressed
        bool ctrlPressed = Keyboard.current.leftCtrlKey.isPressed;

        // not empty slot and not holding slot IF
        if (clickedSlot.InventorySlot.ItemData != null && mouseInventoryItem.mouseInventorySlot.ItemData == null)
        {
            InventorySlot slotToSplit;

            // for split number of item.
            if (shiftPressed && clickedSlot.InventorySlot.SplitStack(out slotToSplit))
            {
                // update my mouse slot with a new slot which i split
                mouseInventoryItem.UpdateMouseSlot(slotToSplit);

                if (clickedSlot.InventorySlot.isInChestInventory)
                {
                    // remove the item from chest inventory
                    InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
                    InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(clickedSlot.InventorySlot.ItemData.itemName);
                    InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(clickedSlot.InventorySlot.StackSize);
                    InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(clickedSlot.InventorySlot.slotID);
                    
                    // update the weight inventory because we send back stack size, normaly with split stack is 
                    // we remove the item but it there already :(
                    playerInventory.AddWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData , mouseInventoryItem.mouseInventorySlot.StackSize);
                }
                // update the ui clicked slot and with new destroying part in it.
                clickedSlot.UpdateUISlot();

                return;
            }
            // add everything in my backpack if chest opening && player have space
            // ctrl is pressed put everything item from chest to player inventory ?
            else if(ctrlPressed && clickedSlot.InventorySlot.isInChestInventory && playerInventory.bigInventory.AddToInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize))
            {
                InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
                playerInventory.AddWeightInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                clickedSlot.ClearSlot();
                clickedSlot.UpdateUISlot();
                return;
            }
            // add everything in my chest inventory i want to keep that in mind. maybe in script.
            else if (ctrlPressed && UIManager._instance.player.GetComponent<PlayerController>().isInChest && !clickedSlot.InventorySlot.isInChestInventory)
            {
                int chestSlotID = InventoryManager.Instance.chestInventory.inventorySystem.AddToInventoryAndGetSlotID(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                if (chestSlotID != -1)
                {
                    //remove la quantité de stack, besoin de repasser le stacksize en 0 a l'ancien slot du joueur
                    InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(clickedSlot.InventorySlot.ItemData.itemName);
                    InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(clickedSlot.InventorySlot.StackSize);
                    InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(chestSlotID);
                    InventoryManager.Instance.chestInventory.CmdFixStackSize(chestSlotID);
                    playerInventory.RemoveWeightInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                    // worn gear moved to the chest takes its armour off, as on the pick-up path
                    RemoveWornArmor(clickedSlot.InventorySlot);
                    clickedSlot.InventorySlot.AssignItem(mouseInventoryItem.mouseInventorySlot);
                    clickedSlot.UpdateUISlot();
                    clickedSlot.ClearSlot();
                    return;
                }
            }
            
            // place item in our hand. and destroy from backpack to make a *swap*
            else
            {
                // update the in hand GUI and stockage system
                mouseInventoryItem.UpdateMouseSlot(clickedSlot.InventorySlot);

                // want to remove buff by player when they want to change for an in hand item but 
                // before check if the item in clic and in world have the same type gear 
                if (clickedSlot.InventorySlot.ItemData.isArmor)
                {
                    if (clickedSlot.InventorySlot.itemAllowed == InventorySlot.typeOfItem.Helmet ||
                       clickedSlot.InventorySlot.itemAllowed == InventorySlot.typeOfItem.Chestplate ||
                       clickedSlot.InventorySlot.itemAllowed == InventorySlot.typeOfItem.Pants ||
                       clickedSlot.InventorySlot.itemAllowed == InventorySlot.typeOfItem.Boots)
                    {
                        // remove the item buff or more for player
                        UIManager._instance.player.GetComponent<PlayerHability>().RemoveArmor((uint)clickedSlot.InventorySlot.ItemData.armor);

                    }
                }
                // remove the item from chest inventory 
                if (clickedSlot.InventorySlot.isInChestInventory)
                {
                    InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
                    playerInventory.AddWeightInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                }
                // after update the item, we clear our clicked slot
                clickedSlot.ClearSlot();
                // if we just take item, the mouse slot get the item, and clicked slot is empty
                return;
            }
        }

        // if the clicked slot is empty, and mouse inventory is not, use to put item in inventory from mouse inventory.
        if(clickedSlot.InventorySlot.ItemData == null && mouseInventoryItem.mouseInventorySlot.ItemData != null)
        {
            // a ne pas faire ici car tu as une seule slot la mais ou tu peux mettre plusieurs
            // on pourrai le remplir enfaite... ou le garder en race speciale... on verra plus tard
            // check if the slot doesnt allow all
            if(isItemIsAllowedType(clickedSlot.InventorySlot, mouseInventoryItem.mouseInventorySlot.ItemData))
            {
                if (clickedSlot.InventorySlot.isInChestInventory)
                {
                    InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(mouseInventoryItem.mouseInventorySlot.ItemData.itemName);
                    InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(mouseInventoryItem.mouseInventorySlot.StackSize);
                    InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(clickedSlot.InventorySlot.slotID);
                    playerInventory.RemoveWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                }

                clickedSlot.InventorySlot.AssignItem(mouseInventoryItem.mouseInventorySlot);
                clickedSlot.UpdateUISlot();

                mouseInventoryItem.ClearSlot();
                return;
            }

        }

        // slot click and mouse have one
        if(clickedSlot.InventorySlot.ItemData != null && mouseInventoryItem.mouseInventorySlot.ItemData != null)
        {
            // check if the slot doesnt allow all
            if (isItemIsAllowedType(clickedSlot.InventorySlot, mouseInventoryItem.mouseInventorySlot.ItemData))
            {
                // if same item and same stack too, put the item in the actual slot and clear mouse slot
                if (clickedSlot.InventorySlot.ItemData == mouseInventoryItem.mouseInventorySlot.ItemData && clickedSlot.InventorySlot.RoomLeftInStack(mouseInventoryItem.mouseInventorySlot.StackSize))
                {
                    clickedSlot.InventorySlot.AssignItem(mouseInventoryItem.mouseInventorySlot);

                    if (clickedSlot.InventorySlot.isInChestInventory)
                    {
                        InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
                        InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(mouseInventoryItem.mouseInventorySlot.ItemData.itemName);
                        InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(clickedSlot.InventorySlot.StackSize);
                        InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(clickedSlot.InventorySlot.slotID);
                        playerInventory.RemoveWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                    }

                    clickedSlot.UpdateUISlot();
                    mouseInventoryItem.ClearSlot();
                    return;
                }
                // if same stack, but we want to put item and there it's remaining then we swap
                else if(clickedSlot.InventorySlot.ItemData == mouseInventoryItem.mouseInventorySlot.ItemData && !clickedSlot.InventorySlot.RoomLeftInStack(mouseInventoryItem.mouseInventorySlot.StackSize, out int reminingOn))
                {
                    // verif la valeur retournée si egale a 0;
                    if (reminingOn < 1)
                    {

                        if (clickedSlot.InventorySlot.isInChestInventory)
                        {
                            // code here for retrieve for new player the weight of old one.
                            playerInventory.AddWeightInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                            playerInventory.RemoveWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                        }
                        SwapSlots(clickedSlot);

                        Debug.Log("swap meme item et plus de place");
                        return;
                    }
                    // sinon on remove la part complete
                    else
                    {

                        clickedSlot.InventorySlot.AddToSlot(reminingOn);
                        clickedSlot.UpdateUISlot();

                        if (clickedSlot.InventorySlot.isInChestInventory)
                        {
                            InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
                            InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(clickedSlot.InventorySlot.ItemData.itemName);
                            InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(clickedSlot.InventorySlot.StackSize);
                            InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(clickedSlot.InventorySlot.slotID);
                            playerInventory.RemoveWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                        }

                        InventorySlot newSlot;
                        newSlot = new InventorySlot(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize - reminingOn);
                        mouseInventoryItem.ClearSlot();
                        mouseInventoryItem.UpdateMouseSlot(newSlot);
                        // meme chose que au dessus sauf que la on retire l'ancien
                        if (clickedSlot.InventorySlot.isInChestInventory) playerInventory.AddWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                    }
                }
                // swap both of them if it's not the same item
                else if (clickedSlot.InventorySlot.ItemData != mouseInventoryItem.mouseInventorySlot.ItemData)
                {
                    //code to swap
                    SwapSlots(clickedSlot);
                    if (clickedSlot.InventorySlot.isInChestInventory)
                    {
                        // after the swap the chest holds what was in hand and the hand what was in the chest
                        playerInventory.RemoveWeightInventory(clickedSlot.InventorySlot.ItemData, clickedSlot.InventorySlot.StackSize);
                        playerInventory.AddWeightInventory(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
                    }
                    return;

                }
            }


        }
    }

    // method for temporary item for split
    private void SwapSlots(InventorySlotUI clickedSlot)
    {
        InventorySlot clonedSlot = new InventorySlot(mouseInventoryItem.mouseInventorySlot.ItemData, mouseInventoryItem.mouseInventorySlot.StackSize);
        mouseInventoryItem.ClearSlot();

        mouseInventoryItem.UpdateMouseSlot(clickedSlot.InventorySlot);
        // worn gear swapped out takes its armour off, as on the pick-up path
        RemoveWornArmor(clickedSlot.InventorySlot);
        clickedSlot.ClearSlot();

        clickedSlot.InventorySlot.AssignItem(clonedSlot);

        if (clickedSlot.InventorySlot.isInChestInventory)
        {
            // LOCAL SERVER FONCTIONNEL
            InventoryManager.Instance.chestInventory.CmdRemoveItemInChestInventory(clickedSlot.InventorySlot.slotID);
            InventoryManager.Instance.chestInventory.CmdAddItemNameInChestInventory(clickedSlot.InventorySlot.ItemData.itemName);
            InventoryManager.Instance.chestInventory.CmdAddItemAmountInChestInventory(clickedSlot.InventorySlot.StackSize);
            InventoryManager.Instance.chestInventory.CmdAddSlotIDInChestInventory(clickedSlot.InventorySlot.slotID);
        }


        clickedSlot.UpdateUISlot();
    }

    // remove the armour of the item worn in a gear slot
    private void RemoveWornArmor(InventorySlot _slot)
    {
        if (_slot.ItemData.isArmor && (_slot.itemAllowed == InventorySlot.typeOfItem.Helmet ||
           _slot.itemAllowed == InventorySlot.typeOfItem.Chestplate ||
           _slot.itemAllowed == InventorySlot.typeOfItem.Pants ||
           _slot.itemAllowed == InventorySlot.typeOfItem.Boots))
        {
            UIManager._instance.player.GetComponent<PlayerHability>().RemoveArmor((uint)_slot.ItemData.armor);
        }
    }

    // manage the allowance of item in certain slot
    private bool isItemIsAllowedType(InventorySlot _slot, Item _itemData)
    {
        if(_slot.itemAllowed == InventorySlot.typeOfItem.All)
        {
            return true;
        }
        if(_slot.itemAllowed == InventorySlot.typeOfItem.Helmet && _itemData.helmet)
        {
            return true;
        }
        if (_slot.itemAllowed == InventorySlot.typeOfItem.Chestplate && _itemData.chestPlate)
        {
            return true;
        }
        if (_slot.itemAllowed == InventorySlot.typeOfItem.Pants && _itemData.Pants)
        {
            return true;
        }
        if (_slot.itemAllowed == InventorySlot.typeOfItem.Boots && _itemData.Boots)
        {
            return true;
        }
        // backpack type of item 
        if (_slot.itemAllowed == InventorySlot.typeOfItem.Usable && (_itemData.isFood || _itemData.isArmor || _itemData.isTool || _itemData.isConsumable || _itemData.isBuildable || _itemData.isSeed))
        {
            return true;
        }
        return false;
    }
}
