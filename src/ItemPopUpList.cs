/*
 * Queues loot pickups and shows at most five at a time as pop-ups under the LootPanel object. Each
 * pop-up is destroyed when its five second timer runs out. AddToMainList adds a pickup, or merges
 * it into a shown notice that has the same name. Update then moves waiting items into the display
 * list, spawns their pop-ups, counts their timers down and removes expired items from both lists.
 * spaceUsed counts the main-list entries handed to the display list, and each pop-up is found
 * again by its item name plus "PopUp".
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemPopUpList : MonoBehaviour
{
    [SerializeField] private GameObject popUpTemplate;

    /// <summary>
    /// New items go in at index 0, so waiting entries gather at the front and shown ones stay at
    /// the back.
    /// </summary>
    private List<PopUpItem> itemsMainList = new List<PopUpItem>();
    private List<PopUpItem> itemsDisplayList = new List<PopUpItem>();
    private int maxItemPopUp = 5;
    private int spaceUsed = 0; 


    void Update()
    {
        if(itemsMainList.Count > 0)
        {
            // Starts just before the shown tail. With 7 waiting items and spaceUsed 0, indices 6
            // down to 2 are shown, and the loop stops at index 1 once spaceUsed reaches 5.
            for(int i = itemsMainList.Count - spaceUsed - 1; i > - 1; i--)
            {
                if(spaceUsed >= maxItemPopUp)
                {
                    break;
                }
                AddToDisplayList(itemsMainList[i]);
                spaceUsed += 1;
            }
        }

        if(itemsDisplayList.Count > 0)
        {
            for(int i = itemsDisplayList.Count - 1; i > - 1 ; i--)
            {
                // A newly shown item only gets its pop-up this frame; its timer starts counting on
                // the next one.
                if(itemsDisplayList[i].IsDisplayed == false)
                {
                    itemsDisplayList[i].IsDisplayed = true;

                    // add prefab with text

                    GameObject popUp = Instantiate(popUpTemplate, GameObject.Find("LootPanel").transform);
                    popUp.name = itemsDisplayList[i].Name + "PopUp";
                    popUp.transform.Find("Icon").GetComponent<Image>().sprite = itemsDisplayList[i].Icon;
                    popUp.transform.Find("Name").GetComponent<TMP_Text>().text = itemsDisplayList[i].Name;
                    popUp.transform.Find("Quantity").GetComponent<TMP_Text>().text = "x" + itemsDisplayList[i].Quantity;
                }
                else if(itemsDisplayList[i].RemoveTimer <= 0)
                {
                    // Walking i backwards keeps earlier display indices valid after RemoveAt.
                    // Lowering spaceUsed lets a waiting item take the freed slot on the next
                    // frame.
                    for (int j = itemsMainList.Count - 1; j > - 1; j--)
                    {
                        if(itemsMainList[j] == itemsDisplayList[i])
                        {
                            Destroy(GameObject.Find(itemsDisplayList[i].Name + "PopUp"));
                            itemsMainList.RemoveAt(j);
                            itemsDisplayList.RemoveAt(i);
                            spaceUsed--;
                            break;
                        }

                    }
                    // remove prefab

                }
                else if (itemsDisplayList[i].RemoveTimer > 0)
                {
                    itemsDisplayList[i].RemoveTimer -= Time.deltaTime;
                }
            }
        }
    }

    public void AddToMainList(string _name, Sprite _icon, int _quantity)
    {
        bool isDupli = false;
        
        for (int i = itemsMainList.Count - 1; i > -1; i--)
        {
            if (itemsMainList[i].Name == _name)
            {
                isDupli = true;

                for (int j = itemsDisplayList.Count - 1; j > -1; j--)
                {
                    // A shown match gets its timer set back to 5 seconds and its count raised, so
                    // x3 plus 2 becomes x5 in the pop-up text.
                    if(itemsDisplayList[j] == itemsMainList[i])
                    {
                        itemsDisplayList[j].RemoveTimer = itemsDisplayList[j].ResetTimer();
                        itemsDisplayList[j].Quantity += _quantity;

                        GameObject popUp = GameObject.Find(itemsDisplayList[j].Name + "PopUp");
                        popUp.transform.Find("Quantity").GetComponent<TMP_Text>().text = "x" + itemsMainList[i].Quantity;
                        break;
                    }
                }
            }
        }
        if(!isDupli)
        {
            PopUpItem item = new PopUpItem(_name, _icon, _quantity);
            itemsMainList.Insert(0, item);
        }


        // renouveler le timer et remplacer la quantity s'ils font partie des items afficher
        // sinon créer un nouveau item dans la liste dpérincipale 

    }

    private void AddToDisplayList(PopUpItem _item)
    {
        itemsDisplayList.Insert(0, _item);
    }

}

public class PopUpItem
{
    private string name;
    private Sprite icon;
    private int quantity;
    /// <summary>
    /// Counted down by ItemPopUpList.Update once the item is shown; ResetTimer returns the same 5
    /// seconds.
    /// </summary>
    private float removeTimer = 5f;
    private bool isDisplayed = false;

    public PopUpItem(string _name, Sprite _icon, int _quantity)
    {
        Name = _name;
        Icon = _icon;
        Quantity = _quantity;
    }

    public string Name { get => name; set => name = value; }
    public Sprite Icon { get => icon; set => icon = value; }
    public int Quantity
    {
        get => quantity;

        set => quantity = value;

    }
    public float RemoveTimer { get => removeTimer; set => removeTimer = value; }
    public bool IsDisplayed { get => isDisplayed; set => isDisplayed = value; }

    public float ResetTimer()
    {
        return 5;
    }
}
