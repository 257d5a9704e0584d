/*
 * Defines an inventory item as a ScriptableObject edited in the inspector. It holds an identity,
 * category flags, shared stats, per-category stats, visuals, and a bool-and-count pair for each
 * raw ingredient. Most fields carry a ConditionalHide attribute naming another bool field on this
 * class. This ties them to isCraftable, isTool, shield, isArmor, isConsumable, isFood, isBuildable
 * or an ingredient flag such as wood. Range attributes only bound the inspector slider, so values
 * set from code are not clamped.
 */
using UnityEngine;

/// <summary>
/// Permet la creation de Scriptable Object Item et creer un item que l'on mettra dans le projet 
/// </summary>
[CreateAssetMenu(fileName = "Item", menuName = "Item")]
public class Item : ScriptableObject
{
    public enum Type
    {
        Default,
        Weapon,
        Gear,
        Food
    } 

    [Header("Identity")]
    public string itemName = "default";

    public string id;

    public int maxStackQuantity;

    [TextArea]
    public string description; 

    [Header("Type")]
    [Tooltip("Item craftable")]
    public bool isCraftable;
    [ConditionalHide("isCraftable", true)]
    [Tooltip("For sword, axe, knife, etc")]
    public bool isTool;
    [ConditionalHide("isCraftable", true)]
    [Tooltip("For helmet, chest, etc")]
    public bool isArmor;
    [ConditionalHide("isCraftable", true)]
    [Tooltip("For building item wall")]
    public bool isBuildable;
    [Tooltip("For consomable item like food")]
    public bool isConsumable;
    [Tooltip("For ressources item like wood")]
    public bool isResource;
    [ConditionalHide("isCraftable", true)]
    [Tooltip("For farming")]
    public bool isSeed;

    [Header("Common Stats")]
    public int weight;

    [Range(0,100)]
    public int durability;

    [Header("Stats")]
    [Tooltip("Only for some items")]
    #region stats
    #region tools
    [ConditionalHide("isTool", true)]
    public int light;
    [ConditionalHide("isTool", true)]
    public int damage;
    [ConditionalHide("isTool", true)]
    public bool shield;
    /// <summary>
    /// This is tied to shield rather than to isTool, so it depends on a flag that is itself tied to
    /// isTool.
    /// </summary>
    [ConditionalHide("shield", true)]
    [Range(1,10)]
    public int damagePary;
    #endregion
    #region armor
    [ConditionalHide("isArmor", true)]
    [Range(0, 50)]
    public int armor;
    [ConditionalHide("isArmor", true)]
    public bool helmet;
    [ConditionalHide("isArmor", true)]
    public bool chestPlate;
    [ConditionalHide("isArmor", true)]
    public bool Pants;
    [ConditionalHide("isArmor", true)]
    public bool Boots;
    #endregion
    #region consumable
    [ConditionalHide("isConsumable", true)]
    [Range(1, 100)]
    [Tooltip("Amount of health/stamina give by the consomble")]
    public int buff;
    [ConditionalHide("isConsumable", true)]
    public bool isFood;
    [ConditionalHide("isFood", true)]
    [Range(1,100)]
    [Tooltip("amount of health/stamina for one tic")]
    public int amountByTic;
    /// <summary>
    /// This is tied to isConsumable, not isFood, so it applies to any consumable, while amountByTic
    /// only applies to food.
    /// </summary>
    [ConditionalHide("isConsumable", true)]
    [Range(120,900)]
    [Tooltip("timer in second for food buff")]
    public int timerBuff;
    #endregion
    #region building
    [ConditionalHide("isBuildable", true)]
    public bool needFoundation;
    #endregion
    #endregion


    [Header("Visuel")]
    public GameObject prefab;
    /// <summary>
    /// ItemObject passes this sprite to the pick-up popup list.
    /// </summary>
    public Sprite icon;

    [Header("Receipts for craft")]
    #region receipt bool/nb
    [ConditionalHide("isCraftable", true)]

    public bool wood;
    [ConditionalHide("wood", true)]
    public int nbWood;
    [ConditionalHide("isCraftable", true)]
    public bool stone;
    [ConditionalHide("stone", true)]
    public int nbStone;
    [ConditionalHide("isCraftable", true)]
    public bool flint;
    [ConditionalHide("flint", true)]
    public int nbFlint;
    [ConditionalHide("isCraftable", true)]
    public bool fur;
    [ConditionalHide("fur", true)]
    public int nbFur;
    [ConditionalHide("isCraftable", true)]
    public bool leather;
    [ConditionalHide("leather", true)]
    public int nbLrather;
    [ConditionalHide("isCraftable", true)]
    public bool flax;
    [ConditionalHide("flax", true)]
    public int nbFlax;
    #endregion
}
