using UnityEngine;

/// <summary>
/// The inventory window: the chest open beside it, the recipe chosen in its craft tab, and whether the
/// player stands at a crafting table.
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public static InventoryManager Instance;

    public ChestInventory chestInventory;
    public Craft currentCraft;
    public bool isInCraftingTable;

    [SerializeField] private GameObject craftTab;

    void Awake()
    {
        Instance = this;
    }

    public void ShowCraftTab()
    {
        craftTab.SetActive(true);
    }

    public void HideCraftTab()
    {
        craftTab.SetActive(false);
    }
}
