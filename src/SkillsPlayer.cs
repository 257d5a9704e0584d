/*
 * Holds one skill's level, experience and two effect values; SetExp adds experience and
 * LevelUpSkill turns it into levels up to 50, raising the effects at milestone levels. Punch and
 * Weapon call SetExp on each hit and read the second effect as a damage or harvest bonus. Both
 * effect slots start empty and must be set before the milestones that use them are reached.
 */
using UnityEngine;

//Skill contient les informations qui determinent son niveau, son nom ainsi que les effets associÈs
public class SkillsPlayer
{
    #region Get Set

    public string GetName() { return m_name; }
    public int GetLevel() { return currentLvl; }
    public string GetDescritption() { return description; }
    public int GetExpLevel() { return lvlExp; }
    public int GetMaxExpLevel() { return maxLvlExp; }

    public void SetName(string _name) { m_name = _name; }
    public void SetDescription(string _description) { description = _description; }
    /// <summary>
    /// Adds to the experience within the current level, then levels up as far as it now allows.
    /// </summary>
    public void SetExp(int _exp) { lvlExp += _exp; LevelUpSkill(); }
    public EffectSkill GetFirstEffect() { return effects[0]; }
    public EffectSkill GetSecondEffect() { return effects[1]; }
    public void SetFirstEffect(EffectSkill _effect) { effects[0] = _effect; }
    public void SetSecondEffect(EffectSkill _effect) { effects[1] = _effect; }
    #endregion

    private string m_name = "Name Skill";
    private string description = "Description loading...";
    private int currentLvl = 0;
    private const int maxLvl = 50;
    /// <summary>
    /// Chooses which per-skill bonus the milestones apply; values missing from the switches get no
    /// second-effect bonus.
    /// </summary>
    public Skills enumSkills = Skills.None;
    private EffectSkill[] effects = new EffectSkill[2];

    private int lvlExp = 0;
    /// <summary>
    /// Experience needed for the next level, grown by LevelUpSkill at each level.
    /// </summary>
    private int maxLvlExp = 20;
    private float multiplicatorLvl = 0.15f;

    //Chaque niveau 5 on augmente la valeur du premier effet && chaque niveau 10 on augmente la valeur du deuxiËme effet && au niveau max, on augmente les deux
    //Chaque niveau on augmente le max exp par un multiplicateur + 1
    public void LevelUpSkill()
    {
        // One call can cross several levels: at level 0 with 50 experience, 50-20 leaves 30 at
        // level 1 (needs 24), then 30-24 leaves 6 at level 2 (needs 28).
        while (lvlExp >= maxLvlExp && currentLvl < maxLvl)
        {
            currentLvl++;
            lvlExp -= maxLvlExp;
            // Growth is 15 percent truncated plus one: 20 becomes 24, 24 becomes 28, 28 becomes
            // 33.
            maxLvlExp = maxLvlExp + (int)(maxLvlExp * multiplicatorLvl) + 1;

            // Levels 5, 15, 25, 35 and 45 raise the first effect by one, except for Craft.
            if (currentLvl % 10 == 5)
            {
                if (enumSkills != Skills.Craft)
                {
                    GetFirstEffect().SetValueEffet(GetFirstEffect().GetValueEffet() + 1);
                }
            }
            else if (currentLvl % 10 == 0)
            {
                // Levels 10 to 40 add the skill's step to the second effect; level 50 is left to
                // the block below.
                if (currentLvl != maxLvl)
                {
                    switch (enumSkills)
                    {
                        case Skills.Run:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 0.5f);
                            break;
                        case Skills.Jump:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 0.25f);
                            break;
                        case Skills.Mine:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 1);
                            break;
                        case Skills.ChopWood:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 1);
                            break;
                        case Skills.Block:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 3);
                            break;
                        case Skills.Fight:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 1);
                            break;
                        case Skills.Shoot:
                            GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 1);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Reached once, as the loop stops at 50; later SetExp calls only add experience
            // without levelling.
            if (currentLvl >= maxLvl)
            {
                // The first effect is doubled, so 5 becomes 10, and the second gets a final larger
                // bonus.
                GetFirstEffect().SetValueEffet(GetFirstEffect().GetValueEffet() * 2);

                switch (enumSkills)
                {
                    case Skills.Run:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 5);
                        break;
                    case Skills.Jump:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 3);
                        break;
                    case Skills.Mine:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 6);
                        break;
                    case Skills.ChopWood:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 6);
                        break;
                    case Skills.Block:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 10);
                        break;
                    case Skills.Fight:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 5);
                        break;
                    case Skills.Shoot:
                        GetSecondEffect().SetValueEffet(GetSecondEffect().GetValueEffet() + 6);
                        break;
                }
            }
        }
    }
}
