/*
 * Enables or disables the craft button every frame for the recipe held in
 * InventoryManager.currentCraft. CraftTheItem performs that recipe when it is called. Both methods
 * read ingredient and amountIngredient as parallel arrays over the first nbItem entries.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftItem : MonoBehaviour
{
    [SerializeField] private PlayerInventory playerInventory;

    void Start()
    {
        // Replaces any inspector value with the inventory of the player held by UIManager.
        playerInventory = UIManager._instance.player.GetComponent<PlayerInventory>();
    }

    void Update()
    {
        //Vérifier pour chaque ingrédients, l'inventaire a les ressources nécessaires.
        bool hasRecipe = false;
        // If nbItem is 0, the loop never runs and hasRecipe stays false, so the button is
        // disabled.
        for (int i = 0; i < InventoryManager.Instance.currentCraft.nbItem; i++)
        {
            hasRecipe = playerInventory.isInventoryContainsItemWithAmount(InventoryManager.Instance.currentCraft.ingredient[i],InventoryManager.Instance.currentCraft.amountIngredient[i]);
            if (!hasRecipe)
            {
                break;
            }
        }
        InventorySlot outInventorySlot;
        // Crafting needs every ingredient plus a free slot, either in inventorySystem within its
        // limit or in bigInventory. If the player has the ingredients but both are full, the
        // button greys out.
        if(!hasRecipe || (!playerInventory.inventorySystem.isInventoryHasFreeSlotWithLimit(out outInventorySlot) && !playerInventory.bigInventory.isInventoryHasFreeSlot(out outInventorySlot))){
            gameObject.GetComponent<Button>().enabled = false;
            gameObject.GetComponentsInChildren<Image>()[1].color = Color.grey;
            gameObject.GetComponentsInChildren<TextMeshProUGUI>()[0].color = new Color32(100, 100, 100, 255);
        }
        else
        {
            gameObject.GetComponent<Button>().enabled = true;
            gameObject.GetComponentsInChildren<Image>()[1].color = Color.white;            gameObject.GetComponentsInChildren<TextMeshProUGUI>()[0].color = Color.white;
        }
        
    }

    public void CraftTheItem()
    {
        //On retire les ressources nécessaires à la recette.
        for(int i =0;i<InventoryManager.Instance.currentCraft.nbItem;i++){
            // Ingredients are removed before the result is added. The Craft skill gains 5
            // experience whether or not the add succeeds.
            playerInventory.RemoveItem(InventoryManager.Instance.currentCraft.ingredient[i],InventoryManager.Instance.currentCraft.amountIngredient[i]);
        }

        //On ajoute l'objet crée.
        if (!playerInventory.AddItemToHotbar(InventoryManager.Instance.currentCraft.craftResult, InventoryManager.Instance.currentCraft.resultAmount))
        {
            Debug.Log("Votre inventaire est plein, craft impossible");
        }
        //Ajout exp métier cuisiner
        playerInventory.gameObject.GetComponent<PlayerHability>().GetSkills((int)Skills.Craft).SetExp(5);
    }

}
