using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class NpcTests : GameTest
{
    PlayerController Controller => player.GetComponent<PlayerController>();
    PlayerInventory Inventory => player.GetComponent<PlayerInventory>();
    InputAction Action(string name) => player.GetComponent<PlayerInput>().actions.FindAction(name);
    string Map => player.GetComponent<PlayerInput>().currentActionMap.name;
    static GameObject Dialogue => GameObject.Find("Dialogue(Clone)");
    static string Said => Dialogue?.transform.Find("Background/Text").GetComponent<TMP_Text>().text;
    int Hotbar(string item) => Inventory.inventorySystem.GetAmoutOfItemInInventory(World.Item(item));
    int Backpack(string item) => Inventory.bigInventory.GetAmoutOfItemInInventory(World.Item(item));
    static Transform Tracker => UIManager._instance.playerUI.transform.Find("UI_Inventory/QuestTracker/QuestPanel/QuestList");
    static string TrackerText(string path) => Tracker.Find(path).GetComponent<TMP_Text>().text;

    /// <summary>Looks at the NPC and presses the interaction, as the player's input does.</summary>
    void TalkToNpc()
    {
        Camera.main.transform.position = World.NpcPosition + new Vector3(0, 1.2f, -4);
        Camera.main.transform.rotation = Quaternion.identity;
        Frame();
        Controller.InputInteraction(new InputAction.CallbackContext(null, InputActionPhase.Performed));
    }

    void Hold(string action) { Action(action).Press(true); Frame(); Action(action).Press(false); }

    /// <summary>Greets the NPC, goes past her first line and picks an answer.</summary>
    void Choose(string answer)
    {
        TalkToNpc();
        World.RunUntil(() => Said == "Hello " + Controller.username + "!", 3);
        Run(0.2f);
        Hold("Next");
        World.RunUntil(() => Dialogue != null && Dialogue.GetComponentsInChildren<Button>().Length == 5, 3);
        Dialogue.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text == answer).Click();
        Frame();
    }

    void EndOfTalk() => World.RunUntil(() => Map == "Player" && Dialogue == null, 3);

    [Fact]
    public void J27_npc_dialogue_runs_every_event_type_of_its_brain()
    {
        StartWorld();
        Host.Errors.Clear();
        TalkToNpc();
        Assert.Equal("UI", Map);
        World.RunUntil(() => Said == "Hello Host!", 3);
        Run(0.5f);
        Assert.Equal("Hello Host!", Said);
        Assert.True(Dialogue.transform.Find("Background/Continue").gameObject.activeSelf);
        Hold("Next");
        World.RunUntil(() => Said == "What do you want?", 3);
        Assert.Contains("Warning: Can't find condition 'ConditionNobodyWrote'. Ignoring 'if' event.", Debug.Messages);
        World.RunUntil(() => Dialogue.GetComponentsInChildren<Button>().Length == 5, 3);
        Assert.Equal(new[] { "Trade", "Quests", "Gifts", "Boss", "Bye" }, Dialogue.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TMP_Text>().text));
        Dialogue.GetComponentsInChildren<Button>()[4].Click();
        EndOfTalk();
        Assert.False(Controller.inInteraction);

        // Gifts: a loop of three berries, a wait, then wood for an axe when the backpack holds enough.
        Choose("Gifts");
        Assert.Null(Dialogue);
        Assert.Equal(3, Hotbar("Berry"));
        Assert.Equal("UI", Map);
        EndOfTalk();
        Assert.Equal(0, Hotbar("Axe"));
        Inventory.AddItemToBackPack(World.Item("Wood"), 7);
        Choose("Gifts");
        EndOfTalk();
        Assert.Equal(6, Hotbar("Berry"));
        Assert.Equal(2, Backpack("Wood"));
        Assert.Equal(1, Hotbar("Axe"));

        // Quests are given, then the boss spawns and the NPC leaves.
        Choose("Quests");
        EndOfTalk();
        Assert.True(QuestManager.HasQuest("Hunt_Quest") && QuestManager.HasQuest("Mushroom_Quest"));
        Choose("Boss");
        EndOfTalk();
        Assert.NotNull(Object.FindObjectOfType<Boss>());
        Assert.Null(GameObject.Find("Milia"));
        Run(0.2f);
        Assert.Equal("", Errors());

        // The editor keeps each event's flags in step with its type.
        NPCBrain.Event e = World.NpcBrain.eventsFlows[0].events[0];
        Assert.True(e.isTalk);
        e.eventType = NPCBrain.EventType.Shop;
        World.NpcBrain.Call("OnValidate");
        Assert.True(e.isShop);
        Assert.False(e.isTalk);
        Assert.Equal("Shop", e.savedTypeString);
    }
}
