/*
 * Describes an NPC's behaviour as data: a list of events flows, each a list of Event entries whose
 * EventType chooses which payload field applies. Jump targets are given by number: GoTo names an
 * event and a flow, while If and Answer name an event. OnValidate keeps each event's saved type
 * and its is-flags in step with the chosen type. ConditionalHide reads those flags so the
 * inspector shows only the matching payload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NPCBrain", menuName = "NPC Brain")]
public class NPCBrain : ScriptableObject {
  [Serializable]
  public class Answer {
    public string text;
    [Min(0)]
    public int eventId;
  }

  [Serializable]
  public class EventGoTo {
    [Min(0)]
    public int eventId;
    [Min(0)]
    public int eventsFlowId;
  }

  [Serializable]
  public class EventDefineLoop {
    [Min(0)]
    public int count;
  }

  [Serializable]
  public class EventIf {
    public string condition;
    [Tooltip("If the condition takes parameters, put them here.\nMore info in the example condition.")]
    public List<string> parameters;
    [Min(0)]
    public int eventId;
  }

  [Serializable]
  public class EventWait {
    [Min(0f)]
    public float duration;
  }

  [Serializable]
  public class EventTalk {
    [TextArea]
    public string text;
    /// <summary>
    /// Set when the text should stay until the player responds rather than move on by itself.
    /// </summary>
    public bool waitForInput;
  }

  [Serializable]
  public class EventQuestion {
    public List<Answer> answers;
  }

  [Serializable]
  public class EventGiveItem {
    public Item item;
    [Min(1)]
    public int amount;
  }

  [Serializable]
  public class EventTakeItem {
    public Item item;
    [Min(1)]
    public int amount;
  }

  [Serializable]
  public class EventGiveQuest {
    public Quest quest;
  }

  [Serializable]
  public class EventAdvanceQuest {
    public Quest quest;
  }

  [Serializable]
  public class EventsFlow {
    public List<Event> events;
  }

  /// <summary>
  /// Values are stored by their integer position as well as by name (see savedTypeInt), so
  /// inserting or reordering values is recovered through OnValidate. The InspectorName paths group
  /// the values into Flow managing and Action submenus.
  /// </summary>
  public enum EventType {
    [InspectorName("Flow managing/End")]
    [Tooltip("Ends the interaction.\nNote that the interaction will end on its own when the current events flow reaches its end.")]
    End,
    [InspectorName("Flow managing/Go to")]
    [Tooltip("Jumps to the specified event of the specified events flow.")]
    GoTo,
    [InspectorName("Flow managing/Define loop")]
    [Tooltip("Executes the following events up until the closing 'execute loop' event the specified amount of times.\nInput 0 for an endless loop. Break it by jumping past its closing 'execute loop' event.\nNested loops are supported, but can lead to bugs if jumping is involved.")]
    DefineLoop,
    [InspectorName("Flow managing/Execute loop")]
    [Tooltip("Closes the previous 'define loop' event.")]
    ExecuteLoop,
    [InspectorName("Flow managing/If")]
    [Tooltip("Checks for a condition by filename. If true, jumps to the specified event.\nThe conditions are stored in Assets/Scripts/NPC/Conditions/.")]
    If,
    [InspectorName("Flow managing/Wait")]
    [Tooltip("Waits for the specified amount of seconds before proceeding.")]
    Wait,
    [InspectorName("Action/Talk")]
    [Tooltip("Displays text.\nWrite [player] for the player's name.")]
    Talk,
    [InspectorName("Action/Question")]
    [Tooltip("Waits for the player to choose an answer before jumping to the specified event.\nMust be placed right after a 'talk' event.")]
    Question,
    [InspectorName("Action/Shop")]
    [Tooltip("Opens the shop.\nThe contents is defined by the NPCShop ScriptableObject.")]
    Shop,
    [InspectorName("Action/Give item")]
    [Tooltip("Gives the specified item to the player.\nDoes not check if the player's inventory has enough space.")]
    GiveItem,
    [InspectorName("Action/Take item")]
    [Tooltip("Removes the specified item from the player's inventory.\nDoes not check if the player has enough of the item.")]
    TakeItem,
    [InspectorName("Action/Give quest")]
    [Tooltip("Gives the specified quest to the player.\nDoes not check for the quest's state, and will thus reset its progress if already acquired.")]
    GiveQuest,
    [InspectorName("Action/Advance quest")]
    [Tooltip("Advances the specified quest.")]
    AdvanceQuest,
    [InspectorName("Action/Spawn boss")]
    [Tooltip("Spawns the boss if not already spawned.")]
    SpawnBoss,
    [InspectorName("Action/Destroy NPC")]
    [Tooltip("Removes the NPC from the world and ends the interaction.")]
    DestroyNPC,
  }

  /*
    An event is an action.
    NPCs have a brain in the form of an EventsFlow.
    It is a list of events to execute.
    They run similarly to RPG Maker's event editor, where the logic is managed by the editor instead of code.
   */
  [Serializable]
  public class Event {
    /// <summary>
    /// The single field that decides which payload below is meaningful; the others keep whatever
    /// they held.
    /// </summary>
    [Tooltip("Hover over the selected type for a description.")]
    public EventType eventType;

    // these variables make it so that renaming values in the enum won't destroy existing events
    [HideInInspector]
    public int savedTypeInt;
    [HideInInspector]
    public string savedTypeString;

    /// <summary>
    /// Exactly one of these flags is true after OnValidate, matching eventType; they exist as
    /// fields because ConditionalHide looks a field up by name.
    /// </summary>
    [HideInInspector]
    public bool isEnd;
    [HideInInspector]
    public bool isGoTo;
    [HideInInspector]
    public bool isDefineLoop;
    [HideInInspector]
    public bool isExecuteLoop;
    [HideInInspector]
    public bool isIf;
    [HideInInspector]
    public bool isWait;
    [HideInInspector]
    public bool isTalk;
    [HideInInspector]
    public bool isQuestion;
    [HideInInspector]
    public bool isShop;
    [HideInInspector]
    public bool isGiveItem;
    [HideInInspector]
    public bool isTakeItem;
    [HideInInspector]
    public bool isGiveQuest;
    [HideInInspector]
    public bool isAdvanceQuest;
    [HideInInspector]
    public bool isSpawnBoss;
    [HideInInspector]
    public bool isDestroyNPC;


    /// <summary>
    /// Each payload is tied to its flag, so only the payload for the current type is shown.
    /// </summary>
    [ConditionalHide("isGoTo", true)]
    public EventGoTo      goTo;
    [ConditionalHide("isDefineLoop", true)]
    public EventDefineLoop  defineLoop;
    [ConditionalHide("isIf", true)]
    public EventIf        _if;
    [ConditionalHide("isWait", true)]
    public EventWait        wait;
    [ConditionalHide("isTalk", true)]
    public EventTalk        talk;
    [ConditionalHide("isQuestion", true)]
    public EventQuestion    question;
    [ConditionalHide("isGiveItem", true)]
    public EventGiveItem    giveItem;
    [ConditionalHide("isTakeItem", true)]
    public EventTakeItem    takeItem;
    [ConditionalHide("isGiveQuest", true)]
    public EventGiveQuest   giveQuest;
    [ConditionalHide("isAdvanceQuest", true)]
    public EventAdvanceQuest advanceQuest;
  }

  [Tooltip("The list of events flows the brain has.\nAn events flow is a list of events that will happen when the player interacts with the NPC.\nThe system works similarly to RPG Maker's event editor: it executes commands from top to bottom, with some changing the flow of events depending on a condition.")]
  public List<EventsFlow> eventsFlows = new() { new() { events = new() { new() } } };

  /// <summary>
  /// Unity calls this in the editor when the asset is loaded or edited, so saved names and flags
  /// are refreshed on each inspector change.
  /// </summary>
  private void OnValidate() {
    foreach (EventsFlow eventsFlow in this.eventsFlows) {
      foreach (Event ev in eventsFlow.events) {
        // The type is restored from the saved name only when the name differs but the integer does
        // not, which means the enum shifted under the event. Example: Wait was 5, then a value is
        // inserted before it, so the stored 5 now reads as the new value. The saved string "Wait"
        // differs while the saved int is still 5, so the event goes back to Wait (now 6). A user's
        // own type change alters the int and is kept, and a new event with no saved name is
        // skipped.
        if (ev.savedTypeString != string.Empty && ev.savedTypeString != ev.eventType.ToString() && ev.savedTypeInt == (int)ev.eventType && Enum.TryParse(ev.savedTypeString, out EventType savedType))
          ev.eventType = savedType;
        // Records the current type for the next validation pass to compare against.
        ev.savedTypeInt = (int)ev.eventType;
        ev.savedTypeString = ev.eventType.ToString();

        // Rebuilds every flag from the final type so stale flags from an earlier type never stay
        // set.
        ev.isEnd =         ev.eventType == EventType.End;
        ev.isGoTo =        ev.eventType == EventType.GoTo;
        ev.isDefineLoop =  ev.eventType == EventType.DefineLoop;
        ev.isExecuteLoop = ev.eventType == EventType.ExecuteLoop;
        ev.isIf =          ev.eventType == EventType.If;
        ev.isWait =        ev.eventType == EventType.Wait;
        ev.isTalk =        ev.eventType == EventType.Talk;
        ev.isQuestion =    ev.eventType == EventType.Question;
        ev.isShop =        ev.eventType == EventType.Shop;
        ev.isGiveItem =    ev.eventType == EventType.GiveItem;
        ev.isTakeItem =    ev.eventType == EventType.TakeItem;
        ev.isGiveQuest =    ev.eventType == EventType.GiveQuest;
        ev.isAdvanceQuest =    ev.eventType == EventType.AdvanceQuest;
        ev.isSpawnBoss =    ev.eventType == EventType.SpawnBoss;
        ev.isDestroyNPC =    ev.eventType == EventType.DestroyNPC;
      }
    }
  }
}
