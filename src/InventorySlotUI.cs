using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventorySlotUI : MonoBehaviour
{
    [SerializeField] private Image itemSprite;
    [SerializeField] private TextMeshProUGUI itemQuantity;

    [SerializeField] private InventorySlot inventorySlot;
    public InventorySlot InventorySlot => inventorySlot;

    public InventoryDisplay ParentDisplay { get; private set; }

    // private part for real implement in UI
    private Button button;
    // the gear whose armour this slot has given the player, so that a redraw does not give it again
    private Item armorGiven;

    private void Awake()
    {
        ClearSlot();
        button = GetComponent<Button>();
        button?.onClick.AddListener(OnUISlotClick);
        ParentDisplay = transform.parent.GetComponent<InventoryDisplay>();
    }

    public void Init(InventorySlot _slot)
    {
        inventorySlot = _slot;
        UpdateUISlot(_slot);
    }

    public void UpdateUISlot(InventorySlot _slot)
    {
        if (_slot.ItemData != null)
        {
            itemSprite.sprite = _slot.ItemData.icon;
            itemSprite.color = Color.white;
            itemSprite.gameObject.GetComponent<Mask>().showMaskGraphic = true;

            // add if item in helmet, boots, pants, chestplate, to send buff arg for player
            if (_slot.ItemData.isArmor)
            {
                if ((_slot.itemAllowed ==InventorySlot.typeOfItem.Helmet ||
                    _slot.itemAllowed == InventorySlot.typeOfItem.Chestplate ||
                    _slot.itemAllowed == InventorySlot.typeOfItem.Pants ||
                    _slot.itemAllowed == InventorySlot.typeOfItem.Boots) && armorGiven != _slot.ItemData)
                {
                    armorGiven = _slot.ItemData;
                    UIManager._instance.player.GetComponent<PlayerHability>().AddArmor((uint)_slot.ItemData.armor);
                    // we put the fonction only when a click is done on a gear's slot, not all click in inventory
                    // we need to ask if the sound button component is not null.PS: i got this done before... didn't worked ?!
                    if (gameObject.GetComponent<SoundButton>() != null) gameObject.GetComponent<SoundButton>().PlaySound();
                }
            }

            if (_slot.StackSize > 1) { itemQuantity.text = _slot.StackSize.ToString(); }
            else { itemQuantity.text = string.Empty; }
        }
        else { ClearSlot(); }
    }

    public void UpdateUISlot()
    {
        if (inventorySlot.ItemData != null)
        {
            UpdateUISlot(inventorySlot);
        }
        else { ClearSlot(); }
    }


    public void ClearSlot()
    {
        armorGiven = null;
        inventorySlot?.ClearSlot();   
        itemSprite.sprite = null;
        itemSprite.gameObject.GetComponent<Mask>().showMaskGraphic = false;
        itemSprite.color = Color.clear;
        itemQuantity.text = string.Empty;
    }

    public void OnUISlotClick()
    {
        if (!UIManager._instance.player.GetComponent<PlayerController>().inInteraction)
        {
            ParentDisplay?.SlotClicked(this);
        }
    }

    // TRES SALE pour la selection je sais mais je veux commit une limite par jour alors je laisse comme ça
    private void Update()
    {
        Image currImage = gameObject.GetComponentsInChildren<Image>()[1];
        if (currImage.name == "SelectionSquare")
        {
            currImage.enabled = false;
            if (inventorySlot.isSelected)
            {
                currImage.enabled = true;
            }
        }
    }
}
