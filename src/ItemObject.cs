/*
 * A networked world pickup. Mirror SyncVars carry the item name and stack quantity. Start resolves
 * the Item asset from the name through ScriptableDictionnary and takes an outline material from
 * the mesh. Update caps the fall speed for two seconds after ReduceVelocity and switches the
 * outline's _SkillActive flag while the local player's Track skill runs. RecolteItem moves the
 * stack, plus any harvest bonus, into the player's backpack and reports it to the popup list.
 * SetItemDropped schedules removal after 300 seconds.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class ItemObject : NetworkBehaviour
{
    [SyncVar] public string itemName;
    public Item itemInThebag;
    [SyncVar] public int quantity;

    ItemPopUpList itemPopUpList;

    public bool isDropped;
    [SerializeField] LayerMask groundLayer;
    public bool isHovered;
    private bool isDropFromDeathOrDestruction;

    private Material matOutline;
    public float maxSpeed = 5f;

    public void SetItemDropped()
    {
        isDropped = true;
        StartCoroutine(destroyAfterDelay());
    }
    IEnumerator destroyAfterDelay()
    {
        yield return new WaitForSeconds(300);
        Destroy(gameObject);
    }

    private void Start()
    {
        // An empty synced name keeps the Item assigned in the inspector. Otherwise the dictionary,
        // keyed by asset name, replaces it, and an unknown name throws.
        if(itemName != string.Empty)
        {
            itemInThebag = ScriptableDictionnary.Instance.itemDictionnary[itemName];
        }

        // Wood and Berry keep their mesh on the first child, so the material is read there. All
        // other items read it from this object. In both cases the outline is taken as the last
        // shared material.
        if(itemInThebag.itemName != "Wood" && itemInThebag.itemName != "Berry")
        {
            Material[] materials = GetComponent<MeshRenderer>().sharedMaterials;
            matOutline = materials[materials.Length - 1];
        }
        else
        {
            Material[] materials = transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterials;
            matOutline = materials[materials.Length - 1];
        }

    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        itemPopUpList = UIManager._instance.playerUI.GetComponent<ItemPopUpList>();
    }

    public bool RecolteItem()
    {
        Debug.Log("Dans RecoltItem()");
        itemPopUpList = UIManager._instance.playerUI.GetComponent<ItemPopUpList>();

        int harvestBonus = 0;
        // The bonus applies only to resource items never marked dropped, and only while the
        // player's active special skill is Harvest.
        if (itemInThebag.isResource && !isDropped && UIManager._instance.player.GetComponent<PlayerHability>().isSpecialSkillActive() && UIManager._instance.player.GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.Harvest)
        {
            harvestBonus = UIManager._instance.player.GetComponent<PlayerHability>().GetHarvestBonus();
        }

        if(UIManager._instance.player.GetComponent<PlayerInventory>() == null) 
        {
            return false;
        }

        // For example, quantity 3 with a bonus of 2 adds 5 to the backpack and shows 5 in the
        // popup. If the backpack refuses, nothing is shown and false is returned.
        if (UIManager._instance.player.GetComponent<PlayerInventory>().AddItemToBackPack(itemInThebag, quantity + harvestBonus))
        {
            itemPopUpList.AddToMainList(itemInThebag.itemName, itemInThebag.icon, quantity + harvestBonus);
            return true;
        }
        else return false;
    }

    private void Update()
    {
        // During the two-second window, speed is clamped every frame. A velocity of magnitude 12
        // is scaled to 5 and keeps its direction.
        if (isDropFromDeathOrDestruction)
        {
            Rigidbody rb = GetComponent<Rigidbody>();

            if (rb.velocity.magnitude > maxSpeed)
            {
                rb.velocity = rb.velocity.normalized * maxSpeed;
            }
        }

        // matOutline is a shared material, so writing _SkillActive changes every object using it.
        // The Track skill turns it on. It is turned off only when no special skill is active and
        // this item is not hovered.
        if(matOutline != null && UIManager._instance != null && matOutline.HasProperty("_SkillActive"))
        {
            if (UIManager._instance.player.GetComponent<PlayerHability>().isSpecialSkillActive() && UIManager._instance.player.GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.Track)
            {
                if (matOutline.GetInt("_SkillActive") == 0)
                {
                    matOutline.SetInt("_SkillActive", 1);
                }
            }
            else if(!UIManager._instance.player.GetComponent<PlayerHability>().isSpecialSkillActive() && !isHovered)
            {
                if(matOutline.GetInt("_SkillActive") == 1)
                    matOutline.SetInt("_SkillActive",0);
            }
        }

    }

    public void ReduceVelocity()
    {
        isDropFromDeathOrDestruction = true;
        StartCoroutine(stopUpdateVelocity());
    }

    IEnumerator stopUpdateVelocity()
    {
        yield return new WaitForSeconds(2);
        isDropFromDeathOrDestruction = false;
    }
}
