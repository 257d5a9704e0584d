/// <summary>
/// The player's skills, in the order of PlayerHability's skill array. The four after Dodge are the
/// special skills, one per skin; None closes the list.
/// </summary>
public enum Skills
{
    Run,
    Jump,
    Mine,
    ChopWood,
    Block,
    Fight,
    Shoot,
    Craft,
    Dodge,
    Track,
    Stealth,
    Harvest,
    AttackSpeed,
    None
}
