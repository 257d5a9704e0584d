/*
 * Opens and closes the chest and player inventory panels when the static display-request events
 * fire, and keeps a weight/strength label current. Awake hides both panels, the chest backdrop and
 * every child object. OnEnable and OnDisable add and remove the same two handlers as a pair. Each
 * display request first activates all children, then its own panel, and hands the inventory to
 * UpdateDynamicInventory to rebuild the slots. CloseInventory hides everything again and clears
 * the chest flag on the InventoryManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class InventoryController : MonoBehaviour
{
	public DynamicInventory chestInventory;
	public DynamicInventory playerInventory;
	public GameObject chestInventoryBackgroundImage;
	public TextMeshProUGUI weightText;

	/// <summary>
	/// The -1 starting values make the first Update see a change and write the label, unless a
	/// getter returns -1.
	/// </summary>
	private int oldWeight = -1;
	private int newWeight;
	private int oldStrengh = -1;


	private void Awake()
	{
		chestInventory.gameObject.SetActive(false);
		playerInventory.gameObject.SetActive(false);
		chestInventoryBackgroundImage.SetActive(false);

		DisableChild(false);
	}

	private void OnEnable()
	{
		InventoryHolder.onDynamicInventoryDisplayRequested += DisplayChestInventory;
		PlayerInventory.onPlayerInventoryDisplayRequested += DisplayPlayerInventory;
	}

    private void OnDisable()
    {
		InventoryHolder.onDynamicInventoryDisplayRequested -= DisplayChestInventory;
		PlayerInventory.onPlayerInventoryDisplayRequested -= DisplayPlayerInventory;
    }

    private void DisplayChestInventory(InventorySystem _inventory)
	{
        DisableChild(true);
        chestInventory.gameObject.SetActive(true);
        chestInventoryBackgroundImage.SetActive(true);
        chestInventory.UpdateDynamicInventory(_inventory);
    }

	private void DisplayPlayerInventory(InventorySystem _inventory)
	{
        DisableChild(true);
        playerInventory.gameObject.SetActive(true);
		// The backdrop is hidden only when no chest panel is open, so opening the backpack beside
		// an open chest keeps it.
		if (chestInventory.gameObject.activeSelf == false)
		{
            chestInventoryBackgroundImage.SetActive(false);
        }
        playerInventory.UpdateDynamicInventory(_inventory);
    }

	public void CloseInventory()
	{
        DisableChild(false);

	    if (chestInventory.gameObject.activeSelf == true)
		{
			chestInventory.gameObject.SetActive(false);
			chestInventoryBackgroundImage.SetActive(false);
		}

		if(UIManager._instance.playerUI.GetComponentInChildren<InventoryManager>().chestInventory != null)
		{
            UIManager._instance.playerUI.GetComponentInChildren<InventoryManager>().chestInventory.isInChest = false;
        }
	}



	/// <summary>
	/// Used with true on every display request and with false on close and in Awake.
	/// </summary>
	private void DisableChild(bool stateActive)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject enfant = transform.GetChild(i).gameObject;
            if (enfant != null)
            {
                enfant.SetActive(stateActive);
            }
        }
    }

	private void Update()
	{
		newWeight = UIManager._instance.player.GetComponent<PlayerHability>().GetWeight();
		// The label is rewritten only when weight or strength differs from the last frame, not on
		// every frame.
		if (newWeight != oldWeight || oldStrengh != UIManager._instance.player.GetComponent<PlayerHability>().GetStrengh())
		{
			oldWeight = newWeight;
			oldStrengh = UIManager._instance.player.GetComponent<PlayerHability>().GetStrengh();
			weightText.text = UIManager._instance.player.GetComponent<PlayerHability>().GetWeight().ToString() + " / "+ UIManager._instance.player.GetComponent<PlayerHability>().GetStrengh().ToString();
		}
	}
}
