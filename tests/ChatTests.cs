/*
 * Drives the chat of a hosted session through xUnit facts and checks what each side sees.
 * StartSession boots the world, joins Alice and Bob on connections 1 and 2, and reads the chat's
 * input field and text by name, so every fact calls it first. Host lines go through Type, which
 * fills the input and submits it. Joined players' commands go through Send, which invokes the
 * server command with that player's connection. Results are read back in two places: the host's
 * chat text split into lines, and the target RPCs recorded on each player's connection, read by
 * Shown.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>J30: the chat of a session with the host ("Host") and two joined players, Alice and Bob.</summary>
public class ChatTests : GameTest
{
    /// <summary>
    /// Set only by StartSession and null before it.
    /// </summary>
    Chat chat;
    InputField input;
    Text text;
    GameObject alice, bob;

    /// <summary>
    /// The world starts before the joins, and the chat and its two private fields are looked up
    /// after them.
    /// </summary>
    void StartSession()
    {
        StartWorld();
        alice = World.Join(1, "Alice");
        bob = World.Join(2, "Bob");
        chat = Object.FindObjectOfType<Chat>();
        input = (InputField)chat.Get("chatInput");
        text = (Text)chat.Get("chatText");
    }

    /// <summary>The host types a line in the chat input and submits it.</summary>
    void Type(string line)
    {
        input.text = line;
        chat.OnSubmit();
    }

    /// <summary>A joined player's command, as the server receives it from that player's client.</summary>
    void Send(GameObject from, string command) => chat.Call("CmdSendChatCommand", command, Conn(from));

    /// <summary>
    /// The server-side connection a joined player's commands arrive on and its private messages go
    /// out on.
    /// </summary>
    static NetworkConnectionToClient Conn(GameObject p) => p.GetComponent<NetworkIdentity>().connectionToClient;

    /// <summary>What the chat of a remote player was sent for it alone.</summary>
    static string[] Shown(NetworkConnectionToClient conn) =>
        conn.targetRpcs.Where(r => r.method == "TargetRpcLogMessage").Select(r => (string)r.args[0]).ToArray();

    /// <summary>
    /// One element per logged message, in the order the chat logged them.
    /// </summary>
    string[] Lines => text.text.Split('\n');
    /// <summary>
    /// The host player's current action map: "Chat" while the input is open, "Player" otherwise.
    /// </summary>
    string ActionMap => player.GetComponent<PlayerController>().playerInput.currentActionMap.name;
    /// <summary>
    /// The whole inventory's amount of the named item.
    /// </summary>
    static int Count(GameObject p, string item) => p.GetComponent<PlayerInventory>().InventorySystem.GetAmoutOfItemInInventory(World.Item(item));

    /// <summary>
    /// Each step gets its own frame, so the input system sees the press and the release as separate
    /// events.
    /// </summary>
    static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Frame();
        Keyboard.current.Release(key);
        Frame();
    }

    [Fact]
    public void J30_host_opens_the_chat_talks_and_gives_items_through_the_input()
    {
        StartSession();

        // Enter focuses the input and switches the host to the "Chat" action map.
        Press(Key.Enter);
        Assert.True(input.isFocused);
        Assert.Equal("Chat", ActionMap);
        Type("hello everyone");
        Type("/give Alice Wood 5");

        // The give is reported in the host's log, and only Alice is told "Received 5 Wood."; Bob
        // is sent nothing.
        Assert.Equal(new[] { "Host: hello everyone", "Gave 5 Wood to Alice." }, Lines);
        Assert.Equal(5, Count(alice, "Wood"));
        Assert.Equal(new[] { "Received 5 Wood." }, Shown(Conn(alice)));
        Assert.Empty(Shown(Conn(bob)));
        Assert.Equal("Alice", alice.GetComponent<PlayerController>().playerNameText.text);
        Assert.Equal("", input.text);
        Assert.True(text.enabled);

        input.DeactivateInputField(); // the field leaves editing when its line is submitted
        Press(Key.Enter);
        Assert.Equal("Player", ActionMap);
        // After ChatFadeTime with the input closed, the chat text is disabled.
        Run(World.ChatFadeTime);
        Assert.False(text.enabled);
        Assert.DoesNotContain("Chat", Errors());
    }

    [Fact]
    public void Commands_op_tp_give_whisper_deop_kick_do_their_work()
    {
        StartSession();
        NetworkConnectionToClient aliceConn = Conn(alice), bobConn = Conn(bob);

        // The second op of the same player is answered with "already op'd" and changes nothing.
        Type("/op Alice");
        Type("/op Alice");
        Assert.Contains(alice.GetComponent<NetworkIdentity>(), (System.Collections.Generic.List<NetworkIdentity>)chat.Get("opPlayers"));

        // Alice, op'd, sends her commands as her client does.
        Vector3 hostAt = player.transform.position;
        // The two positions must differ first, or the teleport check below could not fail.
        Assert.NotEqual(hostAt, bob.transform.position);
        Send(alice, "tp Bob Host");
        Assert.Equal(hostAt, bob.transform.position);
        Send(alice, "give Bob Stone 3");
        Send(alice, "whisper Bob meet me at the camp");
        Assert.Equal(3, Count(bob, "Stone"));
        Assert.Equal(new[] { "You've been op'd.", "Teleported Bob to Host.", "Gave 3 Stone to Bob.", "[whisper] Alice: meet me at the camp" }, Shown(aliceConn));
        Assert.Equal(new[] { "You've been teleported to Host.", "Received 3 Stone.", "[whisper] Alice: meet me at the camp" }, Shown(bobConn));

        Type("/whisper Bob hi");
        // "*" gives to every player, so the host gets 2 Berry too. The negative count still logs
        // "Gave 1 Berry to Alice.", so Alice ends with 2 + 1 = 3.
        Type("/give * Berry 2");
        Type("/give Alice Berry -4");
        Assert.Equal(2, Count(player, "Berry"));
        Assert.Equal(3, Count(alice, "Berry"));
        Type("/deop Alice");
        Type("/deop Alice");
        bob.GetComponent<PlayerHability>().Call("CmdCallOnDamage", 5); // his hit effect is his connection's
        // The one spawned object owned by Bob's connection other than Bob himself. Single fails
        // unless there is exactly one.
        GameObject hitEffect = NetworkServer.spawned.Values.Single(i => i.connectionToClient == bobConn && i.gameObject != bob).gameObject;
        Type("/kick Bob");
        // Kicked objects are destroyed only after a frame, and then compare equal to null.
        Frame();

        Assert.Equal(new[] { "Alice has been op'd.", "Alice is already op'd.", "[whisper] Host: hi", "Gave 2 Berry to everyone.",
            "Gave 1 Berry to Alice.", "Alice has been deop'd.", "Alice is already deop'd.", "Bob has been kicked." }, Lines);
        // Skip(4) passes over Alice's four messages already checked above, and Skip(3) passes over
        // Bob's three.
        Assert.Equal(new[] { "Received 2 Berry.", "Received 1 Berry.", "You've been deop'd." }, Shown(aliceConn).Skip(4));
        Assert.Equal(new[] { "[whisper] Host: hi", "Received 2 Berry." }, Shown(bobConn).Skip(3));
        Assert.True(bob == null);
        Assert.True(hitEffect == null);
        // Connection 2 is Bob's, as he was joined in StartSession.
        Assert.False(NetworkServer.connections.ContainsKey(2));
        // Only the host and Alice remain.
        Assert.Equal(2, Object.FindObjectsOfType<PlayerController>().Length);

        Type("/kick *");
        Frame();
        // Skip(8) passes over the eight lines checked above.
        Assert.Equal(new[] { "Everyone has been kicked.", "Alice has been kicked." }, Lines.Skip(8));
        Assert.Equal(new[] { player }, Object.FindObjectsOfType<PlayerController>().Select(p => p.gameObject));
    }

    [Fact]
    public void Commands_answer_their_errors()
    {
        StartSession();

        // Bob was never op'd, so his op and tp are refused. His whisper without a message is
        // refused for the missing argument instead.
        Send(bob, "op Alice");
        Send(bob, "tp Bob Alice");
        Send(bob, "whisper Alice");
        Assert.Equal(new[] { "You are not allowed to use this command.", "You are not allowed to use this command.", "Missing argument: 'message'." }, Shown(Conn(bob)));
        Type("/op Alice");
        // Being op'd is not enough for kick and deop, which the host alone may use.
        Send(alice, "kick Bob");
        Send(alice, "deop *");
        Assert.Equal(new[] { "You've been op'd.", "Only the host can use this command.", "Only the host can use this command." }, Shown(Conn(alice)));

        // One line is typed per expected answer. A whisper of only spaces counts as empty, and
        // "lots" is not an integer.
        foreach (string line in new[] { "/kick", "/kick Carol", "/kick Host", "/deop Host", "/op", "/tp Alice", "/tp Alice Carol", "/tp Carol Alice",
            "/give Alice", "/give Alice Gold", "/give Alice Wood lots", "/give Carol Wood", "/whisper", "/whisper Alice  ", "/whisper Carol hi", "/dance" })
            Type(line);

        Assert.Equal(new[] { "Alice has been op'd.", "Missing argument: 'target'.", "Can't find player: 'Carol'.", "Can't kick the host.", "Can't deop the host.",
            "Missing argument: 'target'.", "Missing argument: 'destination'.", "Can't find player: 'Carol'.", "Can't find player: 'Carol'.",
            "Missing argument: 'item'.", "Can't find item: 'Gold'.", "Invalid argument: 'count' must be an integer.", "Can't find player: 'Carol'.",
            "Missing argument: 'target'.", "Can't send empty message.", "Can't find player: 'Carol'.", "Unknown command: 'dance'." }, Lines);
        // None of the failed gives reached Alice.
        Assert.Equal(0, Count(alice, "Wood"));
        // Neither "/kick Carol" nor "/kick Host" removed anyone.
        Assert.NotNull(bob);
    }

    [Fact]
    public void Arrows_walk_the_sent_history_and_enter_opens_and_closes_the_input()
    {
        StartSession();
        var background = (Image)chat.Get("chatBackground");
        var inputGroup = input.GetComponent<CanvasGroup>();

        Press(Key.Enter);
        // Opening enables the background and disables the input's CanvasGroup.
        Assert.True(input.isFocused && background.enabled && !inputGroup.enabled);
        Type("first");
        Type("/dance");
        Type("/dance");

        string Walk(Key key) { Press(key); return input.text; }
        // Going up reaches "first" at the second press and stays there, so the two identical
        // "/dance" lines fill one history slot. Going down returns to "/dance" and stops at the
        // newest entry.
        Assert.Equal(new[] { "/dance", "first", "first", "/dance", "/dance" },
            new[] { Walk(Key.UpArrow), Walk(Key.UpArrow), Walk(Key.UpArrow), Walk(Key.DownArrow), Walk(Key.DownArrow) });
        // A recalled line puts the caret at its end.
        Assert.Equal("/dance".Length, input.caretPosition);

        // An empty line is cleared and left so that Enter closes the input instead of sending.
        input.text = "";
        input.DeactivateInputField();
        Press(Key.Enter);
        Assert.False(input.isFocused || background.enabled || !inputGroup.enabled);
        Assert.Equal("Player", ActionMap);
        // Arrows do nothing to the input while it is closed.
        Assert.Equal("", Walk(Key.UpArrow));

        // A second Enter reopens it.
        Press(Key.Enter);
        Assert.True(input.isFocused);
        Assert.Equal("Chat", ActionMap);
    }
}
