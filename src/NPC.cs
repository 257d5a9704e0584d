/*
 * Runs a scripted conversation for an NPC from the event flows stored in its NPCBrain. OnInteract
 * starts ReadEvent at flow 0, event 0. Each ReadEvent handles one event and then starts a fresh
 * coroutine for the next event or a jump target, so control moves by chaining coroutines rather
 * than by an explicit loop. Several fields are shared across these calls: inInteraction makes
 * Update turn the NPC toward the local player, the loops stack tracks open repeat blocks, and
 * openDialogue holds a single dialogue panel reused by consecutive Talk events. EndInteraction
 * undoes the interaction state. Start creates the loops list and the FMOD instance, which
 * OnDestroy releases.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Mirror;
using UnityEngine.InputSystem;
using FMODUnity;

public class NPC : NetworkBehaviour
    {
    [SerializeField] TextMeshProUGUI npcNameText = default;
    [SerializeField] GameObject floatingInfo = default;
    [SerializeField] GameObject textBg = default;
    [SerializeField] GameObject dialogue = default;
    [SerializeField] GameObject answerButton = default;
    [SerializeField] GameObject shop = default;
    [SerializeField] GameObject offerButton = default;
    [SerializeField] GameObject tradeItem = default;
    [SerializeField] [Space]public string npcName = default;
    [SerializeField] bool displayName = default;
    [SerializeField] bool lockRotation = default;

    [SerializeField] NPCBrain npcBrain = default;
    [SerializeField] NPCShop npcShop = default;

    /// <summary>
    /// True from OnInteract until EndInteraction; while set and lockRotation is off, Update keeps
    /// turning the NPC toward the local player.
    /// </summary>
    bool inInteraction = default;

    /// <summary>
    /// One active repeat block: eventId is the first event of the body, loopCount is the requested
    /// repetitions (0 means repeat forever), and currentLoop counts completed passes.
    /// </summary>
    public class Loop
    {
        public int eventId = default;
        public int loopCount = default;
        public int currentLoop = default;
    }

    /// <summary>
    /// Used as a stack of nested loops: ExecuteLoop always works on the last entry, which belongs
    /// to the innermost DefineLoop still open.
    /// </summary>
    List<Loop> loops = default;
    /// <summary>
    /// The dialogue panel currently shown, or null. Talk reuses it, while Wait, Shop and
    /// EndInteraction destroy it.
    /// </summary>
    GameObject openDialogue = default;

    [SerializeField] EventReference fmodDialogueEvent;
    /// <summary>
    /// Created once in Start and restarted for each Talk event by PlaySoundDialogue.
    /// </summary>
    FMOD.Studio.EventInstance fmodDialogueInstance;

    [SerializeField] private Animator m_anim;

    void Start()
    {
        if(floatingInfo != null)
        {
            npcNameText.text = npcName;
            // The background width grows with the name length, so a five-letter name gives an x
            // scale of 5 * 0.1 + 0.2 = 0.7.
            textBg.transform.localScale = new Vector3(npcNameText.text.Length * 0.1f + 0.2f, 0.25f, 1);
        }

        // ReadEvent dereferences npcBrain without a null check, so an NPC with no brain gets its
        // collider turned off here.
        if (npcBrain == null)
        {
            GetComponent<Collider>().enabled = false;
        }

        inInteraction = false;
        loops = new List<Loop>();
        openDialogue = null;

        fmodDialogueInstance = SoundManager.Instance.InstanceSound(fmodDialogueInstance, fmodDialogueEvent);
    }

    void Update()
    {
        if (floatingInfo != null)
        {
            floatingInfo.SetActive(displayName);
            // Copying the camera rotation makes the name label face the camera every frame.
            floatingInfo.transform.rotation = Camera.main.transform.rotation;
        }

        if (inInteraction && !lockRotation)
        {
            Vector3 direction = NetworkClient.localPlayer.transform.position - transform.position;
            // Flattening y restricts the turn to yaw, so the NPC does not tilt up or down toward a
            // taller or lower player.
            direction.y = 0;
            Quaternion look = Quaternion.LookRotation(direction);
            // Turns at up to 360 degrees per second, so a half turn takes about 0.5 s instead of
            // snapping.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, look, 360 * Time.deltaTime);
        }
    }

    public void OnInteract()
    {
        // Only named NPCs without a Boss component play the talking animation. EndInteraction uses
        // the same test to switch it off again.
        if(displayName == true && gameObject.GetComponent<Boss>() == null)
        {
            m_anim.SetBool("isTalking", true);
        }
        inInteraction = true;
        // The collider is off during the conversation and is turned back on by EndInteraction.
        GetComponent<Collider>().enabled = false;
        StartCoroutine(ReadEvent(0, 0));
    }

    IEnumerator ReadEvent(int flowId, int eventId)
    {
        // Both bounds checks end the interaction cleanly when a GoTo, If or answer points past the
        // data.
        if (flowId > npcBrain.eventsFlows.Count - 1)
        {
            Debug.LogWarning(string.Format("Trying to access events flow {0} but it does not exist. Aborting interaction.", flowId));
            EndInteraction();
            yield break;
        }

        if(eventId > npcBrain.eventsFlows[flowId].events.Count - 1)
        {
            Debug.LogWarning(string.Format("Trying to access event {0} of events flow {1} but it does not exist. Aborting interaction.", eventId, flowId));
            EndInteraction();
            yield break;
        }

        NPCBrain.Event _event = npcBrain.eventsFlows[flowId].events[eventId];

        Debug.Log(string.Format("{0}, {1}, {2}", flowId, eventId, _event.eventType));

        switch (_event.eventType)
        {
            case NPCBrain.EventType.End:
                EndInteraction();
                yield break;

            case NPCBrain.EventType.GoTo:
                // The jump runs as a new coroutine, and this one stops so it does not also fall
                // through to eventId + 1.
                StartCoroutine(ReadEvent(_event.goTo.eventsFlowId, _event.goTo.eventId));
                yield break;

            case NPCBrain.EventType.DefineLoop:
                bool foundExecuteLoop = false;
                int loopNestingLevel = 0;
                // Scans forward for the matching ExecuteLoop and counts nested DefineLoops. For
                // the events DefineLoop(0), DefineLoop(1), Talk(2), ExecuteLoop(3), ExecuteLoop(4)
                // read from 0, nesting becomes 1 at index 1, drops back to 0 at index 3, and index
                // 4 is the match.
                for (int i = eventId + 1; i < npcBrain.eventsFlows[flowId].events.Count; i++)
                {
                    NPCBrain.Event e = npcBrain.eventsFlows[flowId].events[i];
                    if (e.eventType == NPCBrain.EventType.DefineLoop)
                    {
                        loopNestingLevel++;
                    }
                    else if (e.eventType == NPCBrain.EventType.ExecuteLoop)
                    {
                        if (loopNestingLevel == 0)
                        {
                            foundExecuteLoop = true;
                            break;
                        }

                        loopNestingLevel--;
                    }
                }
                if (!foundExecuteLoop)
                {
                    Debug.LogWarning("Trying to create a loop with no closing 'execute loop' event. Ignoring 'define loop' event.");
                    break;
                }
                Loop loop = new Loop();
                // Only the event index is stored. ExecuteLoop jumps back using its own flowId, so
                // a loop must start and end in the same flow.
                loop.eventId = eventId + 1;
                loop.loopCount = _event.defineLoop.count;
                loop.currentLoop = 0;
                loops.Add(loop);
                break;

            case NPCBrain.EventType.ExecuteLoop:
                if (loops.Count > 0)
                {
                    Loop currentLoop = loops[loops.Count - 1];
                    // A count of 0 jumps back every time and never pops the loop, so the block
                    // repeats until something inside it jumps out or ends the interaction.
                    if(currentLoop.loopCount == 0)
                    {
                        StartCoroutine(ReadEvent(flowId, currentLoop.eventId));
                        yield break;
                    }
                    currentLoop.currentLoop++;
                    // With loopCount 3, the passes bring currentLoop to 1 and then 2, which jump
                    // back, and at 3 the loop is popped and falls through. The body runs three
                    // times.
                    if (currentLoop.currentLoop < currentLoop.loopCount)
                    {
                        StartCoroutine(ReadEvent(flowId, currentLoop.eventId));
                        yield break;
                    }
                    loops.Remove(currentLoop);
                }
                else
                {
                    Debug.LogWarning("There's no loop running. Ignoring 'execute loop' event.");
                }
                break;

            case NPCBrain.EventType.If:
                // The condition string is resolved as a type name in this assembly. Its static
                // Condition method is called with the parameters as its only argument and must
                // return a bool.
                System.Type classType = Assembly.GetExecutingAssembly().GetType(_event._if.condition);
                if (classType == null)
                {
                    Debug.LogWarning("Can't find condition '" + _event._if.condition + "'. Ignoring 'if' event.");
                    break;
                }
                bool condition = (bool)classType.GetMethod("Condition").Invoke(null, new object[] { _event._if.parameters });
                // True jumps to _if.eventId in the same flow. False continues with the next event.
                if(condition)
                {
                    StartCoroutine(ReadEvent(flowId, _event._if.eventId));
                    yield break;
                }
                break;

            case NPCBrain.EventType.Wait:
                RemoveOpenDialogue();
                yield return new WaitForSeconds(_event.wait.duration);
                break;

            case NPCBrain.EventType.Talk:
                PlaySoundDialogue();
                yield return StartCoroutine(PlayDialogueText(_event.talk.text, _event.talk.waitForInput));
                break;

            case NPCBrain.EventType.Question:
                // The answer buttons are parented under openDialogue, which only a preceding Talk
                // event creates.
                if(eventId > 0 && npcBrain.eventsFlows[flowId].events[eventId - 1].eventType == NPCBrain.EventType.Talk)
                {
                    yield return StartCoroutine(Question(_event.question.answers, flowId));
                    // A clicked answer has already started ReadEvent at its target, so this
                    // coroutine must not also advance.
                    yield break;
                }
                else
                {
                    Debug.LogWarning("Trying to ask a question with no preceeding 'talk' event. Ignoring 'question' event.");
                }
                break;

            case NPCBrain.EventType.Shop:
                if (npcShop != null)
                {
                    RemoveOpenDialogue();
                    yield return StartCoroutine(Shop());
                }
                else
                {
                    Debug.LogWarning("NPC has no NPCShop assigned. Ignoring 'shop' event.");
                }
                break;

            case NPCBrain.EventType.GiveItem:
                // GiveItem always places the item in the hotbar. The shop instead picks hotbar or
                // backpack by item kind.
                NetworkClient.localPlayer.gameObject.GetComponent<PlayerInventory>().AddItemToHotbar(_event.giveItem.item, _event.giveItem.amount);
                break;

            case NPCBrain.EventType.TakeItem:
                NetworkClient.localPlayer.gameObject.GetComponent<PlayerInventory>().RemoveItem(_event.takeItem.item, _event.takeItem.amount);
                break;

            case NPCBrain.EventType.GiveQuest:
                QuestManager.GiveQuest(_event.giveQuest.quest,0,false);
                break;

            case NPCBrain.EventType.AdvanceQuest:
                QuestManager.AdvanceQuest(_event.advanceQuest.quest);
                break;

            case NPCBrain.EventType.SpawnBoss:
                BossSpawner bossSpawner = FindObjectOfType<BossSpawner>();
                bossSpawner.SpawnBoss();
                break;

            case NPCBrain.EventType.DestroyNPC:
                // Unity defers Destroy until later in the frame, so EndInteraction below can still
                // reach this object's components.
                Destroy(gameObject);
                EndInteraction();
                yield break;

            default:
                break;
        }

        // Events that fall through the switch continue in order, and after the last event of the
        // flow the interaction ends.
        if(eventId < npcBrain.eventsFlows[flowId].events.Count - 1)
        {
            StartCoroutine(ReadEvent(flowId, eventId + 1));
        }
        else
        {
            EndInteraction();
        }
    }

    void EndInteraction()
    {
        if (displayName == true && gameObject.GetComponent<Boss>() == null)
        {
            m_anim.SetBool("isTalking", false);
        }
        RemoveOpenDialogue();
        inInteraction = false;
        GetComponent<Collider>().enabled = true;
        // Also notifies the local player's controller through CloseNPC.
        NetworkClient.localPlayer.GetComponent<PlayerController>().CloseNPC();
    }

    IEnumerator PlayDialogueText(string text, bool waitForInput)
    {
        // Replaces every "[player]" token with the local player's username before display.
        text = text.Replace("[player]", NetworkClient.localPlayer.GetComponent<PlayerController>().username);

        if (openDialogue == null)
        {
            openDialogue = Instantiate(dialogue);
        }
        TMP_Text _text = openDialogue.transform.Find("Background").Find("Text").GetComponent<TMP_Text>();
        TMP_Text skip = openDialogue.transform.Find("Background").Find("Continue").GetComponent<TMP_Text>();
        _text.text = "";

        // Typewriter effect at 0.02 s per character, so 50 characters take about one second to
        // appear.
        for (int i = 0; i < text.Length; i++)
        {
            _text.text += text[i];
            yield return new WaitForSeconds(0.02f);
        }

        if (waitForInput)
        {
            skip.gameObject.SetActive(true);
            // Polled each frame until the local player's "Next" input action is held.
            yield return new WaitUntil(() => NetworkClient.localPlayer.GetComponent<PlayerInput>().actions.FindAction("Next").IsPressed());
        }

        // The continue hint is hidden in both cases, so an auto-advancing line never shows it.
        skip.gameObject.SetActive(false);
    }
    
    void RemoveOpenDialogue()
    {
        if(openDialogue != null)
        {
            Destroy(openDialogue);
            // Clearing the reference makes the next Talk instantiate a fresh panel.
            openDialogue = null;
        }
    }

    IEnumerator Question(List<NPCBrain.Answer> answers, int flowId)
    {
        List<GameObject> buttons = new List<GameObject>();
        bool answerGiven = false;

        for (int i = 0; i < answers.Count; i++)
        {
            GameObject b = Instantiate(answerButton, openDialogue.transform.Find("Background").GetComponent<RectTransform>());
            Vector3 position = b.GetComponent<RectTransform>().localPosition;
            // Spreads the buttons 200 units apart around the centre. With three answers, x =
            // 0-200, 200-200 and 400-200 gives -200, 0 and 200.
            position.x = 200 * i;
            position.x -= 100 * (answers.Count - 1);
            position.y = -20;
            b.GetComponent<RectTransform>().localPosition = position;
            b.GetComponentInChildren<TextMeshProUGUI>().text = answers[i].text;
            // Copies the loop index so each listener uses its own answer and not the final value
            // of i.
            int id = i;
            b.GetComponent<Button>().onClick.AddListener(() => 
                { 
                    answerGiven = true;
                    // The chosen branch starts from the click. This coroutine only waits for the
                    // flag and then removes the buttons.
                    StartCoroutine(ReadEvent(flowId, answers[id].eventId));
                }
            );
            buttons.Add(b);
        }

        yield return new WaitUntil(() => answerGiven == true);

        foreach (GameObject b in buttons)
        {
            Destroy(b);
        }
    }

    IEnumerator Shop()
    {
        PlayerInventory playerInv = NetworkClient.localPlayer.GetComponent<PlayerInventory>();
        // Called before BigInventory is read in the counts below.
        playerInv.GetBigInventory();
        GameObject shopObj = Instantiate(shop);
        RectTransform buyContent = shopObj.transform.Find("Scroll View").Find("ViewportBuy").Find("BuyContent").GetComponent<RectTransform>();
        RectTransform sellContent = shopObj.transform.Find("Scroll View").Find("ViewportSell").Find("SellContent").GetComponent<RectTransform>();
        // The Buy and Sell buttons switch which page the scroll view shows.
        shopObj.transform.Find("BuyBt").GetComponent<Button>().onClick.AddListener(()=>ChangeContentAlpha("BuyContent", buyContent.gameObject,sellContent.gameObject));
        shopObj.transform.Find("SellBt").GetComponent<Button>().onClick.AddListener(() => ChangeContentAlpha("SellContent", buyContent.gameObject, sellContent.gameObject));

        int playerItemCount = 0;
        int npcItemCount = 0;

        foreach (NPCShop.Offer offer in npcShop.offers)
        {
            // Spawn offer button in good page
            if (offer.takes[0].item.id == "Pearl")
            {
                offer.button = Instantiate(offerButton, buyContent);
            }
            else
            {
                offer.button = Instantiate(offerButton, sellContent);
            }

            // Set trade objects in offer button
            Transform playerTradeListTransform = offer.button.transform.Find("PlayerOffer").Find("PlayerTradeList");
            Transform NPCTradeListTransform = offer.button.transform.Find("NPCOffer").Find("NPCTradeList");

            foreach (NPCShop.OfferItem item in offer.gives)
            {
                GameObject tradeObj = Instantiate(tradeItem, NPCTradeListTransform);

                // Reads the second Image and the first two TMP texts in the tradeItem prefab, so
                // the order of the prefab's children matters.
                tradeObj.GetComponentsInChildren<Image>()[1].sprite = item.item.icon;
                tradeObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = item.item.name;
                tradeObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = item.count.ToString();
            }

            foreach (NPCShop.OfferItem item in offer.takes)
            {
                // The player's stock is the backpack plus the hotbar. For example, 3 + 2 against a
                // price of 4 shows "5 / 4" in normal colour, while against 6 it shows red.
                playerItemCount = playerInv.BigInventory.GetAmoutOfItemInInventory(item.item) + playerInv.inventorySystem.GetAmoutOfItemInInventory(item.item);
                npcItemCount = item.count;

                GameObject tradeObj = Instantiate(tradeItem, playerTradeListTransform);
                // The "Trade" suffix lets the per-frame refresh find this row by name. Two take
                // entries with the same item name would resolve to the same row.
                tradeObj.name = item.item.name + "Trade";

                tradeObj.GetComponentsInChildren<Image>()[1].sprite = item.item.icon;
                tradeObj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = item.item.name;
                tradeObj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = playerItemCount.ToString() + " / " + npcItemCount.ToString();
                if(playerItemCount < npcItemCount)
                {
                    tradeObj.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.red;
                }
            }

            // A purchase removes every taken item first and then grants each given item.
            // Consumables and tools go to the hotbar, and everything else goes to the backpack.
            offer.button.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    foreach (NPCShop.OfferItem item in offer.takes)
                    {
                        playerInv.RemoveItem(item.item, item.count);
                    }
                    foreach (NPCShop.OfferItem item in offer.gives)
                    {
                        if(item.item.isConsumable || item.item.isTool)
                        {
                            playerInv.AddItemToHotbar(item.item, item.count);
                        }
                        else
                        {
                            playerInv.AddItemToBackPack(item.item, item.count);
                        }
                    }
                }
            );
        }

        // The shop stays open, refreshing every frame, until the "Pause" action is pressed.
        while (!NetworkClient.localPlayer.GetComponent<PlayerInput>().actions.FindAction("Pause").IsPressed())
        {

            foreach (NPCShop.Offer offer in npcShop.offers)
            {
                foreach (NPCShop.OfferItem item in offer.takes)
                {
                    playerItemCount = playerInv.BigInventory.GetAmoutOfItemInInventory(item.item) + playerInv.inventorySystem.GetAmoutOfItemInInventory(item.item);
                    npcItemCount = item.count;
                    GameObject tradeObj = offer.button.transform.Find("PlayerOffer").Find("PlayerTradeList").Find(item.item.name + "Trade").gameObject;
                    tradeObj.GetComponentsInChildren<TextMeshProUGUI>(true)[1].text = playerItemCount.ToString() + " / " + npcItemCount.ToString();
                    // On the first item the player cannot afford, the button is disabled and the
                    // rest of that offer's items are skipped.
                    if (!playerInv.isInventoryContainsItemWithAmount(item.item, item.count))
                    {
                        
                        offer.button.GetComponentInChildren<Button>(true).interactable = false;
                        tradeObj.GetComponentsInChildren<TextMeshProUGUI>(true)[1].color = Color.red;
                        break;
                    }
                    // A trade is also blocked when neither the hotbar nor the big inventory has a
                    // free slot.
                    if (!playerInv.inventorySystem.isHotBarHasFreeSlot() && !playerInv.bigInventory.isInventoryHasFreeSlot())
                    {
                        offer.button.GetComponentInChildren<Button>(true).interactable = false;
                        break;
                    }
                    // Re-enables the button each frame, so an offer becomes available again as
                    // soon as the player gathers the items.
                    offer.button.GetComponentInChildren<Button>(true).interactable = true;
                    tradeObj.GetComponentsInChildren<TextMeshProUGUI>(true)[1].color = Color.white;
                }
            }

            yield return null;
        }
        Destroy(shopObj);
    }

    public void ChangeContentAlpha(string _content, GameObject _buyContent, GameObject _sellContent)
    {
        // Points the shared ScrollRect (the content's grandparent) at the chosen content and its
        // viewport, shows that viewport and hides the other. Any other string changes nothing.
        if (_content == "BuyContent")
        {
            _buyContent.transform.parent.parent.GetComponent<ScrollRect>().content = _buyContent.GetComponent<RectTransform>();
            _buyContent.transform.parent.parent.GetComponent<ScrollRect>().viewport = _buyContent.transform.parent.GetComponent<RectTransform>();
            _buyContent.transform.parent.gameObject.SetActive(true);
            _sellContent.transform.parent.gameObject.SetActive(false);
            return;
        }

        if (_content == "SellContent")
        {
            _sellContent.transform.parent.parent.GetComponent<ScrollRect>().content = _sellContent.GetComponent<RectTransform>();
            _sellContent.transform.parent.parent.GetComponent<ScrollRect>().viewport = _sellContent.transform.parent.GetComponent<RectTransform>();
            _buyContent.transform.parent.gameObject.SetActive(false);
            _sellContent.transform.parent.gameObject.SetActive(true);
        }
    }

    private void PlaySoundDialogue()
    {
        // Moves the 3D sound to the NPC's position and applies the sound-effect volume before each
        // line starts.
        fmodDialogueInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        fmodDialogueInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodDialogueInstance.start();
    }

    void OnDestroy()
    {
        // Releases the instance created in Start when the NPC is destroyed, including through a
        // DestroyNPC event.
        fmodDialogueInstance.release();
    }
}
