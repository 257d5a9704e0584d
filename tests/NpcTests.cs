/*
 * Tests the NPC's dialogue, gifts, shop, boss, quests, conditions and event loops by driving the
 * player's own input handlers and clicking UI objects found by name or path. The helper properties
 * read live state on every call: the current action map, the dialogue's text, item counts in
 * hotbar and backpack, and the quest tracker's labels. Choose runs a whole greeting up to the five
 * answer buttons and clicks one by its label, and EndOfTalk waits until control is back with the
 * player. Tests start through Start or Session, which clear host errors, so that several can close
 * by asserting that Errors() is empty. The loop test replaces the brain's second event flow in
 * place, and later conversations in that test run the new events.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using T = NPCBrain.EventType;

public class NpcTests : GameTest
{
    PlayerController Controller => player.GetComponent<PlayerController>();
    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    InputAction Action(string name) => player.GetComponent<PlayerInput>().actions.FindAction(name);
    /// <summary>
    /// "UI" while a conversation or shop holds the input and "Player" once it is over, as the
    /// asserts below expect.
    /// </summary>
    string Map => player.GetComponent<PlayerInput>().currentActionMap.name;
    static GameObject Dialogue => GameObject.Find("Dialogue(Clone)");
    /// <summary>
    /// The null-conditional yields null while no dialogue is open, so wait conditions can compare
    /// it with a line before the window exists.
    /// </summary>
    static string Said => Dialogue?.transform.Find("Background/Text").GetComponent<TMP_Text>().text;
    /// <summary>
    /// Hotbar and Backpack count each container separately; conditions and quest tasks below treat
    /// the two differently.
    /// </summary>
    int Hotbar(string item) => Inventory.inventorySystem.GetAmoutOfItemInInventory(World.Item(item));
    int Backpack(string item) => Inventory.bigInventory.GetAmoutOfItemInInventory(World.Item(item));
    static Transform Tracker => UIManager._instance.playerUI.transform.Find("UI_Inventory/QuestTracker/QuestPanel/QuestList");
    static string TrackerText(string path) => Tracker.Find(path).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Tracker objects are named quest word plus "Quest", so Task0("Hunt", "Description") reads
    /// "HuntQuest/Tasks/Task-0/Description".
    /// </summary>
    static string Task0(string quest, string part) => TrackerText(quest + "Quest/Tasks/Task-0/" + part);
    /// <summary>
    /// Child names in sibling order, which is the order the tracker lists its quests.
    /// </summary>
    static string[] Quests => Tracker.Cast<Transform>().Select(t => t.name).ToArray();
    /// <summary>
    /// Builds the string-list argument that the condition methods take, such as P("Wood", "5").
    /// </summary>
    static System.Collections.Generic.List<string> P(params string[] p) => p.ToList();

    // Looks at the NPC and presses the interaction, as the player's input does.
    void TalkToNpc()
    {
        // Camera is put 4 units toward negative z and 1.2 up from the NPC with identity rotation,
        // so it faces along +z at her; a frame runs before the press so the new pose is in place.
        Camera.main.transform.position = World.NpcPosition + new Vector3(0, 1.2f, -4);
        Camera.main.transform.rotation = Quaternion.identity;
        Frame();
        // A context with a null action and the Performed phase, the form the interaction handler
        // receives from input.
        Controller.InputInteraction(new InputAction.CallbackContext(null, InputActionPhase.Performed));
    }

    /// <summary>
    /// The action reads as pressed for exactly one frame, then is released.
    /// </summary>
    void Hold(string action) { Action(action).Press(true); Frame(); Action(action).Press(false); }

    // Greets the NPC, goes past her first line and picks an answer.
    void Choose(string answer)
    {
        TalkToNpc();
        // The greeting carries the player's username, so this wait works for any name the test
        // sets.
        World.RunUntil(() => Said == "Hello " + Controller.username + "!", 3);
        Run(0.2f);
        Hold("Next");
        World.RunUntil(() => Dialogue != null && Dialogue.GetComponentsInChildren<Button>().Length == 5, 3);
        // Picks the button by its label, so the answer's position in the list does not matter.
        Dialogue.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text == answer).Click();
        Frame();
    }

    /// <summary>
    /// A talk is over only when both hold: the input map is "Player" again and the dialogue object
    /// is gone.
    /// </summary>
    void EndOfTalk() => World.RunUntil(() => Map == "Player" && Dialogue == null, 3);
    /// <summary>
    /// Warnings are told from other captured messages by the "Warning: " prefix and matched by
    /// substring.
    /// </summary>
    static void Warned(string text) => Assert.Contains(Debug.Messages, m => m.StartsWith("Warning: ") && m.Contains(text));
    /// <summary>
    /// Errors from world start-up are dropped, so a later Errors() check covers only what the test
    /// did.
    /// </summary>
    void Start() { StartWorld(); Host.Errors.Clear(); }

    [Fact]
    public void J27_npc_dialogue_runs_every_event_type_of_its_brain()
    {
        Start();
        // Sums starts over every instance of the dialogue voice event; comparing before and after
        // shows one more start per spoken line.
        int Voice() => FMODUnity.RuntimeManager.Instances.Where(i => i.path == "event:/Dialogue").Sum(i => i.starts);
        int voice = Voice();
        TalkToNpc();
        Assert.Equal("UI", Map);
        Run(0.8f);
        Assert.Equal("Hello Host!", Said);
        Assert.Equal(voice + 1, Voice());
        Assert.True(Dialogue.transform.Find("Background/Continue").gameObject.activeSelf);
        Hold("Next");
        World.RunUntil(() => Said == "What do you want?", 3);
        // The brain names a condition that cannot be found; the NPC warns and still goes on to its
        // question.
        Warned("Can't find condition 'ConditionNobodyWrote'");
        World.RunUntil(() => Dialogue.GetComponentsInChildren<Button>().Length == 5, 3);
        Assert.Equal(new[] { "Trade", "Quests", "Gifts", "Boss", "Bye" }, Dialogue.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TMP_Text>().text));
        // Index 4 is "Bye", the last of the five answers listed above.
        Dialogue.GetComponentsInChildren<Button>()[4].Click();
        EndOfTalk();
        Assert.False(Controller.inInteraction);

        // Gifts: a loop of three berries, a wait, then wood for an axe when the backpack holds enough.
        Choose("Gifts");
        // The three berries are already given when Choose returns, yet the map stays "UI" through
        // the wait that follows.
        Assert.True(Dialogue == null && Map == "UI" && Hotbar("Berry") == 3);
        EndOfTalk();
        // No axe on the first visit, because the backpack has no wood yet.
        Assert.Equal(0, Hotbar("Axe"));
        Inventory.AddItemToBackPack(World.Item("Wood"), 7);
        Choose("Gifts");
        EndOfTalk();
        // Worked trace: berries 3 to 6 from a second loop; wood 7 to 2, so the axe takes 5 wood;
        // one axe in the hotbar.
        Assert.Equal((6, 2, 1), (Hotbar("Berry"), Backpack("Wood"), Hotbar("Axe")));

        // Quests are given, then the boss spawns and the NPC leaves.
        Choose("Quests");
        EndOfTalk();
        Assert.True(QuestManager.HasQuest("Hunt_Quest") && QuestManager.HasQuest("Mushroom_Quest"));
        Choose("Boss");
        EndOfTalk();
        Run(0.2f);
        // The boss exists and the NPC's own object has left the scene.
        Assert.True(Object.FindObjectOfType<Boss>() != null && GameObject.Find("Milia") == null);
        Assert.Equal("", Errors());

        // The editor keeps each event's flags in step with its type.
        NPCBrain.Event e = World.NpcBrain.eventsFlows[0].events[0];
        Assert.True(e.isTalk);
        e.eventType = T.Shop;
        // OnValidate is private, so it is invoked by name; it resets the flags from eventType and
        // stores the type's name.
        World.NpcBrain.Call("OnValidate");
        Assert.True(e.isShop && !e.isTalk && e.savedTypeString == "Shop");
        // A type renamed in place keeps its events: the old name, gone from the enum, gives way to the new one.
        e.savedTypeString = "Trade";
        World.NpcBrain.Call("OnValidate");
        Assert.True(e.isShop && e.savedTypeString == "Shop");
    }

    static GameObject Shop => GameObject.Find("Shop(Clone)");
    /// <summary>
    /// Returns the i-th offer under the named content, e.g. ("BuyContent", 0) is the axe.
    /// </summary>
    static Transform Offer(string content, int i) => Shop.transform.Find("Scroll View").GetComponentsInChildren<Transform>().First(t => t.name == content).GetChild(i);
    /// <summary>
    /// The second text in an item's trade row holds the "have / need" count.
    /// </summary>
    static TMP_Text Count(Transform offer, string item) => offer.Find("PlayerOffer/PlayerTradeList/" + item + "Trade").GetComponentsInChildren<TMP_Text>()[1];
    static Button TradeButton(Transform offer) => offer.GetComponentInChildren<Button>();

    [Fact]
    public void J28_shop_trades_what_the_player_can_afford()
    {
        Start();
        Inventory.AddItemToBackPack(World.Item("Pearl"), 6);
        Inventory.AddItemToBackPack(World.Item("Wood"), 4);
        Choose("Trade");
        Assert.True(Dialogue == null && Shop != null);
        Transform axe = Offer("BuyContent", 0), leather = Offer("BuyContent", 1), wood = Offer("SellContent", 0);
        // 6 pearls held against 5 needed for the axe; the wood sale needs 10 and only 4 are held,
        // so its count is red.
        Assert.Equal("6 / 5", Count(axe, "Pearl").text);
        Assert.Equal("4 / 10", Count(wood, "Wood").text);
        Assert.Equal(Color.red, Count(wood, "Wood").color);
        // Buttons update their interactable state on the next frame, so one runs before they are
        // checked.
        Frame();
        Assert.True(TradeButton(axe).interactable && !TradeButton(wood).interactable);

        TradeButton(axe).Click();
        Frame();
        // Buying the axe takes 5 of the 6 pearls, leaving 1, which is below 5 and turns the count
        // red.
        Assert.Equal((1, 1, "1 / 5"), (Hotbar("Axe"), Backpack("Pearl"), Count(axe, "Pearl").text));
        Assert.Equal(Color.red, Count(axe, "Pearl").color);
        // With a single pearl neither the axe nor the leather offer can be afforded.
        Assert.False(TradeButton(axe).interactable || TradeButton(leather).interactable);

        Inventory.AddItemToBackPack(World.Item("Wood"), 6);
        Frame();
        // 4 + 6 = 10 wood meets the sale's need, so the count turns white.
        Assert.Equal(Color.white, Count(wood, "Wood").color);
        TradeButton(wood).Click();
        Frame();
        // Selling the 10 wood empties it and raises pearls from 1 to 2.
        Assert.Equal((0, 2), (Backpack("Wood"), Backpack("Pearl")));
        TradeButton(leather).Click();
        // No frame runs between click and check, so the trade applies on the click; leather takes
        // both pearls and gives 3.
        Assert.Equal((3, 0), (Backpack("Leather"), Backpack("Pearl")));

        Shop.transform.Find("SellBt").GetComponent<Button>().Click();
        Frame();
        // SellBt swaps which viewport is active.
        Assert.False(Shop.transform.Find("Scroll View/ViewportBuy").gameObject.activeSelf);
        Assert.True(Shop.transform.Find("Scroll View/ViewportSell").gameObject.activeSelf);
        // The sell count is refreshed after the sale: 0 of 10.
        Assert.Equal("0 / 10", Count(wood, "Wood").text);
        // Pause closes the shop and hands control back, as EndOfTalk then confirms.
        Hold("Pause");
        Frame();
        Assert.Null(Shop);
        EndOfTalk();
        Assert.Equal("", Errors());
    }

    static HealthBarBoss BossBar => UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<HealthBarBoss>();

    [Fact]
    public void J26_boss_spawns_scaled_fights_in_its_arena_and_ends_the_demo()
    {
        // A fixed seed, so the boss's attack types come in the same order on every run.
        Random.InitState(26);
        Start();
        // Skin set on the prefab before the join, so the guest spawns as a rabbit, whose special
        // ability is used below.
        World.PlayerPrefab.GetComponent<ChoosePlayer>().choosePlayerSkin = ChooseSkinPlayer.RABBIT;
        GameObject guest = World.Join(1, "Guest");
        Host.Errors.Clear();
        BossSpawner spawner = Object.FindObjectOfType<BossSpawner>();
        spawner.SpawnBoss();
        spawner.SpawnBoss();
        Frame();
        // The second SpawnBoss call leaves a single boss.
        Boss boss = Assert.Single(Object.FindObjectsOfType<Boss>());
        // 600 health and 40 damage, measured with the host and one guest in the world.
        Assert.Equal((600, 40), (boss.TotalHealth, (int)boss.Get("damage")));
        Run(0.1f);
        HealthBarBoss bar = BossBar;
        Assert.Equal(("Forest Guardian", 1f), (((TMP_Text)bar.Get("nameIA")).text, ((Image)bar.Get("healthVisual")).fillAmount));

        // The roar ends the spawn animation; a player entering the arena is chased and attacked.
        Animator animator = boss.GetComponentInChildren<Animator>();
        Assert.Contains("Roar", animator.firedTriggers);
        AnimEventsIA events = boss.GetComponentInChildren<AnimEventsIA>();
        PlayerHability hability = player.GetComponent<PlayerHability>();
        // Host.Send triggers the named animation event method on the boss.
        Host.Send(events, "BossRoar");
        player.transform.position = World.BossSpawnerPosition + new Vector3(0, 0, -10);
        Frame();
        // 10 units toward negative z from the spawner counts as inside the arena.
        Assert.Equal(1, spawner.nbPlayerInArena);
        World.RunUntil(() => animator.firedTriggers.Contains("Attack"), 10, 0.05f);
        // The boss closes to within attack reach, about 3 units, before the Attack trigger.
        Assert.True(Vector3.Distance(boss.transform.position, player.transform.position) <= 3.01f);
        var hits = new System.Collections.Generic.Dictionary<int, int>();
        // Collects the damage dealt per attack type until three distinct types are seen; each
        // round reads life, opens the hitbox for two frames, records the loss under the current
        // AttackType, closes the hitbox, ends the attack and waits for the next attack to begin.
        while (hits.Count < 3)
        {
            int life = hability.GetLife();
            Host.Send(events, "BossActivateHitbox");
            Frame(); Frame();
            hits[animator.GetInteger("AttackType")] = life - hability.GetLife();
            Host.Send(events, "BossDeactivateHitbox");
            Host.Send(events, "BossEndAttack");
            World.RunUntil(() => !(bool)boss.Get("isAttacking"), 5, 0.1f);
            World.RunUntil(() => (bool)boss.Get("isAttacking"), 5);
        }
        // Types 0 and 2 take the boss's 40 damage; type 1 takes no life from the host at this
        // position.
        Assert.Equal((40, 0, 40), (hits[0], hits[1], hits[2]));

        // Out of the arena, it goes back to its spawn point.
        player.transform.position = new Vector3(0, 0, 20);
        Frame();
        Assert.Equal(0, spawner.nbPlayerInArena);
        Vector3 home = spawner.spawnPoint.transform.position;
        // Compares x and z only, so height differences between boss and spawn point do not block
        // the match.
        World.RunUntil(() => new Vector2(home.x, home.z) == new Vector2(boss.transform.position.x, boss.transform.position.z), 10, 0.1f);

        // A guest in the arena is chased; once stealthy, the boss turns to the visible host farther away.
        uint Target() => (uint)boss.Get("targetNetId");
        guest.transform.position = home + new Vector3(0, 0, -5);
        World.RunUntil(() => Target() == guest.GetComponent<NetworkIdentity>().netId, 3);
        guest.GetComponent<PlayerController>().InputSpecialSkill(new InputAction.CallbackContext(null, InputActionPhase.Performed, 1f));
        // The host stands 12 units out, farther than the guest at 5, so the switch shows stealth
        // outweighs distance.
        player.transform.position = home + new Vector3(0, 0, -12);
        World.RunUntil(() => Target() == player.GetComponent<NetworkIdentity>().netId, 3);

        // Its death counts the kill, removes the bar and shows the end of the demo.
        QuestManager.GiveQuest(World.Quest("Hunt_Quest"));
        // Damage equal to the boss's whole 600 health.
        boss.TakeDamage(600, player);
        Run(0.1f);
        Assert.Equal(IA.State.DEAD, boss.IAState);
        Assert.Null(BossBar);
        Assert.True(UIManager._instance.playerUI.transform.Find("DemoEndMenu").gameObject.activeSelf);
        Assert.Equal(1, QuestManager.GetCurrentObjective("Hunt_Quest"));
        Assert.Equal("", Errors());
    }

    // A session in the world of the third save slot.
    void Session()
    {
        Saved("World3");
        World.Register();
        World.Boot();
        SelectSave("World3");
        player = World.Play();
        Host.Errors.Clear();
    }

    [Fact]
    public void J29_quests_are_given_progress_complete_and_are_saved()
    {
        Session();
        Choose("Quests");
        EndOfTalk();
        // Tracker names use word forms that differ from the quest ids: "Hunt_Quest" appears as
        // "HuntQuest".
        Assert.Equal(new[] { "HuntQuest", "MushroomsQuest" }, Quests);
        Assert.Equal("Slay the beast of the arena", TrackerText("HuntQuest/Objective"));
        Assert.Equal("Kill the boss", Task0("Hunt", "Description"));
        Assert.Equal("0 / 1", Task0("Hunt", "ProgressBar/Count"));

        // Item tasks follow the backpack, as the craft list (shown once the inventory has opened) sees it change.
        for (int i = 0; i < 2; i++) { Controller.Inventory(new InputAction.CallbackContext(null, InputActionPhase.Started)); Frame(); }
        Inventory.AddItemToBackPack(World.Item("Mushroom"), 2);
        // 2 of the 3 mushrooms counted from the backpack.
        Assert.Equal("2 / 3", Task0("Mushrooms", "ProgressBar/Count"));

        // The boss's death completes the first objective; the NPC completes the last one.
        Object.FindObjectOfType<BossSpawner>().SpawnBoss();
        Frame();
        // 300 damage kills the boss here with only the host present; J26 measured 600 health with
        // a guest in.
        Object.FindObjectOfType<Boss>().TakeDamage(300, player);
        Run(0.1f);
        Assert.Equal(1, QuestManager.GetCurrentObjective("Hunt_Quest"));
        Assert.Equal("Report to Milia", TrackerText("HuntQuest/Objective"));
        // The report objective has no counter, so its progress bar is hidden.
        Assert.False(Tracker.Find("HuntQuest/Tasks/Task-0/ProgressBar").gameObject.activeSelf);
        Choose("Quests");
        EndOfTalk();
        Assert.True(QuestManager.IsQuestComplete("Hunt_Quest"));
        // A completed quest drops out of the tracker.
        Assert.Equal(new[] { "MushroomsQuest" }, Quests);
        Assert.NotNull(GameObject.Find("VFXQuestCompleted(Clone)"));
        Choose("Quests");
        // After completion the NPC thanks the player by name instead of repeating the report.
        World.RunUntil(() => Said == "Thank you, Host!", 3);

        // Stopping saves the quests; the next session in that world loads them.
        EndOfTalk();
        Assert.Equal("", Errors());
        // Stopping the host writes the quests to the save, read back by the next Session.
        NetworkManager.singleton.StopHost();
        Session();
        Assert.True(QuestManager.IsQuestComplete("Hunt_Quest"));
        Assert.Equal(2, World.Quest("Mushroom_Quest").objectives[0].tasks[0].currentValue);
        Assert.Equal(new[] { "MushroomsQuest" }, Quests);
        Assert.Equal("2 / 3", Task0("Mushrooms", "ProgressBar/Count"));

        // A guest joining does not load the quests again over the host's progress.
        QuestManager.AdvanceQuest(World.Quest("Mushroom_Quest"));
        World.Join(1, "Guest");
        Assert.Equal(1, QuestManager.GetCurrentObjective("Mushroom_Quest"));
    }

    /// <summary>
    /// Every built event carries a one-berry gift, so berry counts reveal how many GiveItem events
    /// ran; the loop count defaults to 0.
    /// </summary>
    static NPCBrain.Event E(T type, int count = 0) =>
        new NPCBrain.Event { eventType = type, defineLoop = new NPCBrain.EventDefineLoop { count = count }, giveItem = new NPCBrain.EventGiveItem { item = World.Item("Berry"), amount = 1 } };

    [Fact]
    public void Conditions_hold_only_for_what_they_check()
    {
        Start();
        Inventory.AddItemToHotbar(World.Item("Wood"), 5);
        // Five wood in the hotbar alone fails: this condition counts only the backpack.
        Assert.False(ConditionHasEnoughItems.Condition(P("Wood", "5")));
        Inventory.AddItemToBackPack(World.Item("Wood"), 5);
        Assert.True(ConditionHasEnoughItems.Condition(P("Wood", "5")));
        Assert.False(ConditionHasEnoughItems.Condition(P("Wood", "6")));
        // A zero amount still fails for Gold.
        Assert.False(ConditionHasEnoughItems.Condition(P("Gold", "0")));
        // The quest starts at objective 1, so "at objective 0" fails, and the mushroom quest has
        // not been given.
        QuestManager.GiveQuest(World.Quest("Hunt_Quest"), 1);
        Assert.False(ConditionQuestIsAtObjective.Condition(P("Hunt_Quest", "0")) || ConditionHasQuest.Condition(P("Mushroom_Quest")));

        // Another name fails the example condition, so the NPC asks who the player is.
        Controller.username = "Bob";
        TalkToNpc();
        World.RunUntil(() => Said == "Hello Bob!", 3);
        Run(0.2f);
        Hold("Next");
        World.RunUntil(() => Said == "Who are you?", 3);
    }

    [Fact]
    public void Loops_repeat_their_count_and_bad_flow_events_are_skipped_with_a_warning()
    {
        Start();
        // Trace: the lone ExecuteLoop warns, the Question with no talk before it warns, the loops
        // give 2 and 3 berries, and the last DefineLoop, never closed, warns while its GiveItem
        // still runs once, making 2 + 3 + 1 = 6.
        World.NpcBrain.eventsFlows[1].events = new() {
            E(T.ExecuteLoop), E(T.Question),
            E(T.DefineLoop, 2), E(T.GiveItem), E(T.ExecuteLoop),
            E(T.DefineLoop, 3), E(T.GiveItem), E(T.ExecuteLoop),
            E(T.DefineLoop, 4), E(T.GiveItem) };
        Choose("Gifts");
        EndOfTalk();
        Assert.Equal(6, Hotbar("Berry"));
        Warned("no loop running");
        Warned("ask a question with no preceeding 'talk'");
        Warned("loop with no closing 'execute loop'");

        World.NpcBrain.eventsFlows[1].events = new() { World.NpcBrain.eventsFlows[0].events[8] };
        // Points the go-to at flow 9, an index past the brain's flows.
        World.NpcBrain.eventsFlows[1].events[0].goTo = new NPCBrain.EventGoTo { eventsFlowId = 9 };
        Choose("Gifts");
        EndOfTalk();
        Warned("access events flow 9 but it does not exist");

        // Nested loops: the outer one runs the whole inner one each time.
        World.NpcBrain.eventsFlows[1].events = new() { E(T.DefineLoop, 2), E(T.DefineLoop, 3), E(T.GiveItem), E(T.ExecuteLoop), E(T.ExecuteLoop) };
        Choose("Gifts");
        EndOfTalk();
        // 6 from earlier plus 2 × 3 from the nested loops makes 12.
        Assert.Equal(12, Hotbar("Berry"));
    }

    [Fact]
    public void Shop_offers_need_the_items_and_room_for_what_they_give()
    {
        Start();
        // The pearls sit in the hotbar here, and the offers below still become tradeable, so the
        // shop counts hotbar items as well.
        Inventory.AddItemToHotbar(World.Item("Pearl"), 5);
        // Adds stone stacks until adding fails, leaving no room.
        while (Inventory.AddItemToHotbar(World.Item("Stone"), 50)) { }
        Choose("Trade");
        Frame();
        Transform axe = Offer("BuyContent", 0);
        Assert.False(TradeButton(axe).interactable);
        // Freeing one stack of 50 gives room for what the offers give.
        Inventory.RemoveItem(World.Item("Stone"), 50);
        Frame();
        Assert.True(TradeButton(axe).interactable && TradeButton(Offer("BuyContent", 1)).interactable);
    }

    [Fact]
    public void Quest_tasks_count_only_their_own_progress()
    {
        Start();
        QuestManager.GiveQuest(World.Quest("Mushroom_Quest"));
        var objectives = World.Quest("Mushroom_Quest").objectives;
        Quest.Task mushrooms = objectives[0].tasks[0], wolves = objectives[1].tasks[0];
        // A wolf kill during the mushroom objective is not carried over to the wolf task.
        QuestManager.UpdateKillTasks("Wolf");
        Inventory.AddItemToHotbar(World.Item("Mushroom"), 4);
        QuestManager.UpdateItemTasks();
        // Four mushrooms in the hotbar count for nothing: item tasks read the backpack.
        Assert.Equal(0, mushrooms.currentValue);
        Inventory.AddItemToBackPack(World.Item("Mushroom"), 5);
        QuestManager.UpdateItemTasks();
        // Five in the backpack cap the task at its target of 3 and move the quest to objective 1.
        Assert.Equal((3, 1), (mushrooms.currentValue, QuestManager.GetCurrentObjective("Mushroom_Quest")));
        // Task-0 now shows the wolf task, starting at 0 of 2.
        Assert.Equal("0 / 2", Task0("Mushrooms", "ProgressBar/Count"));
        QuestManager.UpdateKillTasks("Fox");
        QuestManager.UpdateKillTasks("Wolf");
        // The fox is ignored; the wolf counts once.
        Assert.Equal(1, wolves.currentValue);
        Assert.Equal("1 / 2", Task0("Mushrooms", "ProgressBar/Count"));
        // Fill is 1 / 2 = 0.5.
        Assert.Equal(0.5f, Tracker.Find("MushroomsQuest/Tasks/Task-0/ProgressBar/Fill").GetComponent<Image>().fillAmount);
        QuestManager.UpdateKillTasks("Wolf");
        Assert.True(QuestManager.IsQuestComplete("Mushroom_Quest"));
        QuestManager.UpdateKillTasks("Wolf");
        // A kill after completion leaves the task at its target of 2.
        Assert.Equal(2, wolves.currentValue);

        // A task with no counter waits for the NPC: a kill does not advance it.
        QuestManager.GiveQuest(World.Quest("Hunt_Quest"), 1);
        // The boss kill leaves the quest on objective 1, whose task has no counter.
        QuestManager.UpdateKillTasks("Boss");
        Assert.Equal(1, QuestManager.GetCurrentObjective("Hunt_Quest"));
        QuestManager.AdvanceQuest(World.Quest("Hunt_Quest"));
        QuestManager.AdvanceQuest(World.Quest("Hunt_Quest"));
        Assert.True(QuestManager.IsQuestComplete("Hunt_Quest"));
        // The second AdvanceQuest on a complete quest leaves the objective index at 1.
        Assert.Equal(1, QuestManager.GetCurrentObjective("Hunt_Quest"));
    }
}
