/*
 * Runs the local networked player. Input System callbacks store movement, jump, attack, block,
 * building, chat, pause, inventory and interaction requests, and Update applies them each frame
 * through a CharacterController, the animator and the Cinemachine free-look camera. Which handlers
 * act is decided by the current action map ("Player", "UI", "Chat") together with the flags
 * isInPause, isInInventory, isInChest, inInteraction and isInBuilding. Most open/close pairs
 * switch the map and lock or free the camera and cursor together. Server-side work goes through
 * Mirror commands: dropped bags, hand items, armor, thrown spears and the death loot chest. FMOD
 * event instances are created for the local player and replayed at the player's position.
 */
using System;
using System.Collections;
using UnityEngine;
using Cinemachine;
using UnityEngine.InputSystem;
using Mirror;
using FMODUnity;
using FMOD.Studio;
using TMPro;

public class PlayerController : NetworkBehaviour
{
    #region Private Attribute

    #region Reference Components

    /// <summary>
    /// Set in Start only when the UI manager has a player UI. Pause does nothing while this stays
    /// null.
    /// </summary>
    private PauseManager pauseMenu;

    private PlayerInventory playerInventory;
    private InventoryController inventoryController;
    private InventoryManager inventoryManager;
    public PlayerInput playerInput;

    #endregion

    /// <summary>
    /// Latest movement input, with x as strafe and z as forward. InputMove and InputMoveInventory
    /// write it; Update, the animator Velocity parameter and GetSpeedPlayer read it.
    /// </summary>
    private Vector3 m_inputMove;

    #region Move

    /// <summary>
    /// Smoothing time passed to SmoothDampAngle. Move sets it to 0.1 in normal mode and to 10 in
    /// building mode, so the body turns far more slowly while building.
    /// </summary>
    private float turnSmoothTime = 0.1f;
    /// <summary>
    /// Multiplies the Alt+scroll delta when InputScroll changes the free-look field of view.
    /// </summary>
    private float speedZoom = 4;
    /// <summary>
    /// Bounds on the minimap's x scale. The zoom inputs step the scale by 1 only while it is inside
    /// these bounds.
    /// </summary>
    [SerializeField] private float maxZoom = 4;
    [SerializeField] private float minZoom = 1;

    /// <summary>
    /// Base walking speed in units per second. Move lowers it for heavy loads and adds the running
    /// speed on top of it.
    /// </summary>
    const float m_speedPlayer = 4;
    /// <summary>
    /// Running adds this value and the Run skill's second effect to the base speed. With a skill
    /// bonus of 1, the speed is 4 + 4 + 1 = 9.
    /// </summary>
    const float m_speedRunning = 4;
    /// <summary>
    /// Crouching replaces the computed speed instead of adding to it.
    /// </summary>
    const float m_speedCrouching = 2;

    /// <summary>
    /// Main camera transform, cached in OnStartLocalPlayer. Its yaw makes movement relative to the
    /// camera, and its forward pitch aims thrown spears.
    /// </summary>
    Transform cameraMainTransform;

    /// <summary>
    /// Set from LeftShift and LeftCtrl in Update. Both can be true at once, and the animator then
    /// shows running.
    /// </summary>
    bool m_running;
    bool m_crouching;

    #endregion

    CharacterController characterController;

    /// <summary>
    /// Velocity state that SmoothDampAngle carries between frames. It must persist across Move
    /// calls for the turn to stay smooth.
    /// </summary>
    float turnSmoothVelocity;
    [SerializeField] CinemachineFreeLook freeLookCamera;



    #region Jump

    /// <summary>
    /// Added to velocity.y every frame in Update, and also used in the jump-height formula in
    /// JumpAfterDelay.
    /// </summary>
    private float gravity = -9.81f;
    [SerializeField] private Transform groundCheck;
    private float groundDistance = 0.15f;
    [SerializeField] private Transform LookAt;
    /// <summary>
    /// Used twice: InputJump writes it as a small instant upward velocity, and JumpAfterDelay uses
    /// it as the height factor.
    /// </summary>
    private float jump = 1;
    
    #endregion

    #region Slide
    /// <summary>
    /// Amount of the ground normal added to velocity on each Slide call while the slope is too
    /// steep.
    /// </summary>
    private float slopeSpeed = 0.01f;
    #endregion

    #region Masks
    [SerializeField] private LayerMask groundMask;
    [SerializeField] private LayerMask interactableMask;
    #endregion

    #region Map
    [SerializeField] private Minimap map;
    [SerializeField] private float currentZoom;
    #endregion

    #region Interactable
    public GameObject interactionText;
    #endregion

    /// <summary>
    /// Velocity that builds up across frames from gravity and jumps. Update moves the controller by
    /// it each frame, on top of Move's horizontal step.
    /// </summary>
    private Vector3 velocity;
    private bool isGrounded;
    /// <summary>
    /// True while a CoolDownAttack coroutine runs. It prevents new attacks and blocks, and
    /// InputScroll changes slots only while it is false or while blocking.
    /// </summary>
    private bool isAttackedCooldown = false;
    private Vector3 hitPointNormal;

    public bool isInInventory;

    public bool isInChest;

    private bool isInPause;
    public bool isInBuilding;

    /// <summary>
    /// The object that currently shows the interaction prompt. It is kept so its outline and hover
    /// flag can be turned off when the aim leaves it.
    /// </summary>
    private GameObject interactableObject;

    private bool isDead;

    /// <summary>
    /// Makes the death drop run once per death. It is reset to false on every frame the player is
    /// alive.
    /// </summary>
    private bool isStuffOnGround;

    [SerializeField] public GameObject playerStuffPrefab;
   

    #region Name
    /// <summary>
    /// The server sets this from CmdSetupPlayer. Mirror then runs OnNameChanged on clients so the
    /// floating name label follows the value.
    /// </summary>
    [SyncVar(hook = nameof(OnNameChanged))]
    public string username;

    /// <summary>
    /// Sizes the label background to the text: the width is 0.1 per character plus 0.2, so a
    /// 10-character name gives 1.2. The height stays at 0.25.
    /// </summary>
    private void OnNameChanged(string _old, string _new)
    {
        playerNameText.text = _new;
        textBg.transform.localScale = new Vector3(playerNameText.text.Length*0.1f + .2f, 0.25f, 1f);
    }

    public TextMeshProUGUI playerNameText;
    public GameObject floatingInfo;
    public GameObject textBg;
    #endregion

    /// <summary>
    /// Set by OpenNPC. Update turns the player toward this NPC while inInteraction is true, so it
    /// has to be assigned before that flag is raised.
    /// </summary>
    private NPC npcInteract;
    public bool inInteraction = false;

