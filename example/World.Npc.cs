/*
 * Builds the villager content in passes that share static state. NpcAssets creates two items,
 * registers two quests under the path Quest() reads, and fills NpcShop and NpcBrain with a
 * three-offer shop and four event flows. NpcWorld hands those same two objects to the villager's
 * NPC component, so it relies on NpcAssets having run, and places the boss spawner with its arena
 * trigger and a boss prefab. NpcPlayerUI adds the quest tracker and its prefabs to the inventory
 * window, while the dialogue, answer, shop and offer prefabs feed the NPC component.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The NPC area: the villager with her brain and shop, the dialogue and trade windows, the quests and their
/// tracker, and the boss with its arena and health bar.
/// </summary>
public static partial class World
{
    /// <summary>
    /// Set by NpcAssets and read by NpcWorld when it wires the villager; null until NpcAssets runs.
    /// </summary>
    public static NPCBrain NpcBrain;
    public static NPCShop NpcShop;
    /// <summary>
    /// Local to Terrain_Village, since NpcWorld assigns it to localPosition; BossSpawnerPosition
    /// below is a world position because the spawner has no parent.
    /// </summary>
    public static readonly Vector3 NpcPosition = new Vector3(20, 0, 10);
    public static readonly Vector3 BossSpawnerPosition = new Vector3(0, 0, 80);

    /// <summary>The quest asset of that name, as QuestManager loads it.</summary>
    public static Quest Quest(string name) => Resources.Load<Quest>("ScriptableObjects/Quests/" + name);

    #region Assets
    static partial void NpcAssets()
    {
        // A fresh start of the game: the quests in progress are the game's static state.
        QuestManager.questList.Clear();

        // Pearl is created here, before the offers below look it up with Item; it stacks to 50.
        NewItem("ResourceHarvestable", "Pearl", i => { i.isResource = true; i.maxStackQuantity = 50; });
        NewItem("Food", "Mushroom", i => { i.isConsumable = true; i.isFood = true; });

        // One TaskProgressEnemyKills instance serves both kill tasks and one TaskProgressHasItem
        // the mushroom task; only each task's parameter ("Boss", "Wolf", "Mushroom") and target
        // differ.
        var kills = ScriptableObject.CreateInstance<TaskProgressEnemyKills>();
        var hasItem = ScriptableObject.CreateInstance<TaskProgressHasItem>();
        // The first task's parameter "Boss" is the same text as the id of the Mobs entry the boss
        // spawner gets in NpcWorld. The second objective's task has no taskProgress, target or
        // autocomplete; flow 2's AdvanceQuest on Hunt_Quest is the event here that names this
        // quest after the kill.
        NewQuest("Hunt_Quest", "Hunt",
            Objective("Slay the beast of the arena", new Quest.Task { description = "Kill the boss", taskProgress = kills, parameter = "Boss", targetValue = 1, autocomplete = true }),
            Objective("Report to Milia", new Quest.Task { description = "Talk to Milia" }));
        NewQuest("Mushroom_Quest", "Mushrooms",
            Objective("Gather mushrooms", new Quest.Task { description = "Mushrooms in the backpack", taskProgress = hasItem, parameter = "Mushroom", targetValue = 3, autocomplete = true }),
            Objective("Hunt wolves", new Quest.Task { description = "Kill wolves", taskProgress = kills, parameter = "Wolf", targetValue = 2, autocomplete = true }));

        // Each offer holds one item and count on each side: in the first, gives holds one Axe and
        // takes holds five Pearls.
        NpcShop = ScriptableObject.CreateInstance<NPCShop>();
        NpcShop.name = "MiliaShop";
        NpcShop.offers.Add(Offer(("Axe", 1), ("Pearl", 5)));
        NpcShop.offers.Add(Offer(("Leather", 3), ("Pearl", 2)));
        NpcShop.offers.Add(Offer(("Pearl", 1), ("Wood", 10)));

        // With the same 0-based indexes: in flow 1 the Berry gift sits between DefineLoop with
        // count 3 and ExecuteLoop, and the If at index 4 passes "Wood" and "5" and names index 6,
        // the TakeItem, with End at 5 between them. In flow 2 the If at 0 names 9, the thank-you
        // Talk, the If at 1 names 5, the objective check, which names 7, the AdvanceQuest; an End
        // closes each branch. Flow 3 spawns the boss, then removes the NPC.
        NpcBrain = ScriptableObject.CreateInstance<NPCBrain>();
        NpcBrain.name = "MiliaBrain";
        // Flow numbers are positions in this list, and event indexes count from 0 within a flow.
        // In flow 0 the Question is index 5; its answers 6, 8, 9, 10 and 11 land on the Shop event
        // (with End at 7 after it), GoTo flow 2, GoTo flow 1, GoTo flow 3 and the final End. The
        // If at index 1 names index 3, the second If, which names index 0.
        NpcBrain.eventsFlows = new List<NPCBrain.EventsFlow>
        {
            Flow( // 0: greeting and the choice
                Talk("Hello [player]!", true),
                If("ExampleCondition", 3, "Host"),
                Talk("Who are you?", false),
                If("ConditionNobodyWrote", 0),
                Talk("What do you want?", false),
                new NPCBrain.Event { eventType = NPCBrain.EventType.Question, question = new NPCBrain.EventQuestion { answers = new List<NPCBrain.Answer> {
                    new() { text = "Trade", eventId = 6 }, new() { text = "Quests", eventId = 8 }, new() { text = "Gifts", eventId = 9 },
                    new() { text = "Boss", eventId = 10 }, new() { text = "Bye", eventId = 11 } } } },
                new NPCBrain.Event { eventType = NPCBrain.EventType.Shop },
                End(),
                GoTo(2, 0),
                GoTo(1, 0),
                GoTo(3, 0),
                End()),
            Flow( // 1: gifts in a loop, a wait, a trade of wood for an axe
                new NPCBrain.Event { eventType = NPCBrain.EventType.DefineLoop, defineLoop = new NPCBrain.EventDefineLoop { count = 3 } },
                new NPCBrain.Event { eventType = NPCBrain.EventType.GiveItem, giveItem = new NPCBrain.EventGiveItem { item = Item("Berry"), amount = 1 } },
                new NPCBrain.Event { eventType = NPCBrain.EventType.ExecuteLoop },
                new NPCBrain.Event { eventType = NPCBrain.EventType.Wait, wait = new NPCBrain.EventWait { duration = 0.5f } },
                If("ConditionHasEnoughItems", 6, "Wood", "5"),
                End(),
                new NPCBrain.Event { eventType = NPCBrain.EventType.TakeItem, takeItem = new NPCBrain.EventTakeItem { item = Item("Wood"), amount = 5 } },
                new NPCBrain.Event { eventType = NPCBrain.EventType.GiveItem, giveItem = new NPCBrain.EventGiveItem { item = Item("Axe"), amount = 1 } }),
            Flow( // 2: the quests
                If("ConditionQuestComplete", 9, "Hunt_Quest"),
                If("ConditionHasQuest", 5, "Hunt_Quest"),
                new NPCBrain.Event { eventType = NPCBrain.EventType.GiveQuest, giveQuest = new NPCBrain.EventGiveQuest { quest = Quest("Hunt_Quest") } },
                new NPCBrain.Event { eventType = NPCBrain.EventType.GiveQuest, giveQuest = new NPCBrain.EventGiveQuest { quest = Quest("Mushroom_Quest") } },
                End(),
                If("ConditionQuestIsAtObjective", 7, "Hunt_Quest", "1"),
                End(),
                new NPCBrain.Event { eventType = NPCBrain.EventType.AdvanceQuest, advanceQuest = new NPCBrain.EventAdvanceQuest { quest = Quest("Hunt_Quest") } },
                End(),
                Talk("Thank you, [player]!", false)),
            Flow( // 3: the boss, then she leaves
                new NPCBrain.Event { eventType = NPCBrain.EventType.SpawnBoss },
                new NPCBrain.Event { eventType = NPCBrain.EventType.DestroyNPC }),
        };
        // OnValidate is the hook Unity runs after an inspector edit; calling it once eventsFlows
        // is complete gives the brain that same pass over the finished list.
        NpcBrain.Call("OnValidate");
    }

    /// <summary>
    /// Registers the quest under the path Quest() loads from, so NewQuest must run before any
    /// Quest(name) lookup, such as flow 2's GiveQuest and AdvanceQuest events.
    /// </summary>
    static void NewQuest(string name, string title, params Quest.Objective[] objectives)
    {
        Quest quest = ScriptableObject.CreateInstance<Quest>();
        quest.name = name;
        quest.title = title;
        quest.objectives = new List<Quest.Objective>(objectives);
        Resources.Register("ScriptableObjects/Quests/" + name, quest);
    }

    static Quest.Objective Objective(string description, params Quest.Task[] tasks) => new Quest.Objective { description = description, tasks = new List<Quest.Task>(tasks) };

    static NPCShop.Offer Offer((string item, int count) gives, (string item, int count) takes) => new NPCShop.Offer
    {
        gives = new List<NPCShop.OfferItem> { new() { item = Item(gives.item), count = gives.count } },
        takes = new List<NPCShop.OfferItem> { new() { item = Item(takes.item), count = takes.count } },
    };

    /// <summary>A flow of events, with the empty saved type name the editor gives a new event.</summary>
    static NPCBrain.EventsFlow Flow(params NPCBrain.Event[] events)
    {
        foreach (NPCBrain.Event e in events) e.savedTypeString = "";
        return new NPCBrain.EventsFlow { events = new List<NPCBrain.Event>(events) };
    }
    static NPCBrain.Event Talk(string text, bool wait) => new NPCBrain.Event { eventType = NPCBrain.EventType.Talk, talk = new NPCBrain.EventTalk { text = text, waitForInput = wait } };
    static NPCBrain.Event End() => new NPCBrain.Event { eventType = NPCBrain.EventType.End };
    static NPCBrain.Event GoTo(int flow, int eventId) => new NPCBrain.Event { eventType = NPCBrain.EventType.GoTo, goTo = new NPCBrain.EventGoTo { eventsFlowId = flow, eventId = eventId } };
    /// <summary>
    /// The parameters are copied as strings, so numbers such as "5" and "1" travel as text.
    /// </summary>
    static NPCBrain.Event If(string condition, int eventId, params string[] parameters) =>
        new NPCBrain.Event { eventType = NPCBrain.EventType.If, _if = new NPCBrain.EventIf { condition = condition, eventId = eventId, parameters = new List<string>(parameters) } };
    #endregion

    #region Player UI
    static partial void NpcPlayerUI(GameObject ui, GameObject playerUI)
    {
        // The tracker is a child of the inventory window, so it is active only while that window
        // is; QuestInitUI gets its panel, list, the entry and task-row prefabs and the two status
        // sprites.
        GameObject tracker = Ui("QuestTracker", ui.transform.Find("UI_Inventory"));
        GameObject panel = Ui("QuestPanel", tracker.transform);
        GameObject list = Ui("QuestList", panel.transform);
        tracker.Add<QuestInitUI>().Set("listOfQuests", list).Set("questPrefab", QuestEntry()).Set("taskPrefab", TaskRow()).Set("questPanel", panel)
            .Set("completedSprite", new Sprite { name = "QuestCompleted" }).Set("unCompletedSprite", new Sprite { name = "QuestUncompleted" });
    }

    /// <summary>A quest in the tracker: title, objective, task rows and the complete icon.</summary>
    static GameObject QuestEntry()
    {
        GameObject entry = Prefab("QuestEntry", ui: true);
        // An entry is 300 by 100; the title is 40 high, the objective 20 high, and the complete
        // icon 20 square.
        entry.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        Ui("QuestBackground", entry.transform).Add<Image>();
        Ui("Title", entry.transform).Add<TextMeshProUGUI>().GetComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
        Ui("Objective", entry.transform).Add<TextMeshProUGUI>().GetComponent<RectTransform>().sizeDelta = new Vector2(300, 20);
        Ui("Tasks", entry.transform);
        Ui("Complete", entry.transform).Add<Image>().GetComponent<RectTransform>().sizeDelta = new Vector2(20, 20);
        return entry;
    }

    /// <summary>A task row: background, check, description, and a progress bar with its fill and count.</summary>
    static GameObject TaskRow()
    {
        GameObject row = Prefab("TaskRow", ui: true);
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 30);
        row.Add<Image>();
        Ui("Check", row.transform).Add<Image>();
        Ui("Description", row.transform).Add<TextMeshProUGUI>();
        GameObject bar = Ui("ProgressBar", row.transform);
        bar.Add<Image>();
        // The fill starts at 0, so a fresh row shows an empty bar.
        Ui("Fill", bar.transform).Add<Image>().fillAmount = 0;
        Ui("Count", bar.transform).Add<TextMeshProUGUI>();
        return row;
    }
    #endregion

    #region World
    static partial void NpcWorld()
    {
        // GameObject.Find returns only an active object of that name, so the village must already
        // be active in the scene.
        GameObject village = GameObject.Find("Terrain_Village");
        GameObject npcObj = Obj("Milia", village.transform, layer: InteractableLayer);
        npcObj.transform.localPosition = NpcPosition;
        npcObj.Add<NetworkIdentity>();
        // The box spans 0 to 2 above the NPC's origin (centre 1, height 2), and FloatingInfo sits
        // at 2.2, just over its top.
        BoxCollider box = npcObj.Add<BoxCollider>();
        box.size = new Vector3(1, 2, 1);
        box.center = new Vector3(0, 1, 0);
        GameObject model = Obj("Model", npcObj.transform);
        GameObject floating = Obj("FloatingInfo", npcObj.transform);
        floating.transform.localPosition = new Vector3(0, 2.2f, 0);
        GameObject textBg = Obj("TextBg", floating.transform);
        // The NPC component receives the floating name, the prefabs built below, the brain and
        // shop from NpcAssets, and the animator on the child Model.
        npcObj.Add<NPC>().Set("npcNameText", Obj("Name", floating.transform).Add<TextMeshProUGUI>()).Set("floatingInfo", floating).Set("textBg", textBg)
            .Set("dialogue", Dialogue()).Set("answerButton", AnswerButton()).Set("shop", ShopWindow()).Set("offerButton", OfferButton()).Set("tradeItem", TradeItem())
            .Set("npcName", "Milia").Set("displayName", true).Set("npcBrain", NpcBrain).Set("npcShop", NpcShop)
            .Set("fmodDialogueEvent", Sound("Dialogue")).Set("m_anim", model.Add<Animator>());

        // Its box keeps the default centre, so it reaches 0.75 below and above the spawner's
        // origin.
        GameObject spawnerObj = Obj("BossSpawner", layer: InteractableLayer);
        spawnerObj.transform.position = BossSpawnerPosition;
        spawnerObj.Add<NetworkIdentity>();
        spawnerObj.Add<BoxCollider>().size = new Vector3(1, 1.5f, 1);
        GameObject spawnPoint = Obj("SpawnPoint", spawnerObj.transform);
        // The boss appears 5 units along the spawner's local forward axis.
        spawnPoint.transform.localPosition = new Vector3(0, 0, 5);
        GameObject arena = Obj("Arena", spawnerObj.transform);
        BoxCollider arenaBox = arena.Add<BoxCollider>();
        arenaBox.isTrigger = true;
        // Centred at height 5 with size 40 by 10 by 40, the trigger reaches 20 units each way
        // around the spawner and from its origin up to 10.
        arenaBox.size = new Vector3(40, 10, 40);
        arenaBox.center = new Vector3(0, 5, 0);
        spawnerObj.Add<BossSpawner>().Set("spawnPoint", spawnPoint).Set("arenaLimit", arena.Add<BossArenaTrigger>())
            .Set("bossPrefab", new Mobs { id = "Boss", mob = BossPrefab(), spawnChance = 100 });
    }

    /// <summary>The boss: an IA with a navigation agent, a model with its animator and animation events, and three hitboxes.</summary>
    static GameObject BossPrefab()
    {
        // The root, its Model and the three hitboxes go on layer 10; ClawPoint and TrailPoint are
        // made without a layer argument.
        GameObject boss = Prefab("Boss", layer: 10);
        boss.Add<NetworkIdentity>();
        boss.Add<NetworkTransform>();
        boss.Add<NavMeshAgent>();
        // A kinematic Rigidbody is not moved by forces or collisions; the capsule, centre 1.5 and
        // height 3, spans 0 to 3 above the origin.
        boss.Add<Rigidbody>().isKinematic = true;
        CapsuleCollider body = boss.Add<CapsuleCollider>();
        body.center = new Vector3(0, 1.5f, 0);
        body.radius = 1;
        body.height = 3;
        boss.Add<StudioEventEmitter>().EventReference = Sound("Music/Boss");
        GameObject model = Obj("Model", boss.transform, layer: 10);
        Animator animator = model.Add<Animator>();
        model.Add<AnimEventsIA>();
        // The Animator sits on the child Model, not the root, so NetworkAnimator is pointed at it
        // explicitly.
        boss.Add<NetworkAnimator>().animator = animator;
        GameObject Hitbox(string name, Vector3 at, Vector3 size)
        {
            GameObject hitbox = Obj(name, boss.transform, layer: 10);
            hitbox.transform.localPosition = at;
            BoxCollider c = hitbox.Add<BoxCollider>();
            c.isTrigger = true;
            c.size = size;
            // Each hitbox starts inactive, so its trigger touches nothing until something
            // activates it.
            hitbox.SetActive(false);
            return hitbox;
        }
        GameObject claw = Obj("ClawPoint", boss.transform);
        claw.transform.localPosition = new Vector3(0, 1, 2);
        GameObject trail = Obj("TrailPoint", boss.transform);
        trail.transform.localPosition = new Vector3(0, 1, -2);
        // The front hitbox shares ClawPoint's place (0, 1, 2), the back one TrailPoint's (0, 1,
        // -2), and the 8 by 8 jump hitbox is centred on the boss.
        boss.Add<Boss>().Set("totalHealth", 300).Set("damage", 20).Set("speed", 2f).Set("alertSpeed", 4f).Set("turningSpeed", 0.5f)
            .Set("detectionRadius", 25f).Set("visionDistance", 40f).Set("visionAngle", 120f).Set("aggroCheckTimer", 2f).Set("attackRange", 3f)
            .Set("IAName", "Forest Guardian").Set("healthBarPrefab", HealthBarBossPrefab()).Set("VFXHit", Vfx("BossHit"))
            .Set("VFXClaw", Vfx("Claw")).Set("VFXJump", Vfx("Jump")).Set("VFXtrail", Vfx("Trail")).Set("clawpoint", claw).Set("trailpoint", trail)
            .Set("frontAttackHitbox", Hitbox("FrontHitbox", new Vector3(0, 1, 2), new Vector3(3, 2, 2)))
            .Set("backAttackHitbox", Hitbox("BackHitbox", new Vector3(0, 1, -2), new Vector3(3, 2, 2)))
            .Set("jumpAttackHitbox", Hitbox("JumpHitbox", new Vector3(0, 1, 0), new Vector3(8, 2, 8)))
            .Set("fmodStepEvent", Sound("BossStep")).Set("fmodRoarEvent", Sound("Roar")).Set("fmodFrontAttackEvent", Sound("FrontAttack"))
            .Set("fmodBackAttackEvent", Sound("BackAttack")).Set("fmodJumpEvent", Sound("BossJump")).Set("fmodLandEvent", Sound("BossLand")).Set("fmodDeathEvent", Sound("BossDeath"));
        return boss;
    }

    static GameObject HealthBarBossPrefab()
    {
        GameObject bar = Prefab("HealthBarBoss", ui: true);
        bar.Add<Image>();
        // Set returns the HealthBarBoss, so gameObject gives the prefab root the Boss takes as
        // healthBarPrefab.
        return bar.Add<HealthBarBoss>().Set("nameIA", Ui("Name", bar.transform).Add<TextMeshProUGUI>()).Set("healthVisual", Ui("Fill", bar.transform).Add<Image>()).gameObject;
    }
    #endregion

    #region Dialogue and shop windows
    /// <summary>The dialogue box: its background holds the text and the "continue" hint.</summary>
    static GameObject Dialogue()
    {
        GameObject dialogue = Prefab("Dialogue", ui: true);
        GameObject background = Ui("Background", dialogue.transform);
        background.Add<Image>();
        Ui("Text", background.transform).Add<TextMeshProUGUI>();
        GameObject next = Ui("Continue", background.transform);
        next.Add<TextMeshProUGUI>().text = "Next";
        // The Next hint starts hidden, so the box opens with only its text.
        next.SetActive(false);
        return dialogue;
    }

    static GameObject AnswerButton()
    {
        GameObject button = Prefab("AnswerButton", ui: true);
        button.Add<Image>();
        button.Add<Button>();
        Ui("Text", button.transform).Add<TextMeshProUGUI>();
        return button;
    }

    /// <summary>The trade window: a scroll view with the buy and sell pages and their tab buttons.</summary>
    static GameObject ShopWindow()
    {
        GameObject shop = Prefab("Shop", ui: true);
        shop.Add<Image>();
        GameObject scroll = Ui("Scroll View", shop.transform);
        ScrollRect rect = scroll.Add<ScrollRect>();
        GameObject buyView = Ui("ViewportBuy", scroll.transform);
        // The ScrollRect starts with the buy page as viewport and content; the sell page is a
        // second viewport this method does not link to it.
        rect.viewport = buyView.GetComponent<RectTransform>();
        rect.content = Ui("BuyContent", buyView.transform).GetComponent<RectTransform>();
        Ui("SellContent", Ui("ViewportSell", scroll.transform).transform);
        // Both tab buttons get an Image and a Button but no listener here.
        foreach (string tab in new[] { "BuyBt", "SellBt" })
        {
            GameObject button = Ui(tab, shop.transform);
            button.Add<Image>();
            button.Add<Button>();
        }
        return shop;
    }

    /// <summary>An offer: what the player gives, what the NPC gives, and the trade button.</summary>
    static GameObject OfferButton()
    {
        GameObject offer = Prefab("Offer", ui: true);
        offer.Add<Image>();
        Ui("PlayerTradeList", Ui("PlayerOffer", offer.transform).transform);
        Ui("NPCTradeList", Ui("NPCOffer", offer.transform).transform);
        // The trade button gets no listener here.
        GameObject button = Ui("TradeButton", offer.transform);
        button.Add<Image>();
        button.Add<Button>();
        return offer;
    }

    /// <summary>An item of an offer: background, icon, name and count.</summary>
    static GameObject TradeItem()
    {
        GameObject item = Prefab("TradeItem", ui: true);
        item.Add<Image>();
        Ui("Icon", item.transform).Add<Image>();
        Ui("Name", item.transform).Add<TextMeshProUGUI>();
        Ui("Count", item.transform).Add<TextMeshProUGUI>();
        return item;
    }
    #endregion
}
