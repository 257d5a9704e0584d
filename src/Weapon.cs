/*
 * Resolves what an equipped tool or weapon does when its trigger touches something during an
 * attack. After checking the owner is attacking and holding a weapon, it looks the weapon up as an
 * Item and picks one branch: harvesting a Resource with an axe, pickaxe or knife, harvesting an
 * enabled ResourceCorpse with a knife, or damaging an IDamageable. Every acting branch first
 * checks stamina for its skill, then spends it, grants five experience to that skill and shows a
 * pop-up when the level rose.
 */
using System.Linq;
using UnityEngine;

//Chaque arme doit contenir ce script afin de pouvoir taper ou ramasser des ressources
public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Root object of this weapon's hierarchy, taken as the owning player.
    /// </summary>
    private GameObject parentPlayer;
    /// <summary>
    /// Levels read around SetExp to detect a level-up.
    /// </summary>
    int lvlBeforeExp;
    int lvlAfterExp;

    /// <summary>
    /// Resolved from the root player on every trigger, as Start does nothing.
    /// </summary>
    private PlayerHability playerHability;
    private PlayerInventory playerInventory;

    private void Start()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        parentPlayer = transform.root.gameObject;
        playerInventory = parentPlayer.GetComponent<PlayerInventory>();
        playerHability = parentPlayer.GetComponent<PlayerHability>();

        // Only the touched object's own name is compared with the root's name, so a collider named
        // like the player is skipped.
        if (other.gameObject.name != transform.root.gameObject.name)
        {
            // Hits count only while the owner's controller reports an attack.
            if(parentPlayer.GetComponent<PlayerController>().IsAttacking())
            {
                //RÈcupÈration dans le dico du Scriptable Object lierÈ par les infos (nom et type) de l'arme dans l'inventaire
                if (parentPlayer.GetComponent<PlayerHability>().GetWeapon() == string.Empty)
                {
                    // Hits without a weapon are left to Punch.
                    return;
                }
                // The weapon id must be a key of the item dictionary, or the indexer throws
                // KeyNotFoundException; the branches below then test whether the target's required
                // tools include one named like that id.
                Item item = ScriptableDictionnary.Instance.itemDictionnary[parentPlayer.GetComponent<PlayerHability>().GetWeapon()];

                //If the player hits a resource, check what it is, then add the resources to your inventory if you have the right tools
                if (other.GetComponent<Resource>() != null && other.GetComponent<Resource>().GetToolRequired().FirstOrDefault(x => x.name == parentPlayer.GetComponent<PlayerHability>().GetWeapon()))
                {
                    //Si j'ai une comp'tence sp'ciale qui me permet d'avoir un bonus, je calcule le bonus selon mon niveau
                    int specialBonusHarvest = 0;
                    // The harvest bonus applies only while the active special skill is Harvest.
                    if(playerHability.isSpecialSkillActive())
                    {
                        if(playerHability.GetSpecialSkillPlayer().enumSkills == Skills.Harvest)
                        {
                            specialBonusHarvest = playerHability.GetHarvestBonus();
                        }
                    }

                    //G√®re la collection d'items en fonction des outils actuel
                    if (item.id == "Axe" && playerHability.GetStaminaPlayer() >= playerHability.GetStaminaConsume(Skills.ChopWood))
                    {
                        // An axe hit yields Random.Range(5, 8), that is 5 to 7, plus the harvest
                        // bonus plus the truncated ChopWood second effect: a roll of 6, bonus 2
                        // and effect 1.5 give 9.
                        Resource resource = other.GetComponent<Resource>();
                        //Fonction du resource qui caculate l'ajout au packpack
                        resource.SetHarvestRecoltAmount(playerInventory, Random.Range(5, 8) + specialBonusHarvest + (int)playerHability.GetSkills((int)Skills.ChopWood).GetSecondEffect().GetValueEffet());
                        ResourceManager.instance.CmdSpawnVFXImpactWood(transform.position);
                        resource.PlaySoundAxeWood();
                        playerHability.PlayerConsumeStaminaHitting(Skills.ChopWood);

                        // Comparing levels before and after SetExp catches one or more level-ups;
                        // the pop-up shows only the final level.
                        lvlBeforeExp = playerHability.GetSkills((int)Skills.ChopWood).GetLevel();

                        playerHability.GetSkills((int)Skills.ChopWood).SetExp(5);

                        lvlAfterExp = playerHability.GetSkills((int)Skills.ChopWood).GetLevel();

                        if (lvlBeforeExp < lvlAfterExp)
                        {
                            playerHability.skillPopUp.AddToMainList(playerHability.GetSkills((int)Skills.ChopWood).GetName(), lvlAfterExp);
                        }
                    }
                    else if (item.id == "Pickaxe" && playerHability.GetStaminaPlayer() >= playerHability.GetStaminaConsume(Skills.Mine))
                    {
                        // Mining mirrors chopping with the Mine skill; if no tool case applies, or
                        // stamina is short, the hit does nothing, since the later else-if branches
                        // are not tried.
                        Resource resource = other.GetComponent<Resource>();
                        resource.SetHarvestRecoltAmount(playerInventory, Random.Range(5, 8) + specialBonusHarvest + (int)playerHability.GetSkills((int)Skills.Mine).GetSecondEffect().GetValueEffet());
                        ResourceManager.instance.CmdSpawnVFXImpactRock(transform.position);
                        resource.PlaySoundPickaxeStone();
                        playerHability.PlayerConsumeStaminaHitting(Skills.Mine);

                        lvlBeforeExp = playerHability.GetSkills((int)Skills.Mine).GetLevel();

                        playerHability.GetSkills((int)Skills.Mine).SetExp(5);

                        lvlAfterExp = playerHability.GetSkills((int)Skills.Mine).GetLevel();

                        if (lvlBeforeExp < lvlAfterExp)
                        {
                            playerHability.skillPopUp.AddToMainList(playerHability.GetSkills((int)Skills.Mine).GetName(), lvlAfterExp);
                        }
                    }
                    else if (item.id == "Knife" && playerHability.GetStaminaPlayer() >= playerHability.GetStaminaConsume(Skills.Fight))
                    {
                        // A knife on a Resource harvests through the ResourceCorpse on the same
                        // object, which must be present.
                        other.GetComponent<ResourceCorpse>().SetHarvestRecoltAmount(playerInventory, Random.Range(5, 8) + specialBonusHarvest + (int)playerHability.GetSkills((int)Skills.Fight).GetSecondEffect().GetValueEffet());
                        playerHability.PlayerConsumeStaminaHitting(Skills.Fight);

                        lvlBeforeExp = playerHability.GetSkills((int)Skills.Fight).GetLevel();

                        playerHability.GetSkills((int)Skills.Fight).SetExp(5);

                        lvlAfterExp = playerHability.GetSkills((int)Skills.Fight).GetLevel();

                        if (lvlBeforeExp < lvlAfterExp)
                        {
                            playerHability.skillPopUp.AddToMainList(playerHability.GetSkills((int)Skills.Fight).GetName(), lvlAfterExp);
                        }
                    }
                }
                else if (other.GetComponent<ResourceCorpse>() != null && other.GetComponent<ResourceCorpse>().enabled == true && other.GetComponent<ResourceCorpse>().GetToolRequired().FirstOrDefault(x => x.name == parentPlayer.GetComponent<PlayerHability>().GetWeapon()))
                {
                    // The corpse branch needs the corpse component enabled as well as requiring
                    // the knife.
                    int specialBonusHarvest = 0;
                    if (playerHability.isSpecialSkillActive())
                    {
                        if (playerHability.GetSpecialSkillPlayer().enumSkills == Skills.Harvest)
                        {
                            specialBonusHarvest = playerHability.GetHarvestBonus();
                        }
                    }
                    // Only the knife acts here; other required tools do nothing.
                    if (item.id == "Knife" && playerHability.GetStaminaPlayer() >= playerHability.GetStaminaConsume(Skills.Fight))
                    {
                        // Same yield formula as the axe, with the Fight skill's second effect as
                        // bonus.
                        other.GetComponent<ResourceCorpse>().SetHarvestRecoltAmount(playerInventory, Random.Range(5, 8) + specialBonusHarvest + (int)playerHability.GetSkills((int)Skills.Fight).GetSecondEffect().GetValueEffet());
                        playerHability.PlayerConsumeStaminaHitting(Skills.Fight);

                        lvlBeforeExp = playerHability.GetSkills((int)Skills.Fight).GetLevel();

                        playerHability.GetSkills((int)Skills.Fight).SetExp(5);

                        lvlAfterExp = playerHability.GetSkills((int)Skills.Fight).GetLevel();

                        if (lvlBeforeExp < lvlAfterExp)
                        {
                            playerHability.skillPopUp.AddToMainList(playerHability.GetSkills((int)Skills.Fight).GetName(), lvlAfterExp);
                        }
                    }
                }
                else if (other.transform.gameObject.GetComponent<IDamageable>() != null)
                {
                    // Damage uses the Shoot skill for stamina, experience and bonus: item damage
                    // 10 with a second effect of 2 deals 12.
                    if (playerHability.GetStaminaPlayer() >= playerHability.GetStaminaConsume(Skills.Shoot))
                    {
                        other.transform.gameObject.GetComponent<IDamageable>().TakeDamage(item.damage + (int)playerHability.GetSkills((int)Skills.Shoot).GetSecondEffect().GetValueEffet(), parentPlayer);
                        playerHability.PlayerConsumeStaminaHitting(Skills.Shoot);

                        lvlBeforeExp = playerHability.GetSkills((int)Skills.Shoot).GetLevel();

                        playerHability.GetSkills((int)Skills.Shoot).SetExp(5);

                        lvlAfterExp = playerHability.GetSkills((int)Skills.Shoot).GetLevel();

                        if (lvlBeforeExp < lvlAfterExp)
                        {
                            playerHability.skillPopUp.AddToMainList(playerHability.GetSkills((int)Skills.Shoot).GetName(), lvlAfterExp);
                        }
                    }
                }
            }
        }
    }

    private void StaminaAndSKill()
    {
    }
}
