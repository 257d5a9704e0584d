using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Inventory area: the recipes, the windows' places on the screen (so a click tells inside from outside),
/// the gear slots, the craft tab and a chest in the world.
/// </summary>
public static partial class World
{
    /// <summary>The recipes of the craft tab: basic ones anywhere, high ones at a crafting table.</summary>
    public static DatabaseCraft Crafts;

    /// <summary>Screen places (Screen Space Overlay: world position = pixels) of the inventory windows.</summary>
    public static readonly Vector2 BackpackWindowAt = new Vector2(960, 450), ChestWindowAt = new Vector2(960, 850), CraftTabAt = new Vector2(330, 500);

    static partial void InventoryAssets()
    {
        // Each armour piece fits one gear slot.
        Item("Helmet").helmet = true;
        Item("Chestplate").chestPlate = true;
        Item("Pants").Pants = true;
        Item("Boots").Boots = true;

        Crafts = ScriptableObject.CreateInstance<DatabaseCraft>();
        Crafts.name = "DatabaseCraft";
        Crafts.crafts = new List<Craft>
        {
            Recipe("Axe", Craft.craftLevel.basic, ("Wood", 3), ("Flint", 2)),
            Recipe("Knife", Craft.craftLevel.basic, ("Flint", 2), ("Wood", 1)),
            Recipe("Helmet", Craft.craftLevel.basic, ("Leather", 3), ("Fur", 1)),
            Recipe("Pickaxe", Craft.craftLevel.high, ("Wood", 5), ("Stone", 5)),
            Recipe("Chestplate", Craft.craftLevel.high, ("Leather", 6), ("Fur", 2)),
        };
    }

    static Craft Recipe(string result, Craft.craftLevel level, params (string item, int amount)[] ingredients)
    {
        Craft craft = ScriptableObject.CreateInstance<Craft>();
        craft.name = "Craft" + result;
        craft.craftResult = Item(result);
        craft.resultAmount = 1;
        craft.level = level;
        craft.nbItem = ingredients.Length;
        craft.ingredient = System.Array.ConvertAll(ingredients, i => Item(i.item));
        craft.amountIngredient = System.Array.ConvertAll(ingredients, i => i.amount);
        return craft;
    }

    static partial void InventoryPlayerUI(GameObject ui, GameObject playerUI)
    {
        Transform window = ui.transform.Find("UI_Inventory");
        Transform controller = window.Find("Controller");

        // The held stack follows the mouse: neither its icon nor its count may catch the click that drops it.
        ui.transform.Find("MouseItem/Quantity").GetComponent<TextMeshProUGUI>().raycastTarget = false;

        // Backpack in the middle; the chest window sits in its background above it.
        Place(controller.Find("PlayerInventory"), BackpackWindowAt, new Vector2(600, 400));
        Transform chestBackground = controller.Find("ChestBackground");
        chestBackground.gameObject.Add<Image>();
        Place(chestBackground, ChestWindowAt, new Vector2(600, 300));
        Transform chestWindow = controller.Find("ChestInventory");
        chestWindow.SetParent(chestBackground, false);
        Place(chestWindow, ChestWindowAt, new Vector2(600, 300));
        Place(controller.Find("Weight"), BackpackWindowAt + new Vector2(0, 220), new Vector2(200, 30));

        // Hotbar: slots 0..5 along the bottom; 6..9 are the gear slots (helmet, chestplate, pants, boots)
        // beside the backpack, and play the equip sound.
        Transform hotbar = ui.transform.Find("Hotbar");
        var slots = (InventorySlotUI[])hotbar.GetComponent<StaticInventoryDisplay>().Get("inventorySlots");
        for (int i = 0; i < slots.Length; i++)
        {
            bool gear = i >= 6;
            slots[i].name = gear ? "GearSlot" + (i - 6) : "Slot" + i;
            Place(slots[i].transform, gear ? new Vector2(1350, 600 - (i - 6) * 100) : new Vector2(710 + i * 100, 60), new Vector2(90, 90));
            if (gear) slots[i].gameObject.Add<SoundButton>().Set("ButtonEventString", Sound("Equip"));
        }
        Place(hotbar.Find("Armor"), new Vector2(1350, 680), new Vector2(90, 30));

        CraftTab(window.Find("CraftTab"));
    }