    #endregion
    /// <summary>
    /// Enables PlayerInput once this client has authority over the object, so this player's actions
    /// start delivering callbacks.
    /// </summary>
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        GetComponent<PlayerInput>().enabled = true;
    }

    #region NetworkBehaviour

    /// <summary>
    /// Runs only on the owning client. It picks a display name: the SteamLobby user name when the
    /// tagged network manager exists, otherwise "Player" plus a number from 0 to 999. It then hides
    /// its own floating label, removes the capsule collider and rigidbody so the
    /// CharacterController alone handles collisions, sends the name to the server, and creates the
    /// sound instances.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
        {
            name = FindObjectOfType<SteamLobby>().nameUser;
        }
        else
        {
            name = "Player" + UnityEngine.Random.Range(0, 1000);
        }
        floatingInfo.SetActive(false);
        playerInput = GetComponent<PlayerInput>();
        playerInput.enabled = true;
        if (GetComponent<Collider>())
        {
            Destroy(gameObject.GetComponent<CapsuleCollider>());
        }
        if (GetComponent<Rigidbody>())
        {
            Destroy(gameObject.GetComponent<Rigidbody>());
        }

        // name is the GameObject's name assigned just above. The command copies it into the synced
        // username.
        CmdSetupPlayer(name);

        net_anim = GetComponent<NetworkAnimator>();

        cameraMainTransform = Camera.main.transform;
        // Most of these instance fields are static, so all PlayerController objects in the process
        // share one instance per sound. Only the interactable instance belongs to each object.
        fmodStepInstance = SoundManager.Instance.InstanceSound(fmodStepInstance, fmodStepEvent);
        fmodAttackInstance = SoundManager.Instance.InstanceSound(fmodAttackInstance, fmodAttackEvent);
        fmodEatInstance = SoundManager.Instance.InstanceSound(fmodEatInstance, fmodEatEvent);
        fmodHurtInstance = SoundManager.Instance.InstanceSound(fmodHurtInstance, fmodHurtEvent);
        fmodChestOpenInstance = SoundManager.Instance.InstanceSound(fmodChestOpenInstance, fmodChestOpenEvent);
        fmodChestCloseInstance = SoundManager.Instance.InstanceSound(fmodChestCloseInstance, fmodChestCloseEvent);
        fmodInteractableInstance = SoundManager.Instance.InstanceSound(fmodInteractableInstance, fmodInteractableEvent);
    }

    /// <summary>
    /// Runs on the server and writes the SyncVar, which then reaches every client.
    /// </summary>
    [Command]
    private void CmdSetupPlayer(string _name)
    {
        username = _name;
    }

    /// <summary>
    /// Runs on the server, despite its lowercase name. It spawns the quest-completed effect at the
    /// player's pose, with the calling client's connection as owner.
    /// </summary>
    [Command]
    public void questCompleted()
    {
        NetworkServer.Spawn(Instantiate(VFXQuestCompleted, transform.position, transform.rotation), connectionToClient);
    }

    #endregion

    #region Slope

    /// <summary>
    /// Casts 2 units straight down. It reports sliding when the ground normal is tilted more than
    /// the controller's slopeLimit; for example, a 50° surface with a 45° limit gives true. The
    /// normal is stored in hitPointNormal for Slide, and no hit gives false.
    /// </summary>
    bool isSliding
    {
        get
        {
            RaycastHit slopeHit;
            if (Physics.Raycast(transform.position, Vector3.down, out slopeHit, 2f))
            {
                hitPointNormal = slopeHit.normal;
                return Vector3.Angle(hitPointNormal, Vector3.up) > characterController.slopeLimit;
            }
            else
            {
                return false;
            }
        }
    }
    #endregion

    #region Inputs

    /// <summary>
    /// Generated input-actions wrapper. Awake creates it before OnEnable first runs, so Enable
    /// never sees null, and it is enabled and disabled together with the component.
    /// </summary>
    InputMaster inputMaster;

    private void Awake()
    {
        inputMaster = new InputMaster();
    }

    private void OnEnable()
    {
        inputMaster.Enable();
    }

    private void OnDisable()
    {
        inputMaster.Disable();
    }
    #endregion

    #region Audio

    /// <summary>
    /// Triggers go through net_anim so they replicate to other clients. Bools and floats are set
    /// directly on the local m_anim.
    /// </summary>
    private NetworkAnimator net_anim;
    private Animator m_anim;

    #region EditorFields
    [SerializeField]
    private EventReference fmodStepEvent;
    private static EventInstance fmodStepInstance;

    [SerializeField]
    private EventReference fmodAttackEvent;
    private static EventInstance fmodAttackInstance;

    [SerializeField]
    private EventReference fmodEatEvent;
    private static EventInstance fmodEatInstance;

    [SerializeField]
    private EventReference fmodHurtEvent;
    private static EventInstance fmodHurtInstance;

    [SerializeField]
    private EventReference fmodChestOpenEvent;
    private static EventInstance fmodChestOpenInstance;

    [SerializeField]
    private EventReference fmodChestCloseEvent;
    private static EventInstance fmodChestCloseInstance;

    [SerializeField]
    private EventReference fmodInteractableEvent;
    private EventInstance fmodInteractableInstance;
    #endregion

    #region Quest
    [SerializeField] private GameObject VFXQuestCompleted;
    #endregion
    #endregion

    #region Start  

    /// <summary>
    /// Local player only. It locks the cursor, looks up the pause, inventory and crafting UI, and
    /// binds the scene's free-look camera to this player. It then reads the mouse sensitivity from
    /// the LoadingManager object and locks the camera. The camera stays still until some path calls
    /// DelockCamera.
    /// </summary>
    private void Start()
    {
        if (isLocalPlayer)
        {
            LockCursor();
            if(UIManager._instance.playerUI != null)
                pauseMenu = UIManager._instance.playerUI.GetComponent<PauseManager>();
            if (GameObject.Find("Controller") != null)
                inventoryController = GameObject.Find("Controller").GetComponent<InventoryController>();
            if (GameObject.Find("UI_Inventory") != null)
            inventoryManager = GameObject.Find("UI_Inventory").GetComponent<InventoryManager>();
            playerInventory = gameObject.GetComponent<PlayerInventory>();
            characterController = GetComponent<CharacterController>();
            playerInput = GetComponent<PlayerInput>();
            m_anim = transform.GetChild(0).GetComponentInChildren<Animator>();
            freeLookCamera = FindObjectOfType<CinemachineFreeLook>();
            freeLookCamera.LookAt = LookAt;
            freeLookCamera.Follow = gameObject.transform;
            XAxisSpeed = 250;
            YAxisSpeed = freeLookCamera.m_YAxis.m_MaxSpeed;
            Loadingmanager = GameObject.FindGameObjectWithTag("LoadingManager");
            SetSensibilityMouseXAxis(Loadingmanager.GetComponent<LoadingManager>().sensiMouse);
            LockCamera();
        }
    }
    

    #region Sensibility

    [SerializeField]
    private GameObject Loadingmanager;
    [SerializeField]
    private Cinemachine.CinemachineVirtualCamera fpsCamera;
    [SerializeField]
    private GameObject camerafps;
    private float XAxisSpeed;
    private float YAxisSpeed = 1;

    public float sensi;
    /// <summary>
    /// Stores the sensitivity and turns it into camera max speeds: x = s × 500 and y = s × 4, so
    /// 0.5 gives 250 and 2. The new speeds take effect only at the next DelockCamera.
    /// </summary>
    public void SetSensibilityMouseXAxis(float _sensibility)
    {
        sensi = _sensibility;
        XAxisSpeed = _sensibility * 500;
        YAxisSpeed = _sensibility * 4;
    }
    /// <summary>
    /// Sets both axis speeds to zero so the mouse stops rotating the free-look camera. The working
    /// speeds remain in XAxisSpeed and YAxisSpeed for DelockCamera.
    /// </summary>
    public void LockCamera()
    {
        freeLookCamera.m_XAxis.m_MaxSpeed = 0;
        freeLookCamera.m_YAxis.m_MaxSpeed = 0;
    }
    public void DelockCamera()
    {
        freeLookCamera.m_XAxis.m_MaxSpeed = XAxisSpeed;
        freeLookCamera.m_YAxis.m_MaxSpeed = YAxisSpeed;
    }
    #endregion

    public void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    public void DelockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    #endregion

    #region DebugInput
    public void InputDebugMouseCamera(InputAction.CallbackContext _context)
    {
    }

    #endregion

    #region Chat

    /// <summary>
    /// Acts only when the press starts and the player is not paused, not in the inventory or a
    /// chest, and not in building mode. Switching to the Chat map stops the gameplay actions from
    /// firing.
    /// </summary>
    public void InputOpenChat(InputAction.CallbackContext _context)
    {
        if (_context.started && !isInPause && !isInInventory && !isInChest && !GetComponent<Builder>().buildingMode)
        {
            playerInput.SwitchCurrentActionMap("Chat");
            LockCamera();
        }
    }
    /// <summary>
    /// True only when no pause menu, inventory, chest or loading screen is active.
    /// </summary>
    public bool IsNotInPauseOrInventory()
    {
        return !(isInPause || isInInventory || isInChest || LoadingManager.Instance.IsLoading);
    }
    /// <summary>
    /// Always returns to the Player map and restores the camera, whatever map was active before.
    /// </summary>
    public void InputCloseChat(InputAction.CallbackContext _context)
    {
        if (_context.started)
        {
            playerInput.SwitchCurrentActionMap("Player");
            DelockCamera();
        }
    }

    #endregion

    #region Pause

    /// <summary>
    /// From the Player map, opens the pause menu and switches to UI. From the UI map, when no NPC
    /// dialogue is open, an open inventory is closed first. Otherwise the press either calls
    /// PauseMenuOpening again when the top PAUSE menu is showing, or returns to PAUSE from a
    /// submenu. isInPause is cleared only by ResumePause.
    /// </summary>
    public void Pause(InputAction.CallbackContext _context)
    {
        if (pauseMenu != null)
        {
            if (_context.started)
            {
                if (playerInput.currentActionMap == playerInput.actions.FindActionMap("Player"))
                {
                    isInPause = true;
                    playerInput.SwitchCurrentActionMap("UI");
                    LockCamera();
                    pauseMenu.PauseMenuOpening();
                }
                else if(playerInput.currentActionMap == playerInput.actions.FindActionMap("UI") && !inInteraction)
                {
                    if (isInInventory)
                    {
                        CloseInventory();
                        return;
                    }
                    else if (pauseMenu.currentMenuState == PauseManager.Menu.PAUSE)
                        pauseMenu.PauseMenuOpening();
                    else
                        pauseMenu.SwitchMenu((int)PauseManager.Menu.PAUSE);
                }
            }
        }
    }

    /// <summary>
    /// Counterpart to opening the pause menu. It restores the Player map and camera speeds but
    /// leaves the cursor state unchanged.
    /// </summary>
    public void ResumePause()
    {
        isInPause = false;
        playerInput.SwitchCurrentActionMap("Player");
        DelockCamera();
    }

    /// <summary>
    /// On the local player's object this stops the host. On any other object it stops the client.
    /// </summary>
    public void disconnect()
    {
        if (isLocalPlayer)
            NetworkManager.singleton.StopHost();
        else
            NetworkManager.singleton.StopClient();
    }

    #endregion

    #region Inventory

    /// <summary>
    /// Toggles the inventory: the Player map opens it, and the UI map closes it unless an NPC
    /// dialogue or the pause menu is open.
    /// </summary>
    public void Inventory(InputAction.CallbackContext _context)
    {
        if (_context.started)
        {
            if (playerInput.currentActionMap == playerInput.actions.FindActionMap("Player"))
            {
                OpenInventory();
            }
            else if (playerInput.currentActionMap == playerInput.actions.FindActionMap("UI") && !inInteraction && !isInPause)
            {
                CloseInventory();
            }
        }
    }
    /// <summary>
    /// Switches to UI, frees the cursor, loads the big inventory, shows the crafting tab and stops
    /// camera rotation.
    /// </summary>
    public void OpenInventory()
    {
        isInInventory = true;
        playerInput.SwitchCurrentActionMap("UI");
        DelockCursor();
        playerInventory.GetBigInventory();
        inventoryManager.ShowCraftTab();
        LockCamera();
    }
    /// <summary>
    /// Also closes chests. When isInChest is set, it plays the chest-close sound instead of hiding
    /// the crafting tab. It then clears the chest and crafting-table flags, so the next inventory
    /// open starts in the plain state.
    /// </summary>
    public void CloseInventory()
    {
        // The tooltip is found by object name, so it is hidden only if an active object named
        // "ToolTip" exists.
        if (GameObject.Find("ToolTip"))
        {
            GameObject.Find("ToolTip").SetActive(false);
        }
        isInInventory = false;
        playerInput.SwitchCurrentActionMap("Player");
        LockCursor();
        inventoryController.CloseInventory();
        if (!isInChest)
            inventoryManager.HideCraftTab();
        else
        {
            fmodChestCloseInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
            fmodChestCloseInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
            fmodChestCloseInstance.start();
        }

        DelockCamera();
        isInChest = false;
        if(InventoryManager.Instance.isInCraftingTable) InventoryManager.Instance.isInCraftingTable = false;
    }
    #endregion
    /// <summary>
    /// Sets npcInteract before inInteraction because Update reads the NPC as soon as the flag is
    /// true. The NPC's own OnInteract runs last, after input and camera are switched.
    /// </summary>
    public void OpenNPC(NPC _npc)
    {
        playerInput.SwitchCurrentActionMap("UI");
        npcInteract = _npc;
        inInteraction = true;
        LockCamera();
        DelockCursor();
        _npc.OnInteract();
    }
    /// <summary>
    /// Returns to gameplay input. It also closes the inventory view when the dialogue left it
    /// visible.
    /// </summary>
    public void CloseNPC()
    {
        playerInput.SwitchCurrentActionMap("Player");
        inInteraction = false;
        LockCursor();
        DelockCamera(); 
        if (inventoryController.gameObject.activeSelf)
        {
            inventoryController.CloseInventory();
        }
    }
    /// <summary>
    /// Sets both isInInventory and isInChest so that the later CloseInventory call takes its
    /// chest-close path and plays the close sound.
    /// </summary>
    private void OpenChest()
    {
        isInInventory = true;
        isInChest = true;
        playerInput.SwitchCurrentActionMap("UI");
        DelockCursor();
        playerInventory.GetBigInventory();
        LockCamera();

        fmodChestOpenInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodChestOpenInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodChestOpenInstance.start();
    }

    /// <summary>
    /// Stores movement input only while the inventory is open. Outside it, InputMove handles the
    /// same value.
    /// </summary>
    public void InputMoveInventory(InputAction.CallbackContext _context)
    {
        if (isInInventory)
        {
            Vector2 vec2 = _context.ReadValue<Vector2>();
            m_inputMove = new Vector3(vec2.x, 0, vec2.y);
        }
    }

    /// <summary>
    /// Uses the first interactable hit under the screen centre and dispatches on the first
    /// component that matches, in this order: ItemObject, NPC, BossSpawner, then the parent's
    /// ChestInventory, then the parent's BuildingObjectInteraction. An item is destroyed on the
    /// server, and the pickup sound plays, only when RecolteItem returns true.
    /// </summary>
    public void InputInteraction(InputAction.CallbackContext _context)
    {
        if (isLocalPlayer && _context.performed)
        {
            GameObject item = CheckItemInteractable();
            if (item != null)
            {
                if(item.TryGetComponent<ItemObject>(out ItemObject _item))
                {
                    if (_item.RecolteItem())
                    {
                        CmdDestroyItem(_item);
                        fmodInteractableInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
                        fmodInteractableInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
                        fmodInteractableInstance.start();
                    }
                }
                else if(item.TryGetComponent<NPC>(out NPC _npc))
                {
                    OpenNPC(_npc);
                }
                else if (item.TryGetComponent<BossSpawner>(out BossSpawner _boss))
                {
                    _boss.SpawnBoss();
                }
                else if (item.transform.parent.TryGetComponent<ChestInventory>(out ChestInventory _chest))
                {
                    _chest.OpenChest();
                    OpenChest();
                }
                else if (item.transform.parent.TryGetComponent<BuildingObjectInteraction>(out BuildingObjectInteraction _door))
                {
                    // Crafting tables and beds are used through UseObject. Every other building
                    // interaction is opened with this player passed in.
                    if(item.transform.parent.GetComponent<buildingComponent>().componentType == buildingComponent.buildingComponentType.craftingTable || item.transform.parent.GetComponent<buildingComponent>().componentType == buildingComponent.buildingComponentType.bed)
                    {
                        _door.UseObject();
                    }
                    else
                    {
                        _door.OpenObject(gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server. NetworkServer.Destroy removes the networked item on every client.
    /// </summary>
    [Command] 
    private void CmdDestroyItem(ItemObject item)
    {
        NetworkServer.Destroy(item.gameObject);
    }

    /// <summary>
    /// Runs on the server: it logs the NPC name and calls OnInteract there.
    /// </summary>
    [Command]
    private void CmdInteractNPC(NPC npc)
    {
        Debug.Log("talking to npc " + npc.npcName);
        npc.OnInteract();
    }

    [SerializeField] private GameObject bagPrefab;

    /// <summary>
    /// Runs on the server. It spawns a bag one unit in front of the player and gives it a forward
    /// speed of 4 units per second, then fills in its item name and quantity. The bag is spawned
    /// with the caller as owner, and client authority is then removed so the server keeps control
    /// of it.
    /// </summary>
    [Command]
    public void CmdDropTheItem(string _itemName, int _itemSize)
    {
        // Generate a new bag near the player's feet
        Transform _t = gameObject.transform;
        GameObject bag = Instantiate(bagPrefab, _t.position + _t.forward, _t.rotation);
        bag.GetComponent<Rigidbody>().velocity = _t.forward * 4;
        bag.GetComponent<ItemObject>().SetItemDropped();
        bag.GetComponent<ItemObject>().itemName = _itemName;
        bag.GetComponent<ItemObject>().quantity = _itemSize;
        bag.GetComponent<ItemObject>().enabled = true;
        NetworkServer.Spawn(bag, connectionToClient);
        bag.GetComponent<NetworkIdentity>().RemoveClientAuthority();
        bag.GetComponent<ItemObject>().enabled = true;
    }
    /// <summary>
    /// Casts a 10-unit ray from the centre of the screen against interactableMask. It returns the
    /// object of the first entry RaycastAll gives back, or null when nothing is hit.
    /// </summary>
    private GameObject CheckItemInteractable()
    {
        RaycastHit[] hitSphere = Physics.RaycastAll(Camera.main.ScreenPointToRay(new Vector2(Camera.main.scaledPixelWidth / 2, Camera.main.scaledPixelHeight / 2)), 10f, interactableMask);

        foreach (RaycastHit hit in hitSphere)
        {
            return hit.transform.gameObject; // return the first interactable item
        }
        return null;
    }

    #region Skill
    
    /// <summary>
    /// Fires the special skill only on performed, when it is not already active and the player is
    /// not in building mode.
    /// </summary>
    public void InputSpecialSkill(InputAction.CallbackContext _context)
    {
        if (_context.performed && !gameObject.GetComponent<PlayerHability>().isSpecialSkillActive() && !GetComponent<Builder>().buildingMode)
        {
            gameObject.GetComponent<PlayerHability>().ActiveSpecialSkill();
        } 
    }

    #endregion

    #region Movement
    /// <summary>
    /// Ignored while an NPC dialogue is open. In both modes it stores the 2D input as x and z of
    /// m_inputMove.
    /// </summary>
    public void InputMove(InputAction.CallbackContext _context)
    {
        if (isLocalPlayer && !inInteraction)
        {
            if (gameObject.GetComponent<Builder>().buildingMode)
            {
                Vector2 vec = _context.ReadValue<Vector2>();

                m_inputMove = new Vector3(vec.x, 0, vec.y);
            }
            else
            {
                Vector2 vec2 = _context.ReadValue<Vector2>();

                m_inputMove = new Vector3(vec2.x, 0, vec2.y);
            }
        }

    }

    /// <summary>
    /// Needs the player on the ground, a performed press and enough stamina for a jump. It sets a
    /// small upward velocity at once and the real jump 0.2 s later. During an NPC dialogue, a jump
    /// press only clears inInteraction; it does not switch maps.
    /// </summary>
    public void InputJump(InputAction.CallbackContext _context)
    {
        if (isLocalPlayer && !inInteraction)
        {
            if (isGrounded)
            {
                if (_context.performed && GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Jump) )
                {
                    // Sets IsGrounded to false on the animator early, so the jump animation starts
                    // before the controller leaves the ground.
                    m_anim.SetBool("IsGrounded", !isGrounded);
                    Debug.Log(isGrounded);
                    velocity.y = jump;
                    StartCoroutine(JumpAfterDelay(.2f));
                }
            }
        }
        else if (inInteraction && _context.performed)
        {
            inInteraction = false;
        }
    }

    /// <summary>
    /// Jump speed is sqrt(jump × (−2 − bonus) × gravity). With no bonus this is sqrt(1 × −2 ×
    /// −9.81) ≈ 4.43. Stamina is charged only after the delay.
    /// </summary>
    IEnumerator JumpAfterDelay(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        velocity.y = Mathf.Sqrt(jump * (-2f - GetComponent<PlayerHability>().GetSkills((int)Skills.Jump).GetSecondEffect().GetValueEffet()) * gravity);
        GetComponent<PlayerHability>().PlayerConsumeStaminaJumping();
    }

    /// <summary>
    /// Finds the Minimap on first use, reads its map's x scale as the current zoom, and adds 1 when
    /// it is below maxZoom. For example, 3 goes to 4, and at 4 nothing changes.
    /// </summary>
    public void InputZoomInMap(InputAction.CallbackContext _context)
    {
        if (_context.performed)
        {
            if(map == null)
            {
                map = UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<Minimap>();
            }

            currentZoom = map.GetComponent<Minimap>().map.transform.localScale.x;
    
            if (currentZoom < maxZoom)
            {
                map.GetComponent<Minimap>().ChangeZoom(currentZoom + 1);
            }
        }
    }
    /// <summary>
    /// Mirror of zoom in: it subtracts 1 while the scale is above minZoom, so 2 goes to 1 and 1
    /// stays.
    /// </summary>
    public void InputZoomOutMap(InputAction.CallbackContext _context)
    {
        if (_context.performed)
        {
            if (map == null)
            {
                map = UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<Minimap>();
            }

            currentZoom = map.GetComponent<Minimap>().map.transform.localScale.x;

            if (currentZoom > minZoom)
            {
                map.GetComponent<Minimap>().ChangeZoom(currentZoom - 1);
            }
        }
    }
    #endregion

    #region Action
    /// <summary>
    /// Without LeftAlt held, scrolling selects a hotbar slot from the scroll y value, and only when
    /// not attacking or while blocking. If the new selection is empty or not the Hammer, it also
    /// leaves building mode. With LeftAlt held, scrolling changes the free-look field of view
    /// instead.
    /// </summary>
    public void InputScroll(InputAction.CallbackContext _context)
    {
        if (_context.performed && !Keyboard.current[Key.LeftAlt].isPressed)
        {
            if (!IsAttacking() || IsBlocking())
            {
                gameObject.GetComponent<PlayerHability>().SetIdSlot((int)_context.ReadValue<Vector2>().y);
                if ((GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()) != null 
                    && GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()).itemName != "Hammer")
                    || GetComponent<PlayerInventory>().getItemByPlayerSelection(GetComponent<PlayerHability>().GetIdSlotSelected()) == null)
                {
                    isInBuilding = false;
                    UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<RadialMenu>().Close();
                    LockCursor();
                    DelockCamera();
                }
            }
            
        }
        if (_context.performed && Keyboard.current[Key.LeftAlt].isPressed && freeLookCamera != null)
        {
            Vector2 vec2 = _context.ReadValue<Vector2>();
            // Scrolling up narrows the view. For example, y = 120, a frame time of 0.016 and
            // speedZoom 4 give 7.68 degrees, and the result is clamped to the 20–80 range.
            freeLookCamera.m_Lens.FieldOfView -= vec2.y * Time.deltaTime * speedZoom;
            if (freeLookCamera.m_Lens.FieldOfView < 20)
            {
                freeLookCamera.m_Lens.FieldOfView = 20;
            }
            else if (freeLookCamera.m_Lens.FieldOfView > 80)
            {
                freeLookCamera.m_Lens.FieldOfView = 80;
            }
        }
    }
    /// <summary>
    /// True while a CoolDownBlock coroutine runs. IsBlocking reports it, and it prevents attacks
    /// and new blocks.
    /// </summary>
    bool isBlockCooldown = false;
    /// <summary>
    /// Blocks with anything except the Hammer, outside building mode, when no block or attack
    /// cooldown is running and stamina covers the block. The cooldown is 1.2 / coef, plus 0.5 when
    /// the attack-speed special is active. A coef of 2 gives 0.6 + 0.5 = 1.1 s.
    /// </summary>
    public void InputBlock(InputAction.CallbackContext _context)
    {
        if (_context.performed && !isBlockCooldown && !isAttackedCooldown && !GetComponent<Builder>().buildingMode && !isInBuilding)
        {
            if (handItem == string.Empty || handItem != "Hammer")
            {
                if (GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Block))
                {

                    net_anim.SetTrigger("Block");
                    GetComponent<PlayerHability>().PlayerConsumeStaminaHitting(Skills.Block);
                    float _coef = 1;
                    if (GetComponent<PlayerHability>().isSpecialSkillActive() && GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.AttackSpeed)
                    {
                        _coef = GetComponent<PlayerHability>().GetHarvestBonus();
                    }

                    StartCoroutine(CoolDownBlock(1.2f / _coef + ((_coef == 1) ? 0 : .5f)));
                }
            }
        }
    }
    public bool IsBlocking()
    {
        return isBlockCooldown;
    }
    /// <summary>
    /// Holds isBlockCooldown true for the given number of seconds, then clears it.
    /// </summary>
    IEnumerator CoolDownBlock(float _time)
    {
        isBlockCooldown = true;
        yield return new WaitForSeconds(_time);
        isBlockCooldown = false;
    }
    public void InputThrow(InputAction.CallbackContext _context)
    {
    }

    #region Building
    /// <summary>
    /// Works only while the Hammer is in hand, and toggles isInBuilding. Opening shows the radial
    /// menu, activates the first-person virtual camera on child 2 with priority 11, frees the
    /// cursor and freezes the free-look camera. Closing reverses each of these steps and sets the
    /// priority to 9.
    /// </summary>
    public void InputBuilding(UnityEngine.InputSystem.InputAction.CallbackContext _context)
    {
      if (_context.performed && handItem == "Hammer")
      {
          if (!isInBuilding)
          {
              isInBuilding = true;
              UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<RadialMenu>().Open();

              fpsCamera.gameObject.SetActive(true);
              fpsCamera.gameObject.GetComponent<CinemachineVirtualCamera>().Follow = transform.GetChild(2);
              fpsCamera.gameObject.GetComponent<CinemachineVirtualCamera>().LookAt = transform.GetChild(2);
              Vector3 posCam = new Vector3(0f, 0.789f, 0.177f);
              fpsCamera.gameObject.transform.position = posCam;
              fpsCamera.gameObject.GetComponent<CinemachineVirtualCamera>().Priority = 11;
              DelockCursor();
              LockCamera();

          }
          else
          {

              isInBuilding = false;
              UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<RadialMenu>().Close();
              fpsCamera.gameObject.SetActive(false);
              fpsCamera.gameObject.GetComponent<CinemachineVirtualCamera>().Priority = 9;
              LockCursor();
              DelockCamera();

          }
      }
    }

    /// <summary>
    /// Only lowers the first-person camera's priority. It does not deactivate the camera or change
    /// isInBuilding.
    /// </summary>
    public void CloseBuildingCamera()
    {
        fpsCamera.gameObject.GetComponent<CinemachineVirtualCamera>().Priority = 9;
    }


    #endregion Building
    /// <summary>
    /// Chooses an action from the held item. Consumables play Eat with a 1.1 s cooldown, an empty
    /// hand punches, and tools swing or thrust. All of it requires no running cooldown, no building
    /// mode and no Hammer. Held items that are neither consumables nor tools start nothing here.
    /// </summary>
    public void InputAttack(InputAction.CallbackContext _context)
    {
        if (_context.performed && !isBlockCooldown && !isAttackedCooldown && !isInBuilding && !GetComponent<Builder>().buildingMode && handItem != "Hammer")
        {

            if (GetComponent<PlayerHability>().GetWeapon() != string.Empty && ScriptableDictionnary.Instance.itemDictionnary[GetComponent<PlayerHability>().GetWeapon()].isConsumable == true)
            {
                // Water is drunk when the stamina buffers are below their maximum. Every other
                // case reaches the else branch, including Water with full stamina buffers, and
                // there eating depends on the life buffers.
                if (GetComponent<PlayerHability>().GetWeapon() == "Water" && GetComponent<PlayerHability>().GetNumberBuffersActifStamina() < GetComponent<PlayerHability>().GetNumberMaxOfBufferStamina())
                {
                    net_anim.SetTrigger("Eat");
                    StartCoroutine(CoolDownAttack(1.1f));
                }
                else
                {
                    if (GetComponent<PlayerHability>().GetNumberBuffersActifLife() < GetComponent<PlayerHability>().GetNumberMaxOfBufferLife())
                    {
                        net_anim.SetTrigger("Eat");
                        StartCoroutine(CoolDownAttack(1.1f));
                    }
                }
            }
            else if (GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Fight) && GetComponent<PlayerHability>().GetWeapon() == string.Empty)
            {
                float _coef = 1;
                if (GetComponent<PlayerHability>().isSpecialSkillActive() && GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.AttackSpeed)
                {
                    _coef = GetComponent<PlayerHability>().GetHarvestBonus();
                }
                if (GetComponent<PlayerHability>().GetWeapon() == string.Empty)
                {
                    // Skips the trigger while animator layer 1 is already in the punch state, so
                    // repeated presses do not restart the animation.
                    if (!m_anim.GetCurrentAnimatorStateInfo(1).IsName("punch_player"))
                    {
                        net_anim.SetTrigger("Punch");
                        StartCoroutine(CoolDownAttack(1f / _coef + ((_coef == 1) ? 0 : .5f)));
                    }

                }
            }
            else if (GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Shoot) && GetComponent<PlayerHability>().GetWeapon() != string.Empty)
            {

                float _coef = 1;


                if (GetComponent<PlayerHability>().isSpecialSkillActive() && GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.AttackSpeed)
                {
                    _coef = GetComponent<PlayerHability>().GetHarvestBonus();
                }
                if (ScriptableDictionnary.Instance.itemDictionnary[GetComponent<PlayerHability>().GetWeapon()].isTool)
                {
                    if( ScriptableDictionnary.Instance.itemDictionnary[GetComponent<PlayerHability>().GetWeapon()].id == "T_5")
                    {
                        net_anim.SetTrigger("FightSpear");
                        // The expression ((coef == 1) ? 0 : 1f) / 2 adds 0 or 0.5. With coef 1.5
                        // the spear cooldown is 1.0 + 0.5 = 1.5 s.
                        StartCoroutine(CoolDownAttack(1.5f / _coef + ((_coef == 1) ? 0 : 1f)/2));
                    }
                    else
                    {
                        if (!m_anim.GetCurrentAnimatorStateInfo(1).IsName("fight_player"))
                        {
                            net_anim.SetTrigger("Fight");
                            StartCoroutine(CoolDownAttack(1f / _coef + ((_coef == 1) ? 0 : .5f)));
                        }
                    }
           
                }
            }
        }
    }

    public bool IsAttacking()
    {
        return isAttackedCooldown;
    }

    /// <summary>
    /// Holds isAttackedCooldown true for the given number of seconds, then clears it.
    /// </summary>
    IEnumerator CoolDownAttack(float _time)
    {
        isAttackedCooldown = true;
        yield return new WaitForSeconds(_time);
        isAttackedCooldown = false;
    }


    #endregion

    /// <summary>
    /// Turns the floating label toward the main camera on every player object. The rest runs only
    /// for the local player, in this order: first-person camera state, facing the NPC, hand and
    /// armor sync, animator, ground and gravity movement, death drop, run and crouch keys, then the
    /// interaction prompt.
    /// </summary>
    void Update()
    {
        floatingInfo.transform.rotation = Camera.main.transform.rotation;
        if (isLocalPlayer )
        {
            // The first-person camera script runs in builder mode. It is disabled and its camera
            // hidden once builder mode ends, unless the building menu is still open.
            if (GetComponent<Builder>().buildingMode)
            {
                
                fpsCamera.GetComponent<camerafpsScript>().enabled = true;
            }
            else if (!GetComponent<Builder>().buildingMode && fpsCamera.GetComponent<camerafpsScript>().enabled == true && !isInBuilding)
            {
                fpsCamera.GetComponent<camerafpsScript>().enabled = false;
                fpsCamera.gameObject.SetActive(false);
            }
           
            if (inInteraction)
            {
                // Turns toward the NPC on the flat plane by at most 360 degrees per second.
                var forward = npcInteract.transform.position - this.transform.position;
                forward.y = 0;
                var rot = Quaternion.LookRotation(forward);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, 360 * Time.deltaTime);
            }
            Hand();
            Armor();

            isDead = GetComponent<PlayerHability>().GetDeath();

            m_anim.SetBool("Death", isDead);
            
            // Normalized magnitude makes Velocity 1 for any non-zero input and 0 when idle.
            m_anim.SetFloat("Velocity", m_inputMove.normalized.magnitude);
            
            m_anim.SetBool("Run", m_running);
            // The crouch parameter is updated only while not running. When both flags are set, the
            // animator shows running.
            if (!m_anim.GetBool("Run"))
            {
                m_anim.SetBool("crouch", m_crouching);
            }

            if (m_running && m_crouching)
            {
                m_anim.SetBool("Run", true);
                m_anim.SetBool("crouch", false);
            }

            isGrounded = characterController.isGrounded;
            
            m_anim.SetBool("IsGrounded", isGrounded);

            #region Movements

            Vector3 direction = new Vector3(m_inputMove.x, 0f, m_inputMove.z).normalized;

            // Input below 0.1 is ignored, and dead players do not move.
            if (direction.magnitude >= 0.1f && !isDead)
            {
                Move(direction);
            }

            // Keeps a small downward speed on the ground, so the controller stays pressed down and
            // isGrounded stays true instead of falling speed building up.
            if (isGrounded && velocity.y < 0)
            {
                velocity.y = -2f;
            }

            if (!isDead)
            {
                // Gravity is added each frame. At 60 fps that is about −0.16 per frame, and the
                // controller is then moved by the whole velocity.
                velocity.y += gravity * Time.deltaTime;

                characterController.Move(velocity * Time.deltaTime);
                isStuffOnGround = false;
            }
            else
            {
                // Drops the inventory once on death. isStuffOnGround resets only on a frame when
                // the player is alive again.
                if (isDead && !isStuffOnGround)
                {
                    DropStuffOnGround(gameObject);
                    isStuffOnGround = true;
                }
            }

            #endregion


            #region Run-Crouch

            // Shift starts running only while moving with enough stamina. Ctrl starts crouching
            // only if the Shift branch did not apply.
            if (Keyboard.current[Key.LeftShift].isPressed && direction.magnitude >= 0.1f && GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Run))
            {
                m_running = true;
            }
            else if (Keyboard.current[Key.LeftCtrl].isPressed && direction.magnitude >= 0.1f)
            {
                m_crouching = true;
            }


            // Releasing a key clears its flag. Because of the else, only Shift is cleared when
            // both keys are released in the same frame.
            if (Keyboard.current[Key.LeftShift].wasReleasedThisFrame)
            {
                m_running = false;
            }
            else if (Keyboard.current[Key.LeftCtrl].wasReleasedThisFrame)
            {
                m_crouching = false;
            }

            #endregion

            #region Check Key AnimationMove 
            // Ends running once stamina falls to the run cost or below it.
            if(GetComponent<PlayerHability>().GetStaminaPlayer() <= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Run) && m_running == true)
            {
                m_running = false;
            }

            if(direction.magnitude < 0.1f)
            {
                if(m_running || m_crouching)
                {
                    m_running = false;
                    m_crouching = false;
                }
            }
            #endregion
            #region Interaction Gameobject
            // Shows the prompt when aiming at an interactable with the inventory closed, as long
            // as it is the same object or no prompt is showing. The outline and the ItemObject
            // hover flag are set only when the prompt first appears. Each call to
            // CheckItemInteractable casts a new ray.
            if (CheckItemInteractable() != null && !isInInventory && (CheckItemInteractable() == interactableObject || !interactionText.activeSelf))
            {
                interactableObject = CheckItemInteractable();
                if(!interactionText.activeSelf)
                {
                    if(interactableObject.GetComponent<Outline>() != null)
                    {
                        interactableObject.GetComponent<ItemObject>().isHovered = true;
                        interactableObject.GetComponent<Outline>().OutlineActive = 1;
                    }
                    else if (interactableObject.GetComponentInChildren<Outline>() != null )
                    {
                        interactableObject.GetComponent<ItemObject>().isHovered = true;
                        interactableObject.GetComponentInChildren<Outline>().OutlineActive = 1;
                    }
                    interactionText.SetActive(true);
                }
            }
            else
            {
                // Hides the prompt and clears the last object's outline and hover flag once the
                // aim leaves it or the inventory opens.
                if(interactionText.activeSelf)
                {
                    if (interactableObject != null)
                   {
                        if (interactableObject.GetComponent<Outline>() != null)
                        {
                            interactableObject.GetComponent<ItemObject>().isHovered = false;
                            interactableObject.GetComponent<Outline>().OutlineActive = 0;
                        }
                        else if (interactableObject.GetComponentInChildren<Outline>() != null)
                        {
                            interactableObject.GetComponent<ItemObject>().isHovered = false;
                            interactableObject.GetComponentInChildren<Outline>().OutlineActive = 0;
                        }
                    }
                    interactionText.SetActive(false);

                }
            }
            #endregion Interaction Gameobject
        }
    }
    #region Descendants


    /// <summary>
    /// Compares the synced handItem with the weapon PlayerHability reports. On a difference it asks
    /// the server to clear the hand and then equip the new item, and it enables the hand's box
    /// collider when the hand becomes empty.
    /// </summary>
    private void Hand()
    {
        string _weaponInHand = GetComponent<PlayerHability>().GetWeapon();

        if (handItem != _weaponInHand)
        {
            if (_weaponInHand == string.Empty)
            {
                handInPlayerRig.GetComponent<BoxCollider>().enabled = true;
            }

            CmdOnHandItemChanged();
            CmdChangeHandItem(_weaponInHand);
        }
    }

    /// <summary>
    /// Runs on the server and takes the weapon from the server's own PlayerHability. _item is
    /// stored only in handItemName. Tools and consumables are spawned under the hand and given this
    /// player for AutoRoot. An empty weapon clears handItemName.
    /// </summary>
    [Command]
    private void CmdChangeHandItem(string _item)
    {
        handItem = gameObject.GetComponent<PlayerHability>().GetWeapon();
        if (handItem != string.Empty && handItem != null)
        {
            if (ScriptableDictionnary.Instance.itemDictionnary[handItem].isTool || ScriptableDictionnary.Instance.itemDictionnary[handItem].isConsumable)
            {
                // EquipItem
                handItemName = _item;
                GameObject _newObject = Instantiate(ScriptableDictionnary.Instance.itemDictionnary[handItem].prefab, handInPlayerRig.transform);
                _newObject.GetComponent<AutoRoot>().player = gameObject;
                NetworkServer.Spawn(_newObject, connectionToClient); // Get Accessor for all players
            }
        }
        // UnequipItem
        else
        {
            handItemName = null;
        }
    }

    /// <summary>
    /// Runs on the server and destroys every object held in the hand. Unity's Destroy waits until
    /// the end of the frame, so childCount stays stable during the loop.
    /// </summary>
    [Command]
    private void CmdOnHandItemChanged()
    {
        if (handInPlayerRig.transform.childCount > 0)
        {
            for (int i = 0; i < handInPlayerRig.transform.childCount; i++)
            {
                Destroy(handInPlayerRig.transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Local player only. It clears the selected hotbar slot, asks the server to spawn the spear,
    /// then fires the slot-changed event so the UI redraws that slot.
    /// </summary>
    public void ThrowSpearInServer()
    {
        if (isLocalPlayer)
        {
            gameObject.GetComponent<PlayerInventory>().inventorySystem.InventorySlots[GetComponent<PlayerHability>().GetIdSlotSelected()].ClearSlot();
            CmdThrowSpear();
            GetComponent<PlayerInventory>().inventorySystem.OnInventorySlotChanged?.Invoke(gameObject.GetComponent<PlayerInventory>().inventorySystem.InventorySlots[GetComponent<PlayerHability>().GetIdSlotSelected()]);
        }
    }

    /// <summary>
    /// Runs on the server. It spawns the thrown spear at the pose of the first object in the hand,
    /// scaled to 0.11 of the prefab, and clears the weapon. The launch velocity uses the body's
    /// flat forward with the camera's vertical aim, times 20, plus 4 up. Facing +z with a level
    /// camera, that gives (0, 4, 20).
    /// </summary>
    [Command]
    public void CmdThrowSpear()
    {
        GameObject _newSpear = Instantiate(prefabsSpearthrowed);
        _newSpear.transform.position = handInPlayerRig.transform.GetChild(0).position;
        _newSpear.transform.rotation = handInPlayerRig.transform.GetChild(0).rotation;
        _newSpear.transform.localScale = prefabsSpearthrowed.transform.localScale * 0.11f;
        GetComponent<PlayerHability>().SetWeapon(string.Empty);
        _newSpear.AddComponent<Rigidbody>().velocity = new Vector3(transform.forward.x, cameraMainTransform.forward.y, transform.forward.z) * 20 + Vector3.up * 4;
        _newSpear.GetComponent<Spear>().SetDamageTool(ScriptableDictionnary.Instance.itemDictionnary["Spear"].damage);
        _newSpear.GetComponent<Spear>().SetPlayerThrow(gameObject);
        NetworkServer.Spawn(_newSpear, connectionToClient);
        _newSpear.GetComponent<NetworkIdentity>().RemoveClientAuthority();
    }

    /// <summary>
    /// On a too-steep slope, it pushes velocity along the ground normal with the y part flipped to
    /// point downhill. Otherwise it moves horizontal velocity toward zero at 10 units per second on
    /// each axis.
    /// </summary>
    private void Slide()
    {
        if (isSliding)
        {
            velocity += new Vector3(hitPointNormal.x, -hitPointNormal.y, hitPointNormal.z) * slopeSpeed;
        }
        else
        {
            if (velocity.x < 0) velocity.x += 10 * Time.deltaTime;
            else if (velocity.x > 0) velocity.x -= 10 * Time.deltaTime;
            if (velocity.z < 0) velocity.z += 10 * Time.deltaTime;
            else if (velocity.z > 0) velocity.z -= 10 * Time.deltaTime;
        }
    }
    /// <summary>
    /// Target yaw is the input angle plus the camera's yaw; for example, input (1, 0, 0) with a
    /// camera yaw of 30 gives 90 + 30 = 120. The main camera is used normally and the first-person
    /// camera in building mode. The body turns smoothly toward that yaw, but the movement itself
    /// follows the target direction at once.
    /// </summary>
    private void Move(Vector3 direction)
    {
        float targetAngle;
        if (!gameObject.GetComponent<Builder>().buildingMode)
        {
            targetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + cameraMainTransform.eulerAngles.y;
            turnSmoothTime = 0.1f;
        }
        else
        {
            targetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + fpsCamera.transform.eulerAngles.y;
            // In building mode, the stored axis speeds are written into the first-person camera's
            // rotation as Euler angles.
            fpsCamera.transform.rotation = Quaternion.Euler(XAxisSpeed, YAxisSpeed, 0f);
            turnSmoothTime = 10f;
        }

        float angle =
           Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle,
                                 ref turnSmoothVelocity, turnSmoothTime);

        transform.rotation = Quaternion.Euler(0f, angle, 0f);


        Vector3 MoveDirection = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;

        // Set velocity at normal Speed Player
        float speed = m_speedPlayer;
        // Update speed with weight
        if(GetComponent<PlayerHability>().GetWeightRatio() >= 1 && GetComponent<PlayerHability>().GetWeightRatio() < 2)
        {
            speed = m_speedPlayer - (m_speedPlayer) * (GetComponent<PlayerHability>().GetWeightRatio() - 1); 
        }
        else if(GetComponent<PlayerHability>().GetWeightRatio() >= 2)
        {
            speed = 0;
        }
        // Check if Player is running or Crouching and Stamina not 0 and and weight ratio < 1
        if (m_running && GetComponent<PlayerHability>().GetStaminaPlayer() >= GetComponent<PlayerHability>().GetStaminaConsume(Skills.Run) && GetComponent<PlayerHability>().GetWeightRatio() < 1)
        {
            speed += m_speedRunning + GetComponent<PlayerHability>().GetSkills((int)Skills.Run).GetSecondEffect().GetValueEffet();
            // Stamina is charged on every Move call in which the running branch is taken.
            GetComponent<PlayerHability>().PlayerConsumeStaminaRunning();
        }
        else if (m_crouching && GetComponent<PlayerHability>().GetWeightRatio() < 1.5f)
        {
            speed = m_speedCrouching;
        }
      

        characterController.Move(MoveDirection.normalized * speed * Time.deltaTime);
    }

    /// <summary>
    /// Returns the speed Move would choose, but for display or other callers: running, then
    /// crouching, then the weight bands, and 0 when there is no input. For example, running with a
    /// bonus of 1 returns 9.
    /// </summary>
    public float GetSpeedPlayer()
    {
        PlayerHability ph = GetComponent<PlayerHability>();
 
        if (m_running && ph.GetStaminaPlayer() >= ph.GetStaminaConsume(Skills.Run) && ph.GetWeightRatio() < 1)
        {
            return (m_inputMove.normalized.magnitude >= 0.1f) ? m_speedRunning + ph.GetSkills((int)Skills.Run).GetSecondEffect().GetValueEffet() + m_speedPlayer : 0;
        }
        else if (m_crouching && ph.GetWeightRatio() < 1.5f)
        {
            return (m_inputMove.normalized.magnitude >= 0.1f) ? m_speedCrouching : 0;
        }
        else if (ph.GetWeightRatio() >= 1 && ph.GetWeightRatio() < 2)
        {
            return (m_inputMove.normalized.magnitude >= 0.1f) ? m_speedPlayer - (m_speedPlayer) * (GetComponent<PlayerHability>().GetWeightRatio() - 1) : 0;
        }
        else if(ph.GetWeightRatio() >= 2)
        {
            return 0;
        }
        else
        {
            return (m_inputMove.normalized.magnitude >= 0.1f) ? m_speedPlayer : 0;
        }
    }

    /// <summary>
    /// Returns the weight ratio with its sign flipped.
    /// </summary>
    public float GetSpeedPourcentageRatio()
    {
        return -GetComponent<PlayerHability>().GetWeightRatio();
    }

    /// <summary>
    /// Casts 0.2 units down and rotates the velocity into the plane of the ground hit. The adjusted
    /// vector is used only when it points downward, which keeps the player on the ground when
    /// walking downhill. Otherwise the input is returned unchanged.
    /// </summary>
    private Vector3 AdjustVelocityToSlope(Vector3 velocity)
    {
        var ray = new Ray(transform.position, Vector3.down);

        if (Physics.Raycast(ray, out RaycastHit hitInfo, 0.2f))
        {
            var adjustedVelocity = Quaternion.FromToRotation(Vector3.up, hitInfo.normal) * velocity;
            if (adjustedVelocity.y < 0)
            {
                return adjustedVelocity;
            }
        }

        return velocity;
    }

    #region HandPlayer
    /// <summary>
    /// Parent of the held item. Its objects are destroyed when the item changes, and the first one
    /// marks where a thrown spear starts.
    /// </summary>
    [SerializeField] public GameObject handInPlayerRig;
    #region Descendant aka Hands
    [SerializeField] private GameObject prefabsSpearthrowed;
    #endregion

    #region Synchro between all players
    /// <summary>
    /// Weapon name set on the server by CmdChangeHandItem. Hand compares it each frame, and attack,
    /// block and building checks test it against "Hammer".
    /// </summary>
    [SyncVar]
    public string handItem;

    [SyncVar]
    private string handItemName;

    #endregion

    #endregion

    /// <summary>
    /// One mount per armor slot. Mount i matches the inventory slot at hotbar size + i.
    /// </summary>
    [SerializeField] private GameObject[] armors;
    [SerializeField] public GameObject Hips;


    /// <summary>
    /// Compared every frame: an empty slot with a spawned piece destroys it, and a filled slot with
    /// no piece spawns one. Only whether a piece exists is checked, not which item it is.
    /// </summary>
    private void Armor()
    {
        for (int i = 0; i < armors.Length; i++)
        {
            InventorySlot slot = gameObject.GetComponent<PlayerInventory>().inventorySystem.InventorySlots[gameObject.GetComponent<PlayerInventory>().inventorySystem.GetSizeHotBar() + i];
            // Dequip Item 
            if (slot.ItemData == null)
            {
                if (armors[i].transform.childCount > 0)
                {
                    CmdArmorChild(i);
                }
            }
            // Equip Item
            if (slot.ItemData != null)
            {
                if (armors[i].transform.childCount == 0)
                {
                    CmdSetArmor(i, slot.ItemData.name);
                }
            }
        }
    }

    /// <summary>
    /// Checks the child count again on the server, so several commands arriving before the clients
    /// update still give only one piece per mount.
    /// </summary>
    [Command]
    private void CmdSetArmor(int index, string nameItem)
    {
        if (armors[index].transform.childCount <= 0)
        {

            GameObject _newArmor = Instantiate(ScriptableDictionnary.Instance.itemDictionnary[nameItem].prefab, armors[index].transform);
            _newArmor.GetComponent<AutoRootCloths>().player = gameObject;
            _newArmor.GetComponent<ArmurSetHips>().player = gameObject;
            NetworkServer.Spawn(_newArmor, connectionToClient); // Get Accessor for all players
        }
    }

    /// <summary>
    /// Runs on the server and destroys every armor piece under the given mount.
    /// </summary>
    [Command]
    private void CmdArmorChild(int _index)
    {
        if (!isServer) return;
        if (armors[_index].transform.childCount > 0)
        {

            for (int j = 0; j < armors[_index].transform.childCount; j++)
            {

                Destroy(armors[_index].transform.GetChild(j).gameObject);

            }
        }


    }
    /// <summary>
    /// Returns the mount object for the index, not the armor piece under it.
    /// </summary>
    public GameObject GetArmorEquip(int _armorIndex)
    {

        return armors[_armorIndex];

    }

    /// <summary>
    /// Server-side field. CmdSpawnChest sets it, and the later fill commands depend on it, so the
    /// spawn must be processed before them, in the order DropStuffOnGround sends them.
    /// </summary>
    GameObject chestAtDeath;


    /// <summary>
    /// Spawns the loot chest at the player's position with no owning connection.
    /// </summary>
    [Command]
    private void CmdSpawnChest()
    {
        chestAtDeath = Instantiate(playerStuffPrefab, transform.position, Quaternion.identity);
        chestAtDeath.name = "DeadPlayerLoot";
        NetworkServer.Spawn(chestAtDeath, (NetworkConnection)null);
    }

    /// <summary>
    /// Appends to three parallel lists. Index k in each list describes the same stack: name, amount
    /// and slot.
    /// </summary>
    [Command]
    private void CmdFillChestWithStuff(string _itemName, int _stackSize, int _slotId)
    {
        chestAtDeath.GetComponent<ChestInventory>().InventoryChestItemsName.Add(_itemName);
        chestAtDeath.GetComponent<ChestInventory>().InventoryChestItemsAmount.Add(_stackSize);
        chestAtDeath.GetComponent<ChestInventory>().InventoryChestSlotID.Add(_slotId);
    }

    /// <summary>
    /// Acts only when the target player belongs to the sending connection, which Mirror fills in.
    /// It then clears that player's inventories on every client.
    /// </summary>
    [Command]
    private void CmdClearInventory(GameObject _playerTarget, NetworkConnectionToClient sender = null)
    {
        if (_playerTarget.GetComponent<NetworkIdentity>().connectionToClient != sender) return;
        RpcClearInventory(_playerTarget);
    }
    /// <summary>
    /// Runs on every client and empties both the big inventory and the hotbar of the target's copy.
    /// </summary>
    [ClientRpc]
    private void RpcClearInventory(GameObject _playerTarget)
    {
        InventorySystem _tempBigInventory = _playerTarget.GetComponent<PlayerInventory>().bigInventory;
        InventorySystem _tempHotbarInventory = _playerTarget.GetComponent<PlayerInventory>().inventorySystem;

        foreach (var slot in _tempBigInventory.InventorySlots)
        {
            slot.ClearSlot();
        }
        foreach (var slot in _tempHotbarInventory.InventorySlots)
        {
            slot.ClearSlot();
        }
    }
    /// <summary>
    /// Runs on the server. It spawns one unowned bag at the player's feet for a single hotbar
    /// stack.
    /// </summary>
    [Command]
    private void CmdSpawnBagWithStuff(string _itemName, int _amount)
    {
        GameObject _bag = Instantiate(bagPrefab, transform.position, Quaternion.identity);
        _bag.GetComponent<ItemObject>().ReduceVelocity();
        _bag.GetComponent<ItemObject>().itemName = _itemName;
        _bag.GetComponent<ItemObject>().quantity = _amount;
        _bag.GetComponent<ItemObject>().SetItemDropped();
        NetworkServer.Spawn(_bag, (NetworkConnection)null);
    }
    /// <summary>
    /// Sends every big-inventory stack whose StackSize is not −1 into one loot chest; no chest is
    /// made when that inventory is empty. It spawns one bag per non-empty hotbar slot and finally
    /// clears the inventories. _player is used only for the hotbar.
    /// </summary>
    private void DropStuffOnGround(GameObject _player)
    {
        InventorySystem _tempBigInventory = gameObject.GetComponent<PlayerInventory>().bigInventory;
        InventorySystem _tempHotbarInventory = _player.GetComponent<PlayerInventory>().inventorySystem;

        if (!_tempBigInventory.isInventoryEmpty())
        {
            CmdSpawnChest();

            foreach (var slot in _tempBigInventory.InventorySlots)
            {
                if (slot.StackSize != -1)
                {
                    CmdFillChestWithStuff(slot.ItemData.name, slot.StackSize, slot.slotID);
                }
            }
        }

        foreach (var slot in _tempHotbarInventory.InventorySlots)
        {
            if (slot.ItemData != null)
            {
                CmdSpawnBagWithStuff(slot.ItemData.name, slot.StackSize);
            }
        }
        CmdClearInventory(gameObject);

    }
    /// <summary>
    /// Points both the local Animator and the NetworkAnimator at the given animator. It also
    /// refreshes the camera and NetworkAnimator references that OnStartLocalPlayer would set.
    /// </summary>
    public void SetAnimator(Animator _anim)
    {
        cameraMainTransform = Camera.main.transform;
        net_anim = GetComponent<NetworkAnimator>();
        m_anim = transform.GetChild(0).GetComponentInChildren<Animator>();

        net_anim.animator = _anim;
        m_anim = _anim;
    }
    #endregion

    #region SoundFMOD

    /// <summary>
    /// Each Play method follows the same pattern: place the shared instance at the player, apply
    /// the sound-effect volume, then start it. Starting it again from any player object restarts
    /// the same static instance.
    /// </summary>
    public void PlayStepSound()
    {
        fmodStepInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodStepInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodStepInstance.start();
    }

    public void PlayAttackSound()
    {
        fmodAttackInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodAttackInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodAttackInstance.start();
    }

    public void PlayEatSound()
    {
        fmodEatInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodEatInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodEatInstance.start();
    }

    public void PlayHurtSound()
    {
        fmodHurtInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodHurtInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodHurtInstance.start();
    }

    #endregion

}
