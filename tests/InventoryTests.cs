/*
 * Drives the inventory, chest and crafting UI the way a player would: through the controller's
 * input callbacks, simulated mouse and keyboard clicks on slot buttons, and direct calls on the
 * player's inventory component. Each test then checks slot contents, carried weight, armour, the
 * chest's synced lists and sound starts. Slots are rendered as "Item xN" strings, or "-" when
 * empty, so a whole row is compared in one assertion. Every test starts a hosted world through the
 * base class, and the scripted journeys end by requiring that no script error came from an
 * inventory-related class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class InventoryTests : GameTest
{
    PlayerController Controller => player.GetComponent<PlayerController>();
    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    /// <summary>
    /// Weight as the player's stats report it; the expectations below count wood, stone, berry,
    /// flint and helmet as one each and an axe as five.
    /// </summary>
    int Weight => player.GetComponent<PlayerHability>().GetWeight();
    static InventoryController Windows => Object.FindObjectOfType<InventoryController>();
    int Armor => player.GetComponent<PlayerHability>().GetArmor();
    static Item I(string name) => World.Item(name);
    /// <summary>
    /// True only if the backpack took the whole amount; the full-inventory test shows false once no
    /// slot has room.
    /// </summary>
    bool Add(string item, int amount) => Inventory.AddItemToBackPack(I(item), amount);

    /// <summary>The Inventory action (Tab), as PlayerInput calls it.</summary>
    void Tab()
    {
        // The controller reacts to the Started phase here, and each call opens or closes the
        // windows, so calls come in open and close pairs.
        Controller.Inventory(new InputAction.CallbackContext(null, InputActionPhase.Started));
        // One frame lets the windows' activation and redraw happen before the assertions read
        // them.
        Frame();
    }

    /// <summary>
    /// The window's slot buttons in dictionary order, which the tests use as backpack slot indices
    /// 0, 1, 2 and so on.
    /// </summary>
    static List<InventorySlotUI> Slots(DynamicInventory window) => window.SlotDictionary.Keys.ToList();
    /// <summary>
    /// Skips the first six entries of the static display, so Gear(0) is the slot the helmet fits
    /// and Gear(3) the boots slot, as the tests use them.
    /// </summary>
    static InventorySlotUI Gear(int i) => Object.FindObjectOfType<StaticInventoryDisplay>().SlotDictionary.Keys.ElementAt(6 + i);

    /// <summary>Script errors raised in the inventory's scripts.</summary>
    static IEnumerable<string> InventoryErrors() => Host.Errors.Select(e => e.ToString()).Where(e => Regex.IsMatch(e, @" at (Inventory|PlayerInventory|Dynamic|Static|MouseItem|Chest|Craft|DIsplayCraft|SoundButtonCraft|ItemObject)\w*\."));

    /// <summary>
    /// Null when the mouse slot is empty, which is how the tests see that a placement or a drop
    /// emptied the hand.
    /// </summary>
    static string Held => Object.FindObjectOfType<MouseItemData>().mouseInventorySlot.ItemData?.itemName;
    static int HeldCount => Object.FindObjectOfType<MouseItemData>().mouseInventorySlot.StackSize;
    static string Show(InventorySlot s) => s.ItemData == null ? "-" : s.ItemData.itemName + " x" + s.StackSize;
    static string Synced(ChestInventory c) => string.Join(", ", c.InventoryChestItemsName.Select((n, i) => $"{n} x{c.InventoryChestItemsAmount[i]} @{c.InventoryChestSlotID[i]}"));
    static string Show(InventorySystem inv, int n) => string.Join(", ", inv.InventorySlots.Take(n).Select(Show));

    /// <summary>The player turns to an object on the interactable layer and interacts with it.</summary>
    void Interact(Transform target)
    {
        // Aims half a unit above the target's origin, matching the 0.5 collider centre of the
        // crafting table model, and lets a frame pass so the new view is in effect before the
        // Performed interaction.
        Camera.main.transform.LookAt(target.position + Vector3.up * 0.5f);
        Frame();
        Controller.InputInteraction(new InputAction.CallbackContext(null, InputActionPhase.Performed));
        Frame();
    }

    [Fact]
    public void J10_inventory_stacks_weighs_opens_moves_splits_swaps_equips_and_drops()
    {
        StartWorld();
        Add("Wood", 30);
        Add("Wood", 15);
        Add("Wood", 10);
        // Stacks hold 50: the 30 and 15 share one slot as 45, but the 10 would make 55, so they
        // take the next free slot whole instead of topping the first one up.
        Assert.Equal("Wood x45, Wood x10, -", Show(Inventory.bigInventory, 3));
        Assert.Equal(55, Weight);
        // Taking 50 of the 55 empties the first stack and leaves 5 in the second, so slot 0 is
        // free again and the stones added next land there, with the helmet in slot 2.
        Inventory.RemoveItem(I("Wood"), 50);
        Assert.Equal("-, Wood x5, -", Show(Inventory.bigInventory, 3));
        Assert.Equal(5, Weight);
        Add("Stone", 20);
        Add("Helmet", 1);

        Tab();
        Assert.True(Controller.isInInventory);
        Assert.True(Windows.playerInventory.gameObject.activeInHierarchy);
        Assert.False(Windows.chestInventory.gameObject.activeInHierarchy);
        Assert.True(GameObject.Find("CraftTab").activeInHierarchy);
        var slots = Slots(Windows.playerInventory);
        Assert.Equal(20, slots.Count);
        // The quantity label of slot 0 shows the 20 stones.
        Assert.Equal("20", ((TextMeshProUGUI)slots[0].Get("itemQuantity")).text);

        Click(slots[0]);                       // pick the stones up
        Assert.Equal("Stone", Held);
        Click(slots[3]);                       // put them down in an empty slot
        Click(slots[3], Key.LeftShift);        // split in two
        // Shift on the 20 stones placed in slot 3 takes half: 10 in hand, 10 left.
        Assert.Equal(("Stone", 10), (Held, HeldCount));
        Click(slots[4]);
        Assert.Equal("-, Wood x5, Helmet x1, Stone x10, Stone x10", Show(Inventory.bigInventory, 5));
        Click(slots[1]);                       // wood in hand, swapped with stones
        Click(slots[3]);
        // A click with wood in hand on the stones swaps them, so 10 stones are held again and then
        // placed in slot 1.
        Assert.Equal(("Stone", 10), (Held, HeldCount));
        Click(slots[1]);
        Assert.Equal("-, Stone x10, Helmet x1, Wood x5, Stone x10", Show(Inventory.bigInventory, 5));
        // 10 + 10 stones, 5 wood and the helmet's 1 give 26.
        Assert.Equal(26, Weight);

        Click(slots[2]);                       // the helmet does not fit the boots slot, but fits its own
        Click(Gear(3));
        Assert.Null(Gear(3).InventorySlot.ItemData);
        Assert.Equal("Helmet", Held);
        Click(Gear(0));
        Assert.Equal("Helmet", Gear(0).InventorySlot.ItemData.itemName);
        // Worn in its own slot, the helmet gives 5 armour, and the Equip sound has started once.
        Assert.Equal(5, Armor);
        Assert.Contains(RuntimeManager.Instances, r => r.path == "event:/Equip" && r.starts == 1);

        Click(slots[3]);                       // wood in hand, clicked outside the windows: a bag falls
        Mouse.current.Move(new Vector2(1650, 250));
        Mouse.current.leftButton.Press();
        Frame();
        Mouse.current.leftButton.Release();
        // The click outside both windows empties the hand at once; the bag object is looked up
        // only after one more frame.
        Assert.Null(Held);
        Frame();
        ItemObject bag = Object.FindObjectsOfType<ItemObject>().Single();
        Assert.Equal(("Wood", 5), (bag.itemInThebag.itemName, bag.quantity));
        // The bag holds the 5 wood, so the weight goes from 26 to 21; the worn helmet still
        // counts.
        Assert.Equal(21, Weight);

        Click(slots[1]);                       // stones in hand when the windows close: they fall too
        Tab();
        Assert.Null(Held);
        // Closing with 10 stones in hand drops them: 21 - 10 = 11, the other 10 stones plus the
        // helmet.
        Assert.Equal(11, Weight);
        Assert.False(Controller.isInInventory);
        Assert.False(Windows.playerInventory.gameObject.activeInHierarchy);
        // GameObject.Find returns only active objects, so the now hidden CraftTab is reached
        // through its parent.
        Assert.False(GameObject.Find("UI_Inventory").transform.Find("CraftTab").gameObject.activeSelf);
        Assert.Empty(InventoryErrors());
    }

    [Fact]
    public void J11_chest_opens_moves_both_ways_syncs_and_drops_bags()
    {
        StartWorld();
        // The test uses the first chest the scene returns.
        ChestInventory chest = Object.FindObjectOfType<ChestInventory>();
        Add("Wood", 12);
        Add("Stone", 7);

        // Interacting with the chest's first child opens both windows, makes this chest the
        // manager's current one and sets its animator to open.
        Interact(chest.transform.GetChild(0));
        Assert.True(Controller.isInChest && chest.isInChest);
        Assert.Same(chest, InventoryManager.Instance.chestInventory);
        Assert.True(Windows.chestInventory.gameObject.activeInHierarchy && Windows.playerInventory.gameObject.activeInHierarchy);
        Assert.True(chest.GetComponent<Animator>().GetBool("isOpen"));
        var bag = Slots(Windows.playerInventory);
        var box = Slots(Windows.chestInventory);
        // The chest window has 18 slots, against the backpack's 20.
        Assert.Equal(18, box.Count);

        // Ctrl moves a whole stack across, and each move adds or removes the matching entries in
        // the chest's synced lists.
        Click(bag[0], Key.LeftCtrl);           // wood into the chest
        Assert.Equal("Wood x12, -", Show(chest.inventorySystem, 2));
        Assert.Equal("-, Stone x7", Show(Inventory.bigInventory, 2));
        Assert.Equal("Wood x12 @0", Synced(chest));
        // Only what the player carries counts: 19 - 12 = 7 with the wood in the chest.
        Assert.Equal(7, Weight);
        Click(box[0], Key.LeftCtrl);           // and back
        Assert.Equal("-, -", Show(chest.inventorySystem, 2));
        Assert.Equal("Wood x12, Stone x7", Show(Inventory.bigInventory, 2));
        // Moving the wood back removes its synced entries, leaving an empty string.
        Assert.Equal("", Synced(chest));
        Assert.Equal(19, Weight);
        // The stones go into chest slot 0 and stay there until the swap below.
        Click(bag[1], Key.LeftCtrl);

        // Another player puts flint in slot 5: the synced lists rebuild the slot on this side.
        chest.CmdAddItemNameInChestInventory("Flint");
        // Each command appends one entry to its list: name, amount and slot ID. After a frame,
        // chest slot 5 and its label are rebuilt from these entries.
        chest.CmdAddItemAmountInChestInventory(4);
        chest.CmdAddSlotIDInChestInventory(5);
        Frame();
        Assert.Equal("Stone x7, -, -, -, -, Flint x4", Show(chest.inventorySystem, 6));
        Assert.Equal("Stone x7 @0, Flint x4 @5", Synced(chest));
        Assert.Equal("4", ((TextMeshProUGUI)box[5].Get("itemQuantity")).text);

        Click(bag[0]);                         // wood in hand swapped with the chest's stones
        Click(box[0]);
        Assert.Equal(("Stone", 7), (Held, HeldCount));
        // With the wood in the chest and the 7 stones in hand, the weight is 7, so a held stack
        // counts as carried.
        Assert.Equal(7, Weight);
        Click(bag[0]);
        Add("Helmet", 1);                      // a helmet worn, then moved to the chest: its armour goes with it
        Click(bag[1]);
        Click(Gear(0));
        Assert.Equal(5, Armor);
        Click(Gear(0), Key.LeftCtrl);
        Assert.Equal(0, Armor);
        // The order follows the list edits: the stones' entry left when they were swapped out,
        // wood was appended at slot 0, and the helmet at slot 1, the first free chest slot.
        Assert.Equal("Flint x4 @5, Wood x12 @0, Helmet x1 @1", Synced(chest));

        Tab();
        // Closing clears both chest flags and the animator's isOpen flag.
        Assert.False(Controller.isInChest || chest.isInChest);
        Assert.False(Windows.chestInventory.gameObject.activeInHierarchy);
        Assert.False(chest.GetComponent<Animator>().GetBool("isOpen"));

        chest.CmdDestroyChest();               // as the hammer does
        Frame();
        // Each stored stack drops as one bag; sorting by name gives a stable order to compare.
        var bags = Object.FindObjectsOfType<ItemObject>().OrderBy(i => i.itemName).Select(i => i.itemName + " x" + i.quantity);
        Assert.Equal(new[] { "Flint x4", "Helmet x1", "Wood x12" }, bags);
        Assert.Empty(InventoryErrors());
    }

    [Fact]
    public void J13_crafting_lists_recipes_counts_ingredients_and_crafts()
    {
        StartWorld();
        Tab();
        Frame();
        Transform tab = GameObject.Find("CraftTab").transform;
        // Local readers of the craft tab: recipe names in list order, and ingredient line i as
        // "name have / need", with " red" added when the count text is red.
        string[] Recipes() => tab.Find("CraftList").GetComponentsInChildren<DIsplayCraftUI>().Select(d => d.craftToDisplay.craftResult.itemName).ToArray();
        string Line(int i) { var texts = tab.Find("Details/Ingredients/Ingredient" + i).GetComponentsInChildren<TextMeshProUGUI>(); return texts[0].text + " " + texts[1].text + (texts[1].color == Color.red ? " red" : ""); }
        Button craft = tab.Find("CraftButton").GetComponent<Button>();

        Assert.Equal(new[] { "Axe", "Knife", "Helmet" }, Recipes());
        Assert.Equal("Axe", tab.Find("Details/Name").GetComponent<TextMeshProUGUI>().text);
        // The axe, first in the list, is selected on open: 3 wood and 2 flint needed, none
        // carried.
        Assert.Equal(("Wood 0 / 3 red", "Flint 0 / 2 red"), (Line(0), Line(1)));
        Assert.False(craft.enabled);

        Add("Wood", 4);
        Add("Flint", 1);
        Frame();
        Assert.Equal(("Wood 4 / 3", "Flint 1 / 2 red"), (Line(0), Line(1)));
        // 4 of 3 wood is enough, but 1 of 2 flint keeps the button off; the second flint turns it
        // on.
        Assert.False(craft.enabled);
        Add("Flint", 1);
        Frame();
        Assert.True(craft.enabled);
        craft.Click();
        Frame();
        // The axe goes to the hotbar's first slot, and 3 of the 4 wood and both flint are used,
        // leaving Wood x1 and red counts again.
        Assert.Equal("Axe x1", Show(Inventory.inventorySystem.InventorySlots[0]));
        Assert.Equal("Wood x1, -", Show(Inventory.bigInventory, 2));
        Assert.Equal(("Wood 1 / 3 red", "Flint 0 / 2 red"), (Line(0), Line(1)));
        Assert.Contains(RuntimeManager.Instances, r => r.path == "event:/Craft" && r.starts == 1);

        // The third recipe button is the helmet.
        tab.Find("CraftList").GetComponentsInChildren<Button>()[2].Click();   // the helmet: clothes sound
        Frame();
        Add("Leather", 3);
        Add("Fur", 1);
        Frame();
        Assert.Equal(("Leather 3 / 3", "Fur 1 / 1"), (Line(0), Line(1)));
        craft.Click();
        // The helmet lands in hotbar slot 1, after the axe.
        Assert.Equal("Helmet x1", Show(Inventory.inventorySystem.InventorySlots[1]));
        Assert.Contains(RuntimeManager.Instances, r => r.path == "event:/CraftClothes" && r.starts == 1);

        Tab();                                 // at a crafting table the high recipes show too
        // A crafting table is built at runtime from a networked object with a building component
        // typed as crafting table, an interaction script and a child model on the interactable
        // layer, whose collider Interact aims at.
        GameObject table = Build.Obj("CraftingTable");
        table.transform.position = new Vector3(-4, 0, 0);
        table.Add<NetworkIdentity>();
        table.Add<buildingComponent>().componentType = buildingComponent.buildingComponentType.craftingTable;
        table.Add<BuildingObjectInteraction>();
        GameObject model = Build.Obj("TableModel", table.transform, layer: World.InteractableLayer);
        model.Add<BoxCollider>().center = new Vector3(0, 0.5f, 0);
        // The table is spawned on the server before the player interacts with it.
        NetworkServer.Spawn(table);
        Interact(model.transform);
        Assert.True(InventoryManager.Instance.isInCraftingTable && Controller.isInInventory);
        // At the table, two recipes follow the three base ones.
        Assert.Equal(new[] { "Axe", "Knife", "Helmet", "Pickaxe", "Chestplate" }, Recipes());
        Tab();
        // Closing the inventory clears the table flag, so reopening it away from the table lists
        // the base three again.
        Assert.False(InventoryManager.Instance.isInCraftingTable);
        Tab();
        Frame();
        Assert.Equal(new[] { "Axe", "Knife", "Helmet" }, Recipes());
        Assert.Empty(InventoryErrors());
    }

    [Fact]
    public void Stacks_fill_then_take_free_slots_locked_gear_slots_stay_free_and_a_full_inventory_refuses()
    {
        StartWorld();
        Assert.True(Add("Wood", 50));
        Assert.True(Add("Wood", 1));
        // A full stack of 50 cannot take 1 more, so the 1 starts slot 1.
        Assert.Equal("Wood x50, Wood x1", Show(Inventory.bigInventory, 2));
        // The check sums across stacks: 51 are present, 52 are not.
        Assert.True(Inventory.isInventoryContainsItemWithAmount(I("Wood"), 51));
        Assert.False(Inventory.isInventoryContainsItemWithAmount(I("Wood"), 52));

        // Six axes fill hotbar slots 0 to 5, slots 6 to 9 stay empty, and the seventh goes to
        // backpack slot 2, the first free one there.
        for (int i = 0; i < 7; i++) Assert.True(Inventory.AddItemToHotbar(I("Axe"), 1));
        Assert.Equal("Axe x1, Axe x1, Axe x1, Axe x1, Axe x1, Axe x1, -, -, -, -", Show(Inventory.inventorySystem, 10));
        Assert.Equal("Axe x1", Show(Inventory.bigInventory.InventorySlots[2]));
        // 51 wood plus 7 axes at 5 each.
        Assert.Equal(51 + 7 * 5, Weight);

        Assert.True(Add("Flint", 2));
        // Backpack slots 0 to 3 hold wood, wood, axe and flint, so 16 stacks of 50 stones fill
        // slots 4 to 19, the last of 20; the fur then finds no room.
        for (int i = 4; i < 20; i++) Assert.True(Add("Stone", 50));
        Assert.False(Add("Fur", 1));
        Assert.Equal(51 + 35 + 2 + 16 * 50, Weight);

        // With the ingredients of the axe but no room left, the craft button stays off.
        Tab();
        Frame();
        // The wood and flint for an axe are there, but with no free slot the button stays off
        // until removing one axe frees one.
        Assert.False(GameObject.Find("CraftButton").GetComponent<Button>().enabled);
        Assert.True(Inventory.RemoveItem(I("Axe"), 1));
        Frame();
        Assert.True(GameObject.Find("CraftButton").GetComponent<Button>().enabled);

        // Five axes in the hotbar and one in the backpack count and go together.
        Assert.True(Inventory.isInventoryContainsItemWithAmount(I("Axe"), 6));
        // The removal takes axes from both hotbar and backpack until 6 are gone.
        Assert.True(Inventory.RemoveItem(I("Axe"), 6));
        Assert.False(Inventory.isInventoryContainsItemWithAmount(I("Axe"), 1));
        // No axes are left: 51 wood, 2 flint and 800 of stone.
        Assert.Equal(51 + 2 + 16 * 50, Weight);
    }

    [Fact]
    public void Clicks_merge_split_and_swap_stacks_without_changing_the_carried_weight()
    {
        StartWorld();
        Add("Wood", 45);
        Add("Berry", 1);
        Add("Wood", 10);
        Tab();
        var slots = Slots(Windows.playerInventory);
        // The 10 wood would overfill the 45 (55 > 50), so they land after the berry.
        Assert.Equal("Wood x45, Berry x1, Wood x10", Show(Inventory.bigInventory, 3));

        Click(slots[1], Key.LeftShift);        // a single item is taken whole
        Assert.Equal(("Berry", 1), (Held, HeldCount));
        Click(slots[1]);
        Click(slots[2], Key.LeftShift);        // an even stack splits in halves, an odd one keeps the bigger part
        Click(slots[3]);
        Click(slots[3], Key.LeftShift);
        // Slot 2's 10 split into 5 held and 5 left, the 5 go to empty slot 3, and that 5 splits
        // into 2 held and 3 left.
        Assert.Equal(("Wood", 2), (Held, HeldCount));
        Click(slots[2]);                       // same item with room: merged
        // The 2 held merge into slot 2's 5, making 7.
        Assert.Equal("Wood x45, Berry x1, Wood x7, Wood x3", Show(Inventory.bigInventory, 4));
        Assert.Null(Held);

        Click(slots[2]);                       // same item, not enough room: the stack is filled, the rest stays in hand
        Click(slots[0]);
        // 45 + 7 would be 52, so slot 0 takes 5 to reach 50 and 2 stay in hand.
        Assert.Equal(("Wood", 2), (Held, HeldCount));
        Assert.Equal("Wood x50", Show(Inventory.bigInventory.InventorySlots[0]));
        Click(slots[0]);                       // onto a full stack: swapped
        Assert.Equal(("Wood", 50), (Held, HeldCount));
        Click(slots[1]);                       // another item: swapped
        Assert.Equal(("Berry", 1), (Held, HeldCount));
        Click(slots[2]);
        // After the swaps, 2 + 50 wood, 1 berry and 3 wood give 56, the same as the starting 45 +
        // 1 + 10.
        Assert.Equal("Wood x2, Wood x50, Berry x1, Wood x3", Show(Inventory.bigInventory, 4));
        Assert.Equal(56, Weight);
    }

    [Fact]
    public void Gear_slots_take_only_their_kind_of_armour_and_the_hotbar_no_resources()
    {
        StartWorld();
        Add("Boots", 1);
        Add("Wood", 1);
        Tab();
        var slots = Slots(Windows.playerInventory);
        // The static display's slots, whose first entries are the hotbar.
        var hotbar = Object.FindObjectOfType<StaticInventoryDisplay>().SlotDictionary.Keys.ToList();

        // The wood picked from slot 1 stays in hand after clicks on the first hotbar slot and on
        // the boots slot.
        Click(slots[1]);
        Click(hotbar[0]);                      // a resource does not go in the hotbar
        Click(Gear(3));                        // nor in a gear slot
        Assert.Equal("Wood", Held);
        Assert.Null(hotbar[0].InventorySlot.ItemData);
        Click(slots[1]);

        Click(slots[0]);
        // The first three gear slots each refuse the boots, which stay in hand with no armour.
        foreach (int gear in new[] { 0, 1, 2 }) Click(Gear(gear));
        Assert.Equal("Boots", Held);
        Assert.Equal(0, Armor);
        Click(Gear(3));
        Assert.Equal("Boots", Gear(3).InventorySlot.ItemData.itemName);
        // The test expects the boots' 5 armour only after this update of the gear slot.
        Inventory.UpdateHotbarUI(Gear(3).InventorySlot);   // a redraw of the slot
        Assert.Equal(5, Armor);
        Add("Boots", 1);                       // a second pair swapped with the worn one
        Click(slots[0]);
        Click(Gear(3));
        // A second pair clicked onto the worn one swaps them, so armour stays 5.
        Assert.Equal(("Boots", 5), (Held, Armor));
        Click(slots[0]);
        Click(Gear(3));                        // taken off again
        Assert.Equal(0, Armor);
        Click(hotbar[0]);                      // armour may wait in the hotbar
        Assert.Equal("Boots", hotbar[0].InventorySlot.ItemData.itemName);
        Assert.Equal(0, Armor);
    }
}