    static void Place(Transform t, Vector2 at, Vector2 size)
    {
        t.position = at;
        ((RectTransform)t).sizeDelta = size;
    }

    /// <summary>
    /// The craft tab: the recipe list (whose first child is the entry template CraftInitUI clones and then
    /// removes), the chosen recipe's name, icon, description and ingredients, and the craft button.
    /// </summary>
    static void CraftTab(Transform tab)
    {
        tab.gameObject.Add<Image>();
        Place(tab, CraftTabAt, new Vector2(500, 800));

        GameObject details = Ui("Details", tab);
        TextMeshProUGUI craftName = Ui("Name", details.transform).Add<TextMeshProUGUI>();
        Image craftIcon = Ui("Icon", details.transform).Add<Image>();
        TextMeshProUGUI description = Ui("Description", details.transform).Add<TextMeshProUGUI>();
        GameObject ingredients = Ui("Ingredients", details.transform);

        GameObject list = Ui("CraftList", tab);
        GameObject entry = Ui("CraftEntry", list.transform);
        entry.Add<Image>();
        Ui("Icon", entry.transform).Add<Image>();
        Ui("Name", entry.transform).Add<TextMeshProUGUI>();
        DIsplayCraftUI display = entry.Add<DIsplayCraftUI>();
        display.craftToDisplay = Crafts.crafts[0];
        display.Set("craftName", craftName).Set("craftIcon", craftIcon).Set("craftDescription", description)
            .Set("ingredientsList", ingredients).Set("ingredientPrefab", IngredientPrefab());
        entry.Add<Button>().onClick.AddListener(display.DisplayCraft);

        GameObject craftButton = Ui("CraftButton", tab);
        craftButton.Add<Image>();
        Ui("Frame", craftButton.transform).Add<Image>();
        Ui("Text", craftButton.transform).Add<TextMeshProUGUI>().text = "Craft";
        CraftItem craft = craftButton.Add<CraftItem>();
        SoundButtonCraft sound = craftButton.Add<SoundButtonCraft>().Set("CraftEventString", Sound("Craft")).Set("CraftClothesEventString", Sound("CraftClothes"));
        Button button = craftButton.Add<Button>();
        button.onClick.AddListener(craft.CraftTheItem);
        button.onClick.AddListener(sound.PlaySound);

        tab.gameObject.Add<CraftInitUI>().Set("listOfCrafts", list).Set("craftPrefab", entry).Set("DatabaseCraft", Crafts);
    }

    /// <summary>One ingredient line: background, frame and icon; name and "have / need".</summary>
    static GameObject IngredientPrefab()
    {
        GameObject line = Prefab("Ingredient", ui: true);
        line.Add<Image>();
        Ui("Frame", line.transform).Add<Image>();
        Ui("Icon", line.transform).Add<Image>();
        Ui("Name", line.transform).Add<TextMeshProUGUI>();
        Ui("Amount", line.transform).Add<TextMeshProUGUI>();
        return line;
    }

    static partial void InventoryWorld()
    {
        Obj("EventSystem").Add<UnityEngine.EventSystems.EventSystem>();

        // A storage chest: a network object whose lid opens while a player is in it; the model on the
        // interactable layer is what the player looks at.
        GameObject chest = Obj("Chest");
        chest.transform.position = new Vector3(4, 0, 0);
        chest.Add<NetworkIdentity>();
        chest.Add<Animator>();
        chest.Add<ChestInventory>().Set("inventorySize", 18).Set("bagPrefab", Bag());
        GameObject model = Obj("ChestModel", chest.transform, layer: InteractableLayer);
        BoxCollider box = model.Add<BoxCollider>();
        box.size = new Vector3(1, 1, 1);
        box.center = new Vector3(0, 0.5f, 0);
    }
}
