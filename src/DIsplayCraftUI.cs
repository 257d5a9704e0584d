/*
 * Drives one recipe tab. Each tab holds a Craft, and the tab whose Craft equals
 * InventoryManager.currentCraft fills the shared name, icon, description and ingredient rows.
 * Start subscribes to the big inventory's slot changes and the holder inventory's item drops, then
 * draws once. Later events only raise a flag, which Update turns into a lighter refresh of the
 * quantity texts. DisplayCraft builds the rows and names them so UpdateDisplayCraft can find them
 * by name, so DisplayCraft must run first for the current recipe.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Classe pour affichage des recettes d'un prefab onglet de la table de craft.
public class DIsplayCraftUI : MonoBehaviour
{
    [SerializeField] public Craft craftToDisplay;
    [SerializeField] private TextMeshProUGUI craftName;
    [SerializeField] private Image craftIcon;
    [SerializeField] private TextMeshProUGUI craftDescription;
    [SerializeField] private GameObject ingredientsList;
    [SerializeField] private GameObject ingredientPrefab;
    private PlayerInventory playerInventory;
    protected InventorySystem bigInventorySystem;
    protected InventorySystem dropInventorySystem;
    
    private bool firstTimeDisplayed = true;
    /// <summary>
    /// Set by inventory events and cleared only while this tab is the current recipe, so other tabs
    /// keep it set and retry every frame.
    /// </summary>
    private bool inventoryUpdated;
    public bool FirstTimeDisplayed
    {
        get => firstTimeDisplayed;
        set => firstTimeDisplayed = value;
    }

    private void Start()
    {
        playerInventory = UIManager._instance.player.GetComponent<PlayerInventory>();
        bigInventorySystem = UIManager._instance.player.GetComponent<PlayerInventory>().bigInventory;
        dropInventorySystem = UIManager._instance.player.GetComponent<InventoryHolder>().inventorySystem;
        bigInventorySystem.OnSlotChanged += InventoryUpdated;
        dropInventorySystem.OnItemDrop += InventoryUpdated;
        DisplayCraft();
    }

    void Update()
    {
        //on met à jour l'affichage que si on a modifié l'inventaire.
        if (inventoryUpdated)
        {
            UpdateDisplayCraft();
        }
    }

    public void InventoryUpdated()
    {
        inventoryUpdated = true;
        // Every subscribed tab runs this, so quest item tasks are updated once per tab for each
        // inventory event.
        QuestManager.UpdateItemTasks();
    }

    public void DisplayCraft()
    {
        //Condition permettant de savoir si la fonction a été déclenchée par le clic sur le bouton, ou par l'awake du joueur.
        if (FirstTimeDisplayed)
        {
            // The first call, from Start, leaves currentCraft as it is. Every later call makes
            // this tab's recipe current.
            FirstTimeDisplayed = false;
        }
        else
        {
            InventoryManager.Instance.currentCraft = craftToDisplay;
        }

        if (craftToDisplay == InventoryManager.Instance.currentCraft)
        {
            int i = 0;
            int amountItemInInventory = 0;
            int amountItemInCraft = 0;

            //Affichage de la recette choisie par le joueur.
            craftName.text = craftToDisplay.craftResult.name;
            craftIcon.sprite = craftToDisplay.craftResult.icon;
            craftDescription.text = craftToDisplay.craftResult.description;

            // Destroy runs at the end of the frame, so the old rows disappear after this frame
            // rather than immediately.
            clearIngredientUI();
            // on vérifie pour chaque ressources nécessaires qu'ils sont en quantité suffisante dans l'inventaire.
            foreach (Item ingredient in craftToDisplay.ingredient)
            {
                amountItemInInventory = playerInventory.BigInventory.GetAmoutOfItemInInventory(ingredient);
                // amountIngredient is indexed in step with ingredient through i, so both arrays
                // must line up.
                amountItemInCraft = craftToDisplay.amountIngredient[i];
     
                GameObject gameObjectIngredient = Instantiate(ingredientPrefab, ingredientsList.transform);
                // This name is the key that UpdateDisplayCraft looks up with Find.
                gameObjectIngredient.name = "Ingredient" + i;
                gameObjectIngredient.GetComponentsInChildren<Image>()[2].sprite = ingredient.icon;
                gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[0].text = ingredient.name;
                gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[1].text =
                    amountItemInInventory + " / " + amountItemInCraft;
                // For example, 3 owned and 5 needed shows "3 / 5" in red. With enough owned, the
                // prefab's text colour is kept.
                if (amountItemInInventory < amountItemInCraft)
                {
                    gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.red;
                }

                gameObjectIngredient.SetActive(true);
                i++;
            }
        }
    }

    public void UpdateDisplayCraft()
    {
        int i = 0;
        int amountItemInInventory = 0;
        int amountItemInCraft = 0;
        if (craftToDisplay == InventoryManager.Instance.currentCraft)
        {
            GameObject gameObjectIngredient;
            foreach (Item ingredient in craftToDisplay.ingredient)
            {
                
                amountItemInInventory = playerInventory.BigInventory.GetAmoutOfItemInInventory(ingredient);
                amountItemInCraft = craftToDisplay.amountIngredient[i];
                
                // Find returns null if no row has this name, so this relies on DisplayCraft having
                // built the rows for this same recipe.
                gameObjectIngredient = ingredientsList.transform.Find("Ingredient" + i).gameObject;
                gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[1].text =
                    amountItemInInventory + " / " + amountItemInCraft;

                if (amountItemInInventory < amountItemInCraft)
                {
                    gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.red;
                }
                else
                {
                    // Unlike DisplayCraft, the colour is reset here because the row may still be
                    // red from an earlier count.
                    gameObjectIngredient.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;
                }

                i++;
            }
            inventoryUpdated = false;
        }
    }
    private void OnDestroy()
    {
        // a tab destroyed leaves the player's inventories, which outlive it
        if (bigInventorySystem == null) return;
        // Start assigns bigInventorySystem just before dropInventorySystem, so the check above
        // skips tabs whose Start never ran.
        bigInventorySystem.OnSlotChanged -= InventoryUpdated;
        dropInventorySystem.OnItemDrop -= InventoryUpdated;
    }

    private void clearIngredientUI()
    {
        foreach (RectTransform child in ingredientsList.GetComponent<RectTransform>())
        {
            Destroy(child.gameObject);
        }
    }
}
