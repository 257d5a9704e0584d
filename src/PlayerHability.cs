/*
 * Runs a networked player's vital stats with Mirror: health, stamina, timed life and stamina buff
 * slots, skills, the special skill, the selected hotbar item, damage, death and respawn, and a
 * per-player save to local files. Update runs only on the owning client and drives stamina regen,
 * death detection, hotbar keys, buff timers and the special-skill timer. Health changes go through
 * server Commands and then ClientRpcs that raise OnDamaged. Stamina stays local and raises
 * OnStamChange. OnStartClient loads the local save before deciding whether to respawn, and
 * OnStopClient writes it back.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class PlayerHability : NetworkBehaviour, IDamageable
{
    #region Variables
    /// <summary>
    /// Current health, synced from the server. Awake sets it to lifeMax, respawn resets it, and the
    /// regen and damage RPCs change each client's copy.
    /// </summary>
    [SerializeField]
    [SyncVar] int life;
    /// <summary>
    /// Base health cap before buffs. GetLifeMaxWithBuffer adds the buff values of all three life
    /// slots on top of it.
    /// </summary>
    [SyncVar] int lifeMax = 200;

    const int bufferMaxLife = 3;        // Buffer 3(de base) / X
    /// <summary>
    /// These three arrays run in parallel, indexed by life buff slot: the buff item, seconds since
    /// its last heal tick, and seconds since it was applied. A null item marks a free slot.
    /// </summary>
    Item[] BufferItemLife = new Item[bufferMaxLife];
    float[] timerLifeRegen = new float[bufferMaxLife];
    float[] timerBufferLife = new float[bufferMaxLife];
    /// <summary>
    /// Count of occupied life slots. SetBufferLife increments it, expiry decrements it, death
    /// zeroes it, and Update skips the slot scan while it is zero.
    /// </summary>
    int bufferActifLife;

    /// <summary>
    /// Stamina regains staminaRegen (10) every staminaTimeRegen (1.5) seconds without spending, so
    /// refilling from 0 to 250 takes 25 ticks, or 37.5 seconds.
    /// </summary>
    int staminaMax = 250;
    int stamina;
    int staminaRegen = 10;
    int staminaConsume = 15;
    float staminaTimeRegen = 1.5f;
    float timerStaminaRegen;
    /// <summary>
    /// Running spends stamina once at the start of each staminaTimeRun window. timerStaminaRun
    /// tracks the time elapsed in the current window.
    /// </summary>
    float staminaTimeRun = 1f;
    float timerStaminaRun;
    // Buffer 1 / X
    const int bufferMaxStamina = 1;
    /// <summary>
    /// Single stamina buff slot, with its elapsed time and an occupied count, handled like the life
    /// slots.
    /// </summary>
    Item[] BufferItemStamina = new Item[bufferMaxStamina];
    float[] timerBufferStamina = new float[bufferMaxStamina];
    int bufferActifStamina;

    // Sync variable
    [SyncVar] public string itemInHand = string.Empty;
    /// <summary>
    /// Hotbar slot index, where -1 means nothing has been picked yet. While it stays -1, Update
    /// does not push itemInHand.
    /// </summary>
    int idSlotSelected = -1;

    int m_armor;

    /// <summary>
    /// Synced death flag. The server sets it in CmdDeath and clears it in CmdRespawn. Update's
    /// death handling runs only while it is still false.
    /// </summary>
    [SerializeField]
    [SyncVar] bool m_isDead;

    int m_strengh = 4500;           // Force max de la personnage, base = capacité max de l'inventaire.
    int m_weight;

    int m_paradeValue = 3;          // Pourcentage

    /// <summary>
    /// Seven regular skills at indices 0 to 6 and the skin-dependent special skill in the last
    /// slot, filled by InstanceSkillsPlayer.
    /// </summary>
    SkillsPlayer[] m_skills = new SkillsPlayer[8];

    /// <summary>
    /// The special skill stays active for timeSpecialSkillIsActive seconds, then a 10-second
    /// cooldown blocks reactivation.
    /// </summary>
    bool specialSkillActive;
    bool coolDownsSkill;
    int timeSpecialSkillIsActive = 30;
    float timerSpecialSkill;

    /// <summary>
    /// Fixed bonus values handed out by getters. Only stealthBonus changes, and only with the
    /// Stealth special skill.
    /// </summary>
    int harvestBonus = 5;
    int attackSpeedBonus = 2;
    bool stealthBonus;

    [HideInInspector]
    public SkillPopUp skillPopUp;

    /// <summary>
    /// Respawn target. Start and OnStartClient set it to the NetworkManager's first child if the
    /// Inspector left it empty.
    /// </summary>
    [SerializeField] Transform m_pointRespawn;
    GameObject customnetmanager = default;

    [SerializeField]
    GameObject VFXGetHit;

    /// <summary>
    /// Separates fields and slot pairs in every save file, both when joining and when splitting.
    /// </summary>
    string saveSeparator = "\n";
    #endregion

    #region Delegates
    /// <summary>
    /// OnDamaged fires on every health change seen here: damage, regen ticks, buff-expiry clamping,
    /// death and respawn. OnStamChange fires on stamina changes. OnDeadBoss fires only when
    /// CallOnDeadBoss is called.
    /// </summary>
    public event UnityAction OnDamaged;
    public event UnityAction OnDeadBoss;
    public event UnityAction OnStamChange;
    #endregion

    /// <summary>
    /// Builds the skill table. Slot i gets skillName[i] and (Skills)i, so the Skills enum order
    /// must match these arrays. The special skill in the last slot is picked by the chosen skin
    /// index.
    /// </summary>
    void InstanceSkillsPlayer()
    {
        string[] skillName = { "Run", "Jump", "Mine", "Chop", "Block", "Punch", "Fight" };
        string[] spSkillName = { "Track", "Stealth", "Harvest", "AttackSpeed" };
        string[] skillDescription =
        {
            "Increased for each meter walked",
            "Increased by jumping",
            "Increased when mining stone",
            "Increased when cuting wood",
            "Increased when blocking an attack",
            "Increased for every hit made on an enemy without a weapon",
            "Increased for every hit made on an enemy with a weapon"
        };
        // Every regular skill shares this single first-effect text, and its value lowers the
        // stamina cost in GetStaminaConsume.
        string[] firstEffect =
        {
            "Reduces stamina consumed"
        };
        string[] secondEffect =
        {
            "Increases running speed",
            "Increase jump height",
            "Harvest more resources",
            "Harvest more resources",
            "Reduce damage taken while parrying",
            "Increases damage",
            "Increases damage",
        };
        string[] spSkillDescription =
        {
            "See enemies and resources around the player",
            "Move without being seen by enemies",
            "Harvest more resources",
            "Increase attack speed"
        };

        // Runs for indices 0 to 6, one per entry in skillName, skillDescription and secondEffect.
        // Each skill gets two fresh EffectSkill objects.
        for (int i = 0; i < m_skills.Length-1; i++)
        {
            m_skills[i] = new SkillsPlayer();

            m_skills[i].SetFirstEffect(new EffectSkill());
            m_skills[i].SetSecondEffect(new EffectSkill());

            m_skills[i].SetName(skillName[i]);
            m_skills[i].enumSkills = (Skills)i;
            m_skills[i].SetDescription(skillDescription[i]);

            m_skills[i].GetFirstEffect().SetDescription("Effect 1 : " + firstEffect[0]);
            m_skills[i].GetSecondEffect().SetDescription("Effect 2 : " + secondEffect[i]);
        }

        // The skin index selects the name and description. The enum value is that index plus 9, so
        // skin 2 gives (Skills)11. This slot gets no EffectSkill objects.
        m_skills[m_skills.Length-1] = new SkillsPlayer();
        m_skills[m_skills.Length - 1].SetName(spSkillName[gameObject.GetComponent<ChoosePlayer>().GetChoosenSkinPlayer()]);
        m_skills[m_skills.Length - 1].enumSkills = (Skills)(gameObject.GetComponent<ChoosePlayer>().GetChoosenSkinPlayer() + 8 + 1);
        m_skills[m_skills.Length - 1].SetDescription(spSkillDescription[gameObject.GetComponent<ChoosePlayer>().GetChoosenSkinPlayer()]);
    }


    /// <summary>
    /// Fills health and stamina and empties all three life slots before any network callback or
    /// Update runs.
    /// </summary>
    private void Awake()
    {
        life = lifeMax;
        stamina = staminaMax;

        for (int i = 0; i < GetNumberMaxOfBufferLife(); i++)
        {
            timerBufferLife[i] = 0f;
            timerLifeRegen[i] = 0f;
            BufferItemLife[i] = null;
        }
    }
    public override void OnStartClient()
    {
        if (GameObject.Find("@NetworkManager 1"))
        {
            Debug.Log("loadbuilding1");
            // The save files are the local machine's: they hold its own player only.
            if (isLocalPlayer) selfload();
            // A player that is dead on arrival, whether from the save or from sync, is sent back
            // to the respawn point. The fallback point is set first because Start may not have run
            // yet.
            if (m_isDead)
            {
                if (m_pointRespawn == null)
                {
                    SetPointRespawnPlayer(FindObjectOfType<NetworkManager>().transform.GetChild(0));
                }
                Respawn();
            }

            if (isLocalPlayer) GameObject.Find("@BuildingManager").GetComponent<saveBuilding>().LoadBuilding();

            // Each client counts every player object it starts, not just its own.
            MainMenuManager.instance.networkManagerSteam.GetComponent<SteamLobby>().nbPlayer++;

        }
    }
    /// <summary>
    /// Only the owning client writes its save and quest data. Every client decrements the lobby
    /// player count for each player object that stops.
    /// </summary>
    public override void OnStopClient()
    {
        if (isLocalPlayer)
        {
            selfSave();
            QuestManager.Save();
        }

        MainMenuManager.instance.networkManagerSteam.GetComponent<SteamLobby>().nbPlayer--;

    }

    /// <summary>
    /// The skill table depends on the ChoosePlayer skin index, so the skin must be set before
    /// Start. Quest data loads only for the local player.
    /// </summary>
    void Start()
    {
        skillPopUp = UIManager._instance.playerUI.GetComponent<SkillPopUp>();

        InstanceSkillsPlayer();

        if (m_pointRespawn == null)
        {
            SetPointRespawnPlayer(FindObjectOfType<NetworkManager>().transform.GetChild(0));
        }

        if (isLocalPlayer) QuestManager.Load();
        
    }

    /// <summary>
    /// Order each frame: stamina regen, one-time death handling, hotbar keys, pushing the held
    /// item, the special-skill timer, then the life and stamina buff timers. Everything here runs
    /// on the owning client only.
    /// </summary>
    void Update()
    {
        if (!isLocalPlayer)
            return;

        // Regen de stamina
        if (stamina != GetStaminaMaxWithBuffer() && !GetDeath())
        {
            // Regen runs only while stamina is below the buffed cap and the player is alive.
            PlayerRegenStamina();
        }

        // If player is dead
        if (life <= 0 && m_isDead == false)
        {
            // Death sends CmdDeath, but m_isDead flips only after the server syncs it back.
            // Everything below clears this client's buffs, buff timers and special-skill state,
            // then raises both events so the UI redraws empty bars.
            Death();
            // Reset player inventory weight
            gameObject.GetComponent<PlayerInventory>().ResetInventoryWeight();

            // Remove all player buff
            for (int i = 0; i < GetNumberMaxOfBufferLife(); i++)
            {
                BufferItemLife[i] = null;
                timerBufferLife[i] = 0;
                timerLifeRegen[i] = 0;
            }
            bufferActifLife = 0;
            CallOnDamage();

            // Remove all player debuff
            for (int i = 0; i < GetNumberMaxOfBufferStamina(); i++)
            {
                BufferItemStamina[i] = null;
                timerBufferStamina[i] = 0;
            }
            bufferActifStamina = 0;

            // Remove special skill bonus
            specialSkillActive = false;
            coolDownsSkill = false;
            timerSpecialSkill = 0;
            CallStamChange();
        }

        // Hotbar keys 1 to 6 are read when the player is not attacking, or while blocking. Each
        // key selects a slot and closes the radial menu unless the slot holds a Hammer.
        if (!gameObject.GetComponent<PlayerController>().IsAttacking() || gameObject.GetComponent<PlayerController>().IsBlocking())
        {
            if (Keyboard.current[Key.Digit1].wasPressedThisFrame)
            {
                idSlotSelected = 0;
                CloseRadialMenu();
            }
            if (Keyboard.current[Key.Digit2].wasPressedThisFrame)
            {
                idSlotSelected = 1;
                CloseRadialMenu();
            }
            if (Keyboard.current[Key.Digit3].wasPressedThisFrame)
            {
                idSlotSelected = 2;
                CloseRadialMenu();
            }
            if (Keyboard.current[Key.Digit4].wasPressedThisFrame)
            {
                idSlotSelected = 3;
                CloseRadialMenu();
            }
            if (Keyboard.current[Key.Digit5].wasPressedThisFrame)
            {
                idSlotSelected = 4;
                CloseRadialMenu();
            }
            if (Keyboard.current[Key.Digit6].wasPressedThisFrame)
            {
                idSlotSelected = 5;
                CloseRadialMenu();
            }
        }

        // Once any slot has been chosen, the selected item's name, or an empty string for an empty
        // slot, is sent to the server every frame.
        if (idSlotSelected != -1)
        {
            Item specificItem = gameObject.GetComponent<PlayerInventory>().getItemByPlayerSelection(idSlotSelected);
            if (specificItem != null)
            {
                itemInHand = specificItem.name;
            }
            else
            {
                itemInHand = string.Empty;
            }
            cmdChangeWithItemSelected(itemInHand);
        }

        if (isSpecialSkillActive())
        {
            TimeSpecialSkill();
        }

        // Systeme de buffer de vie
        if (GetNumberBuffersActifLife() > 0)
        {
            // Each occupied life slot first tries to heal, only while health is below the buffed
            // cap, then advances its lifetime and may expire.
            for (int i = 0; i < GetNumberMaxOfBufferLife(); i++)
            {
                if (BufferItemLife[i] != null)
                {
                    // Regen de Life
                    if (life < GetLifeMaxWithBuffer())
                    {
                        RegenLife(i);
                    }
                    BufferTimeLife(i);
                }
            }
        }
        // Systeme de buffer de stamina
        if (GetNumberBuffersActifStamina() > 0)
        {
            for (int i = 0; i < GetNumberMaxOfBufferStamina(); i++)
            {
                if (BufferItemStamina[i] != null)
                {
                    // OnStamChange fires every frame while the stamina buff is active, so its
                    // countdown display stays current.
                    BufferTimeStamina(i);
                    CallStamChange();
                }
            }
        }
    }
    #region EquipSystem
    /// <summary>
    /// Runs on the server. Setting the SyncVar there spreads the held item's name to all clients.
    /// </summary>
    [Command]
    void cmdChangeWithItemSelected(string _itemName)
    {
        itemInHand = _itemName;
    }

    /// <summary>
    /// The radial menu stays open only when the selected slot holds an item named "Hammer". An
    /// empty slot or any other item closes it, clears building mode, locks the cursor and frees the
    /// camera on UIManager's player.
    /// </summary>
    void CloseRadialMenu()
    {
        if ((GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()) != null &&
            GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()).itemName != "Hammer") ||
            GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()) == null
        )
        {
            UIManager._instance.player.GetComponent<PlayerController>().isInBuilding = false;
            UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<RadialMenu>().Close();
            UIManager._instance.player.GetComponent<PlayerController>().LockCursor();
            UIManager._instance.player.GetComponent<PlayerController>().DelockCamera();
        }
    }
    #endregion

    #region Take damage
    /// <summary>
    /// Raises OnDamaged locally without changing health. Death and the respawn coroutine use it to
    /// refresh the UI.
    /// </summary>
    protected void CallOnDamage()
    {
        if (OnDamaged != null)
        {
            OnDamaged();
        }
    }
    /// <summary>
    /// Runs on every client and subtracts the amount from that client's copy of life before raising
    /// OnDamaged.
    /// </summary>
    [ClientRpc]
    protected void RpcCallOnDamage(int _amount)
    {
        life -= _amount;
        if (OnDamaged != null)
        {
            OnDamaged();
        }
    }

    /// <summary>
    /// requiresAuthority = false lets any client, not only the owner, call this for this player.
    /// Clamping to zero keeps a negative result from healing. The hit VFX is spawned with ownership
    /// given to this player's connection, then the RPC applies the damage everywhere.
    /// </summary>
    [Command(requiresAuthority = false)]
    protected void CmdCallOnDamage(int _amount)
    {
        _amount = Mathf.Max(0, _amount);
        NetworkServer.Spawn(Instantiate(VFXGetHit, transform.position, transform.rotation), connectionToClient);
        RpcCallOnDamage(_amount);
    }
    #endregion

    #region Stamina Hit
    protected void CallStamChange()
    {
        if (OnStamChange != null) OnStamChange();
    }
    /// <summary>
    /// Nothing in this class raises OnDeadBoss, so other code triggers it through this method.
    /// </summary>
    public void CallOnDeadBoss()
    {
        if (OnDeadBoss != null) OnDeadBoss();
    }
    #endregion

    #region Getters / Setters
    public int GetArmor()
    {
        return m_armor;
    }
    public string GetWeapon()
    {
        return itemInHand;
    }   // get item in hand
    public int GetLife()
    {
        return life;
    }
    public int GetLifeMax()
    {
        return lifeMax;
    }
    public int GetLifeMaxWithBuffer()
    {
        // Sums the buff values of life slots 0, 1 and 2, treating empty slots as 0. For example,
        // with a +50 buff in one slot and the others empty, the cap is 200 + 50 = 250.
        return lifeMax + GetBufferBuffLive(0) + GetBufferBuffLive(1) + GetBufferBuffLive(2);
    }
    public float GetHealthRatio()
    {
        // Health as a fraction of the buffed cap. For example, 125 of 250 gives 0.5.
        return (float)life / (float)(GetLifeMaxWithBuffer());
    }
    public int GetStaminaPlayer()
    {
        return stamina;
    }
    public int GetStaminaMax()
    {
        return staminaMax;
    }
    public int GetStaminaMaxWithBuffer()
    {
        // Only stamina slot 0 exists, so the cap is 250 plus that buff, or 250 when the slot is
        // empty.
        return staminaMax + GetBufferBuffStamina(0);
    }
    public float GetStaminaRatio()
    {
        return (float)stamina / (float)(GetStaminaMaxWithBuffer());
    }
    public int GetStaminaConsume(Skills _indexSkill)
    {
        // The first effect's value is truncated before subtraction. For example, a value of 3.7
        // makes the cost 15 − 3 = 12. The index must point at a skill that has a first effect.
        return staminaConsume - (int)(m_skills[(int)_indexSkill].GetFirstEffect().GetValueEffet());
    }
    public SkillsPlayer GetSkills(int _index) // get m_skills
    {
        return m_skills[_index];
    }
    public SkillsPlayer[] GetAllSkills() // get m_skills
    {
        return m_skills;
    }
    public SkillsPlayer GetSpecialSkillPlayer() // get m_skills
    {
        return m_skills[m_skills.Length - 1];
    }
    public bool GetDeath()
    {
        return m_isDead;
    }
    public int GetStrengh()
    {
        return m_strengh;
    }
    public int GetWeight()
    {
        return m_weight;
    }
    public float GetWeightRatio()
    {
        // Current carried weight over the strength cap. For example, 2250 / 4500 gives 0.5.
        return (float)m_weight / m_strengh;
    }
    public int GetIdSlotSelected()
    {
        return idSlotSelected;
    }


    // *** Setters *** //
    public void AddArmor(uint _armor)
    {
        // The unsigned amount is cast to int before adding, and no bounds are applied.
        m_armor += (int)_armor;
    }
    public void RemoveArmor(uint _armor)
    {
        m_armor -= (int)_armor;
    }
    public void AddWeight(uint _weightItem)
    {
        m_weight += (int)_weightItem;
    }
    public void RemoveWeight(uint _weightItem)
    {
        m_weight -= (int)_weightItem;
    }
    public void ResetWeight()
    {
        m_weight = 0;
    }
    /// <summary>
    /// Only the sign of the argument counts: negative steps back one slot, positive steps forward,
    /// and zero does nothing. Both directions wrap. With a 6-slot hotbar (maxSlot 5), stepping back
    /// from 0 gives 5 and stepping forward from 5 gives 0. From the unselected -1, back gives 5 and
    /// forward gives 0.
    /// </summary>
    public void SetIdSlot(int _idSlot)
    {
        int maxSlot = gameObject.GetComponent<PlayerInventory>().inventorySystem.GetSizeHotBar() - 1;
        if (_idSlot < 0)
        {
            if (idSlotSelected > 0)
            {
                idSlotSelected--;
            }
            else
            {
                idSlotSelected = maxSlot;
            }
        }
        else if (_idSlot > 0)
        {
            if (idSlotSelected < maxSlot)
            {
                idSlotSelected++;
            }
            else
            {
                idSlotSelected = 0;
            }
        }
    }
    /// <summary>
    /// Only routes through the server Command, so the name reaches all clients through the SyncVar.
    /// </summary>
    public void SetWeapon(string _weapon) // set weapon
    {
        cmdChangeWithItemSelected(_weapon);
    }


    // *** Damage *** //
    public void TakeDamage(int _amount, GameObject _target)
    {
        // Armor and parry are whole percentages of the original amount, computed with integer
        // division. For example, 100 damage with 20 armor gives 100 − 20 = 80. Blocking with a
        // parry of 3 plus a Block effect of 0 then gives 80 − 3 = 77.
        int damage = _amount;
        GetComponent<PlayerController>().PlayHurtSound();

        // Joueur damagé en fonction de m_armor (pourcentage)
        damage -= _amount * GetArmor() / 100;


        // Si le bouclier est actif on réduit avec le parade (Pourcentage)
        if (GetComponent<PlayerController>().IsBlocking())
        {
            // Every blocked hit grants 5 Block experience before the reduction is computed, so the
            // block effect value read next may already reflect a level gained.
            GetSkills((int)Skills.Block).SetExp(5);
            damage -= _amount * (m_paradeValue + (int)GetSkills((int)Skills.Block).GetSecondEffect().GetValueEffet()) / 100;
        }

        // The server clamps the final amount to at least zero before applying it.
        CmdCallOnDamage(damage);
    }
    #endregion

    #region Mort || Respawn
    /// <summary>
    /// Asks the server to flag this player dead, then closes any open chest, inventory, crafting
    /// table, building mode or radial menu on the local controller.
    /// </summary>
    void Death()
    {
        // Set as death
        CmdDeath(netId);
        // Player controller reference
        PlayerController controller = GetComponent<PlayerController>();

        // Close all UI if we're dead
        if (controller.isInChest)
        {
            controller.CloseInventory();
        }
        if (GetComponent<Builder>().buildingMode)
        {
            GetComponent<Builder>().buildingMode = false;
        }
        if (controller.isInBuilding)
        {
            UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<RadialMenu>().Close();
        }
        if (InventoryManager.Instance.isInCraftingTable)
        {
            controller.CloseInventory();
        }
        if (controller.isInInventory)
        {
            controller.CloseInventory();
        }
    }

    /// <summary>
    /// Callable without authority. It finds the player by netId in the server's spawned table, sets
    /// its synced death flag, and tells every client.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdDeath(uint _netID)
    {
        NetworkServer.spawned[_netID].GetComponent<PlayerHability>().m_isDead = true;
        RpcDeath(_netID);
    }

    /// <summary>
    /// Every client receives this, but only the one whose UIManager player has this netId shows the
    /// respawn screen.
    /// </summary>
    [ClientRpc]
    void RpcDeath(uint _netID)
    {
        if (UIManager._instance.player.GetComponent<NetworkIdentity>().netId == _netID)
        {
            UIManager._instance.GetComponent<RespawnManager>().OnPlayerDeath();
        }
    }

    /// <summary>
    /// Callable from the respawn UI or OnStartClient. The server then restores health and clears
    /// the death flag.
    /// </summary>
    public void Respawn()
    {
        CmdRespawn(netId);
    }

    [Command]
    void CmdRespawn(uint _netID)
    {
        // The target is refilled to this instance's unbuffed maxima, 200 health and 250 stamina by
        // default. The death flag is cleared only after the RPC is queued.
        NetworkServer.spawned[_netID].GetComponent<PlayerHability>().life = lifeMax;
        NetworkServer.spawned[_netID].GetComponent<PlayerHability>().stamina = staminaMax;
        RpcRespawn(_netID);
        NetworkServer.spawned[_netID].GetComponent<PlayerHability>().m_isDead = false;
    }

    /// <summary>
    /// Only the client whose UIManager player matches the netId moves this object to the respawn
    /// point and waits to refresh the bars.
    /// </summary>
    [ClientRpc]
    void RpcRespawn(uint _netID)
    {
        if (UIManager._instance.player.GetComponent<NetworkIdentity>().netId == _netID)
        {
            transform.position = m_pointRespawn.position;
            // Start coroutine to update UI status on spawn
            StartCoroutine(UpdateUIOnRespawnCoroutine());
        }
    }
    /// <summary>
    /// Waits at least one frame, then keeps waiting while health and stamina both differ from their
    /// maxima. It stops as soon as either is full, then raises both events so the bars show the
    /// refilled values.
    /// </summary>
    private IEnumerator UpdateUIOnRespawnCoroutine()
    {
        do
        {
            yield return null;
        } while (lifeMax != life && staminaMax != stamina);

        CallStamChange();
        CallOnDamage();
    }
    #endregion

    #region Point de respawn

    /// <summary>
    /// Replaces the respawn target used by RpcRespawn. It does not move the player.
    /// </summary>
    public void SetPointRespawnPlayer (Transform _respawn)
    {
        m_pointRespawn = _respawn;
    }
    #endregion

    #region Bonus Debuff Stamina
    /// <summary>
    /// Whole seconds left on the stamina buff: its duration minus truncated elapsed time. For
    /// example, 60 − 15.8 gives 45. The slot must be occupied.
    /// </summary>
    public int GetBufferTimerStamina(int _indexBuffer) // get Time game to max time in ability
    {
        return BufferItemStamina[_indexBuffer].timerBuff - (int)timerBufferStamina[_indexBuffer];
    }    // Return maxBuff - Buffer
    public int GetBufferBuffStamina(int _indexBuffer)
    {
        if (BufferItemStamina[_indexBuffer] != null)
        {
            return BufferItemStamina[_indexBuffer].buff;
        }
        return 0;
    }
    public int GetNumberBuffersActifStamina()
    {
        return bufferActifStamina;
    }
    public int GetNumberMaxOfBufferStamina()
    {
        return bufferMaxStamina;
    }
    public Item GetOneBufferStamina(int _indexBuffer)
    {
        return BufferItemStamina[_indexBuffer];
    }
    public Item[] GetAllBufferStamina()
    {
        return BufferItemStamina;
    }
    /// <summary>
    /// A buff is ignored when the slot is full or an item with the same itemName is already active.
    /// Unlike SetBufferLife, this does not consume a hotbar item.
    /// </summary>
    public void SetBufferStamina(Item _item)
    {
        if (GetNumberBuffersActifStamina() < GetNumberMaxOfBufferStamina())
        {
            for (int i = 0; i < GetNumberMaxOfBufferStamina(); i++)
            {
                if (BufferItemStamina[i] != null && BufferItemStamina[i].itemName == _item.itemName)
                    return;
            }
            // The count rises first, so the free slot must have an index below the new count to be
            // filled.
            bufferActifStamina++;
            for (int i = 0; i < GetNumberMaxOfBufferStamina(); i++)
            {
                if (BufferItemStamina[i] == null && i < GetNumberBuffersActifStamina())
                {
                    BufferItemStamina[i] = _item;
                }
            }
            CallStamChange();
        }
    }
    #endregion

    #region Stamina Consume
    /// <summary>
    /// Any spend resets the regen timer, so regen restarts its 1.5-second wait.
    /// </summary>
    public void PlayerConsumeStaminaHitting(Skills _enumSkill)
    {
        stamina -= GetStaminaConsume(_enumSkill);
        timerStaminaRegen = 0;
        CallStamChange();
    }
    /// <summary>
    /// Meant to be called every frame while running. It charges and grants 5 Run experience only
    /// when timerStaminaRun is exactly 0. The timer then counts past staminaTimeRun (1 s) and
    /// resets to 0, so the next call charges again. This gives about one charge per second of
    /// running.
    /// </summary>
    public void PlayerConsumeStaminaRunning()
    {
        if (timerStaminaRun == 0)
        {
            stamina -= GetStaminaConsume(Skills.Run);

            int previousLvl = GetSkills((int)Skills.Run).GetLevel();
            GetSkills((int)Skills.Run).SetExp(5);
            int newLvl = GetSkills((int)Skills.Run).GetLevel();
            if (previousLvl < newLvl)
            {
                // A level gained from this experience is queued on the skill pop-up with the skill
                // name and new level.
                skillPopUp.AddToMainList(GetSkills((int)Skills.Run).GetName(), newLvl);
            }
        }
        timerStaminaRegen = 0;
        timerStaminaRun += Time.deltaTime;
        if (timerStaminaRun > staminaTimeRun)
        {
            timerStaminaRun = 0;
        }

        CallStamChange();
    }
    /// <summary>
    /// Each jump charges the Jump cost, resets the regen timer and grants 5 Jump experience, with a
    /// pop-up if the level rises.
    /// </summary>
    public void PlayerConsumeStaminaJumping()
    {
        stamina -= GetStaminaConsume(Skills.Jump);
        timerStaminaRegen = 0;

        int previousLvl = GetSkills((int)Skills.Jump).GetLevel();
        GetSkills((int)Skills.Jump).SetExp(5);
        int newLvl = GetSkills((int)Skills.Jump).GetLevel();
        if (previousLvl < newLvl)
        {
            skillPopUp.AddToMainList(GetSkills((int)Skills.Jump).GetName(), newLvl);
        }

        CallStamChange();
    }
    /// <summary>
    /// Adds staminaRegen each time the timer reaches staminaTimeRegen, then clamps to the buffed
    /// cap. For example, 245 + 10 becomes 250.
    /// </summary>
    private void PlayerRegenStamina()
    {
        // Timer regen stamina
        timerStaminaRegen += Time.deltaTime;
        if (timerStaminaRegen >= staminaTimeRegen)
        {
            stamina += staminaRegen;
            timerStaminaRegen = 0;

            if (stamina >= GetStaminaMaxWithBuffer())
            {
                stamina = GetStaminaMaxWithBuffer();
            }

            CallStamChange();
        }
    }
    /// <summary>
    /// When the buff's duration has elapsed, it frees the slot and clamps stamina down to the
    /// lowered cap, so 300 drops to 250 once a +50 buff ends.
    /// </summary>
    private void BufferTimeStamina(int _indexBuffer)
    {
        timerBufferStamina[_indexBuffer] += Time.deltaTime;
        if (timerBufferStamina[_indexBuffer] >= BufferItemStamina[_indexBuffer].timerBuff)
        {
            BufferItemStamina[_indexBuffer] = null;
            timerBufferStamina[_indexBuffer] = 0;
            if (stamina > GetStaminaMaxWithBuffer())
            {
                stamina = GetStaminaMaxWithBuffer();
            }
            CallStamChange();
            bufferActifStamina--;
        }
    }
    #endregion

    #region Manger
    /// <summary>
    /// Takes one from the stack in the selected inventory slot. A stack of 1 is cleared, and a
    /// larger stack is rewritten with the itemInHand item and one less. This needs a valid
    /// idSlotSelected and an itemInHand that is a key in the item dictionary.
    /// </summary>
    public void ConsumeItemToRegen()
    {
        InventorySlot currentSlot = gameObject.GetComponent<PlayerInventory>().inventorySystem.InventorySlots[idSlotSelected];
        if (currentSlot.StackSize == 1)
        {
            currentSlot.ClearSlot();
            gameObject.GetComponent<PlayerInventory>().UpdateHotbarUI(currentSlot);
        }
        else
        {
            currentSlot.UpdateInventorySlot(ScriptableDictionnary.Instance.itemDictionnary[itemInHand], currentSlot.StackSize - 1);
            gameObject.GetComponent<PlayerInventory>().UpdateHotbarUI(currentSlot);
        }
    }
    #endregion

    #region Item Life regen
    /// <summary>
    /// Whole seconds left on a life buff, computed like GetBufferTimerStamina. The slot must be
    /// occupied.
    /// </summary>
    public int GetBufferTimerLife(int _indexBuffer) // get Time game to max time in ability
    {
        return BufferItemLife[_indexBuffer].timerBuff - (int)timerBufferLife[_indexBuffer];
    }    // Return maxBuff - Buffer
    public int GetBufferBuffLive(int _indexBuffer)
    {
        if (BufferItemLife[_indexBuffer] != null)
        {
            return BufferItemLife[_indexBuffer].buff;
        }
        return 0;
    }
    public int GetNumberBuffersActifLife()
    {
        return bufferActifLife;
    }
    public int GetNumberMaxOfBufferLife()
    {
        return bufferMaxLife;
    }
    public Item GetOneBufferLife(int _indexBuffer)
    {
        return BufferItemLife[_indexBuffer];
    }
    public Item[] GetAllBufferLife()
    {
        return BufferItemLife;
    }
    /// <summary>
    /// Rejected when all three slots are full or the same itemName is already active. In that case
    /// no item is consumed.
    /// </summary>
    public void SetBufferLife(Item _item) // appelé depuis ItemPotion
    {
        if (GetNumberBuffersActifLife() < GetNumberMaxOfBufferLife())
        {
            for (int i = 0; i < GetNumberMaxOfBufferLife(); i++)
            {
                if (BufferItemLife[i] != null && BufferItemLife[i].itemName == _item.itemName)
                    return;
            }
            bufferActifLife++;
            // Puts the item in the first empty slot below the new count, then stops. For example,
            // with slot 1 active and slot 0 expired, the count goes 1 → 2 and the item lands in
            // slot 0.
            for (int i = 0; i < GetNumberMaxOfBufferLife(); i++)
            {
                if (BufferItemLife[i] == null && i < GetNumberBuffersActifLife())
                {
                    BufferItemLife[i] = _item;
                    break;
                }
            }
            // One item is removed from the hotbar only after the buff has been placed.
            ConsumeItemToRegen();
        }
    }
    /// <summary>
    /// Every 3 seconds per slot, the slot's amountByTic and the current buffed cap are sent to the
    /// server, and each client heals and clamps to that cap.
    /// </summary>
    private void RegenLife(int _indexBuffer)
    {
        // Timer regen life
        timerLifeRegen[_indexBuffer] += Time.deltaTime;
        if (timerLifeRegen[_indexBuffer] >= 3f)
        {
            CmdRegenLife(BufferItemLife[_indexBuffer].amountByTic, GetLifeMaxWithBuffer());
            timerLifeRegen[_indexBuffer] = 0;
        }
    }

    private void BufferTimeLife(int _indexBuffer)
    {
        timerBufferLife[_indexBuffer] += Time.deltaTime;
        if (timerBufferLife[_indexBuffer] >= BufferItemLife[_indexBuffer].timerBuff)
        {
            BufferItemLife[_indexBuffer] = null;
            timerBufferLife[_indexBuffer] = 0;
            timerLifeRegen[_indexBuffer] = 0;
            // The new cap, computed after the slot is freed, is sent so every client can trim
            // health above it. For example, 240 health becomes 200 once a +50 buff ends.
            CmdBufferTimeLife(GetLifeMaxWithBuffer());
            bufferActifLife--;
        }
    }

    /// <summary>
    /// The cap is computed on the owning client and passed through unchanged to every client.
    /// </summary>
    [Command]
    void CmdRegenLife(int lifeRegen, int lifeMax)
    {
        RpcRegenLife(lifeRegen, lifeMax);
    }
    /// <summary>
    /// Heals this client's copy, caps it at the passed maximum, and raises OnDamaged so health bars
    /// update.
    /// </summary>
    [ClientRpc]
    void RpcRegenLife(int lifeRegen, int lifeMax)
    {
        life += lifeRegen;
        if (life > lifeMax)
        {
            life = lifeMax;
        }
        if (OnDamaged != null)
        {
            OnDamaged();
        }
    }

    /// <summary>
    /// Clamp-only overload, used when a buff expires. It lowers health to the new cap without
    /// healing.
    /// </summary>
    [Command]
    void CmdBufferTimeLife(int lifeMax)
    {
        RpcRegenLife(lifeMax);
    }
    [ClientRpc]
    void RpcRegenLife(int lifeMax)
    {
        if (life > lifeMax)
        {
            life = lifeMax;
        }
        if (OnDamaged != null)
        {
            OnDamaged();
        }
    }
    #endregion

    #region Special Skill
    /// <summary>
    /// Ignored during cooldown. Activating while already active does not restart the timer. Only
    /// the Stealth special skill sets stealthBonus.
    /// </summary>
    public void ActiveSpecialSkill()
    {
        if (!coolDownsSkill)
        {
            specialSkillActive = true;
            if (GetSpecialSkillPlayer().enumSkills == Skills.Stealth)
            {
                stealthBonus = true;
            }
        }
    }
    public bool isSpecialSkillActive() { return specialSkillActive; }
    /// <summary>
    /// Counts elapsed time. After 30 seconds it turns the skill and stealth off and starts the
    /// 10-second cooldown.
    /// </summary>
    public void TimeSpecialSkill()
    {
        timerSpecialSkill += Time.deltaTime;
        if (timerSpecialSkill >= timeSpecialSkillIsActive)
        {
            timerSpecialSkill = 0;
            specialSkillActive = false;
            stealthBonus = false;

            StartCoroutine(CoolDownSpecialSkill());
        }
    }
    /// <summary>
    /// Whole seconds remaining. For example, 12.7 seconds elapsed gives 30 − 12 = 18.
    /// </summary>
    public int GetTimeSpecialSkill()
    {
        return timeSpecialSkillIsActive - (int)timerSpecialSkill;
    }
    public bool isCoolDownSpecialSkillActive() { return coolDownsSkill; }
    /// <summary>
    /// Blocks ActiveSpecialSkill for 10 seconds, then clears the flag.
    /// </summary>
    IEnumerator CoolDownSpecialSkill()
    {
        coolDownsSkill = true;
        yield return new WaitForSeconds(10);
        coolDownsSkill = false;
    }
    public int GetHarvestBonus() { return harvestBonus; }
    public int GetAttackSpeedBonus() { return attackSpeedBonus; }
    public bool GetStealthBonus() { return stealthBonus; }
    #endregion

    #region SAVE
    void selfSave()
    {
        string playerId = null;
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
        {
            playerId = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2;
        }
        if (GameObject.Find("@NetworkManager 2"))
        {
            playerId = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress;
        }
        //idSlot, Type item
        string[] StringitemsBigInventory = new string[GetComponent<PlayerInventory>().bigInventory.InventorySlots.Count];
        //Stacksize big inventory
        string[] intitemsBigInventory = new string[GetComponent<PlayerInventory>().bigInventory.InventorySlots.Count];

        string[] StringItemsSlot = new string[GetComponent<PlayerInventory>().InventorySystem.InventorySlots.Count];
        string[] intItemsSlot = new string[GetComponent<PlayerInventory>().InventorySystem.InventorySlots.Count];
        string[] ItemsSlot = new string[GetComponent<PlayerInventory>().InventorySystem.InventorySlots.Count * 2];
        string[] ItemsBigSlot = new string[GetComponent<PlayerInventory>().bigInventory.InventorySlots.Count * 2];
        // Each slot becomes two lines: item name, then stack size. An empty slot leaves null
        // strings, which concatenate as "". For example, [Wood×5, empty] saves as "Wood\n5\n\n",
        // which splits to "Wood", "5", "", "".
        for (int i = 0; i < GetComponent<PlayerInventory>().bigInventory.InventorySlots.Count; i++)
        {
            if (GetComponent<PlayerInventory>().bigInventory.InventorySlots[i].ItemData != null)
                StringitemsBigInventory[i] = GetComponent<PlayerInventory>().bigInventory.InventorySlots[i].ItemData.name;
            if (GetComponent<PlayerInventory>().bigInventory.InventorySlots[i].StackSize != -1)
                intitemsBigInventory[i] = GetComponent<PlayerInventory>().bigInventory.InventorySlots[i].StackSize.ToString();
            ItemsBigSlot[i] = StringitemsBigInventory[i] + saveSeparator + intitemsBigInventory[i];
        }
        for (int i = 0; i < GetComponent<PlayerInventory>().InventorySystem.InventorySlots.Count; i++)
        {
            if (GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i].ItemData != null)
                StringItemsSlot[i] = GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i].ItemData.name;
            if (GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i].StackSize != -1)
                intItemsSlot[i] = GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i].StackSize.ToString();
            ItemsSlot[i] = StringItemsSlot[i] + saveSeparator + intItemsSlot[i];
        }
        // Field order is fixed, and selfload reads the fields back by these same indices 0 to 9.
        // The skin is stored as its enum name.
        string[] data =
        {
             life.ToString(),
             stamina.ToString(),
             m_armor.ToString(),
             m_isDead.ToString(),
             m_strengh.ToString(),
             m_weight.ToString(),
             gameObject.transform.position.x.ToString(),
             gameObject.transform.position.y.ToString(),
             gameObject.transform.position.z.ToString(),
             //enum = the SkinPlayerType
             gameObject.GetComponent<ChoosePlayer>().choosePlayerSkin.ToString(),
        };
        // The per-player folder is created first, because WriteAllText does not create
        // directories.
        System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/" + playerId);

        string playerData = string.Join(saveSeparator, data);
        string playerDataItemsBigInventory = string.Join(saveSeparator, ItemsBigSlot);
        string playerDataItemsSmallInventory = string.Join(saveSeparator, ItemsSlot);

        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerData.txt", playerData);
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsBig.txt", playerDataItemsBigInventory);
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsSmall.txt", playerDataItemsSmallInventory);
    }
    /// <summary>
    /// Restores the fields written by selfSave from the same folder. It returns without changing
    /// anything unless all three files exist. OnStartClient calls it before the death check, so a
    /// saved dead state leads straight to a respawn.
    /// </summary>
    public void selfload()
    {
        string playerId = null;
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
        {
            playerId = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2;
        }
        if (GameObject.Find("@NetworkManager 2"))
        {
            playerId = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress;
        }
        if (!System.IO.File.Exists(Application.persistentDataPath + "/" + playerId + "/" + "playerData.txt"))
            return;
        if (!System.IO.File.Exists(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsBig.txt"))
            return;
        if (!System.IO.File.Exists(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsSmall.txt"))
            return;

        string encodedFile = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerData.txt");
        string encodedFileBigInventory = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsBig.txt");
        string encodedFileSmallInventory = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + playerId + "/" + "playerDataItemsSmall.txt");

        // Splitting on the separator with None keeps empty entries, so empty slots keep their two
        // positions.
        string[] dataParts = encodedFile.Split(new string[] { saveSeparator }, System.StringSplitOptions.None);
        string[] dataBigInventory = encodedFileBigInventory.Split(new string[] { saveSeparator }, System.StringSplitOptions.None);
        string[] dataSmallInventory = encodedFileSmallInventory.Split(new string[] { saveSeparator }, System.StringSplitOptions.None);

        // These indices must match the order of the data array in selfSave. float.Parse and
        // ToString both use the current culture.
        life = int.Parse(dataParts[0]);
        stamina = int.Parse(dataParts[1]);
        m_armor = int.Parse(dataParts[2]);
        m_isDead = bool.Parse(dataParts[3]);
        m_strengh = int.Parse(dataParts[4]);
        m_weight = int.Parse(dataParts[5]);
        gameObject.transform.position = new Vector3(
            float.Parse(dataParts[6]),
            float.Parse(dataParts[7]),
            float.Parse(dataParts[8]));

        // Maps the saved skin enum name to its ChoosePlayer index. An unrecognised name leaves the
        // skin unchanged.
        switch (dataParts[9])
        {
            case "DOGGO":
                gameObject.GetComponent<ChoosePlayer>().SetSkinPlayer(0);
                break;
            case "RABBIT":
                gameObject.GetComponent<ChoosePlayer>().SetSkinPlayer(1);
                break;
            case "MONKEY":
                gameObject.GetComponent<ChoosePlayer>().SetSkinPlayer(2);
                break;
            case "FELINE":
                gameObject.GetComponent<ChoosePlayer>().SetSkinPlayer(3);
                break;
        }
        // Reads the lines in pairs: i is the name and i + 1 is the stack, for slot i / 2. An empty
        // name clears the slot with (null, -1). Otherwise the name must be a key in the item
        // dictionary.
        for (int i = 0; i < GetComponent<PlayerInventory>().bigInventory.InventorySlots.Count * 2; i += 2)
        {
            if (dataBigInventory[i] != "")
                GetComponent<PlayerInventory>().bigInventory.InventorySlots[i / 2].UpdateInventorySlot(ScriptableDictionnary.Instance.itemDictionnary[dataBigInventory[i]], int.Parse(dataBigInventory[i + 1]));
            else
                GetComponent<PlayerInventory>().bigInventory.InventorySlots[i / 2].UpdateInventorySlot(null, -1);
        }
        for (int i = 0; i < GetComponent<PlayerInventory>().InventorySystem.InventorySlots.Count * 2; i += 2)
        {
            if (dataSmallInventory[i] != "")
                GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i / 2].UpdateInventorySlot(ScriptableDictionnary.Instance.itemDictionnary[dataSmallInventory[i]], int.Parse(dataSmallInventory[i + 1]));
            else
                GetComponent<PlayerInventory>().InventorySystem.InventorySlots[i / 2].UpdateInventorySlot(null, -1);
        }
    }
    #endregion
}
