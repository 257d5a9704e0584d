/*
 * Fills a list with one entry per recipe from the craft database, then shows or hides the
 * high-level entries every frame. Awake creates all basic entries first and all high entries
 * after, so basic recipes come first. Each entry carries its recipe in its DIsplayCraftUI
 * component. Update reads the InventoryManager crafting-table flag and toggles only the high
 * entries.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftInitUI : MonoBehaviour
{
    [SerializeField] private GameObject listOfCrafts;
    [SerializeField] private GameObject craftPrefab;
    private Image craftImage;
    private TextMeshProUGUI craftText;
    [SerializeField] private DatabaseCraft DatabaseCraft;
    private void Awake()
    {
        InitCraftDependingCraftLevel(Craft.craftLevel.basic);
        InitCraftDependingCraftLevel(Craft.craftLevel.high);
        // Instantiate with a parent appends new children, so index 0 is the child that was there
        // before the new entries. Destroy only takes effect at the end of the frame.
        Destroy(listOfCrafts.transform.GetChild(0).gameObject);
    }

    void Update()
    {
        if(!InventoryManager.Instance.isInCraftingTable){
            RemoveCraftHigh();
        }
        else{
          AddCraftHigh();  
        } 
    }


    void InitCraftDependingCraftLevel(Craft.craftLevel _craftLevel)
    {
        foreach (var craft in DatabaseCraft.crafts)
        {
            if (craft.level == _craftLevel)
            {
                GameObject gameObjectCraft = Instantiate(craftPrefab, listOfCrafts.transform);
                // The hierarchy search includes the root itself, so index 1 is the second Image
                // found, not the first.
                gameObjectCraft.GetComponentsInChildren<Image>()[1].sprite = craft.craftResult.icon;
                gameObjectCraft.GetComponentInChildren<TextMeshProUGUI>().text = craft.craftResult.name;
                gameObjectCraft.GetComponent<DIsplayCraftUI>().craftToDisplay = craft;
                gameObjectCraft.gameObject.SetActive(true);

                //Si aucune recette n'a été sélectionnée, on met la première recette qui s'affiche.
                if (InventoryManager.Instance.currentCraft == null)
                {
                    // Only the first matching recipe is kept. Because basic recipes are processed
                    // first, a basic recipe wins whenever one exists.
                    InventoryManager.Instance.currentCraft = craft;
                }
            }
        }
    }
    
    void RemoveCraftHigh()
    {
        foreach (Transform craft in listOfCrafts.transform)
        {
            if (craft.GetComponent<DIsplayCraftUI>().craftToDisplay.level == Craft.craftLevel.high)
            {

                craft.gameObject.SetActive(false);
            }
        }
    }

      void AddCraftHigh()
    {
        foreach (Transform craft in listOfCrafts.transform)
        {
            if (craft.GetComponent<DIsplayCraftUI>().craftToDisplay.level == Craft.craftLevel.high)
            {

                craft.gameObject.SetActive(true);
            }
        }
    }


   
   
}
