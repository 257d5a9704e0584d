/*
 * Networked in-game chat: plain text goes to the server and is rebroadcast to every client with
 * the sender's username, and text starting with '/' is parsed on the server as a command. Server
 * replies reach clients either as a broadcast (ClientRpc) or as a private line to one connection
 * (TargetRpc). Both paths end in AddChatMessage, which appends the line and restarts a timer that
 * hides the text after textFadeTimer seconds. Operator rights live in a static list of
 * NetworkIdentity shared by every Chat instance in the process. Update drives the local side:
 * Enter toggles the input field and the input action map, and Up/Down recall earlier submissions
 * while the field is focused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections;
using Mirror;

public class Chat : NetworkBehaviour
{
    /// <summary>
    /// Static, so one operator list exists per process and all Chat instances share it; entries are
    /// added and removed only by the server-side op/deop commands.
    /// </summary>
    static List<NetworkIdentity> opPlayers = new List<NetworkIdentity>();
    [SerializeField] private Text chatText = null;
    [SerializeField] private InputField chatInput = null;
    [SerializeField] private Image chatBackground = null;
    [SerializeField] private GameObject chatScrollBar = null;
    /// <summary>
    /// Seconds the chat text stays visible after the last message or after an empty submit.
    /// </summary>
    [SerializeField] private float textFadeTimer;
    /// <summary>
    /// History cursor: 0 means not browsing, n means the input shows submitted[n - 1].
    /// </summary>
    private int submittedNav = 0;
    /// <summary>
    /// Submitted lines, newest at index 0.
    /// </summary>
    private List<string> submitted = new List<string>();
    /// <summary>
    /// Tracks whether Enter has opened the chat input, so the next Enter closes it.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// Handle of the running show/hide timer, kept so a new one can stop it and only one runs at a
    /// time.
    /// </summary>
    private Coroutine activeCoroutine;

    /// <summary>
    /// requiresAuthority = false lets any client call this; on the server Mirror fills conn with
    /// the caller's connection, which is used to look up the sender's username.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSendChatMessage(string message, NetworkConnectionToClient conn = null)
    {
        string username = conn.identity.GetComponent<PlayerController>().username;
        RpcHandleMessage(username + ": " + message);
    }

    /// <summary>
    /// Runs on the server. The text (leading '/' already removed) is split on single spaces and
    /// parameters[0] picks the branch; replies go back to the caller through TargetRpcLogMessage,
    /// except kick notices, which are broadcast.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSendChatCommand(string message, NetworkConnectionToClient conn = null)
    {
        //[0] = command name
        //[1] = target username (if needed)
        //[2] = item name (if needed)
        //[3] = count (if needed)
        string[] parameters = message.Split(' ');
        // Targets collected by the branch before its action loop runs over them.
        List<PlayerController> players = new List<PlayerController>();

        switch (parameters[0])
        {
            case "op":
                // Together with the next check only connection id 0, treated here as the host,
                // gets past; an op'd client still hits "Only the host can use this command."
                if (!opPlayers.Contains(conn.identity) && conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "You are not allowed to use this command.");
                    return;
                }
                if (conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "Only the host can use this command.");
                    return;
                }
                if(parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                // "*" skips the caller and any connection 0 player, so the host never lands in the
                // op list this way.
                if (parameters[1] == "*")
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if(player.connectionToClient != conn && player.connectionToClient.connectionId != 0)
                            players.Add(player);
                    }                    
                    TargetRpcLogMessage(conn, "Everyone has been op'd.");
                }
                else
                {
                    // Exact, case-sensitive username match; the first match wins.
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if(player.username == parameters[1])
                        {
                            players.Add(player);
                            break;
                        }
                    }
                    if(players.Count == 0)
                        TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                }
                // A named target on connection 0 fails the first condition and is reported as
                // "already op'd".
                foreach (PlayerController player in players)
                {
                    if (player.connectionToClient.connectionId != 0 && !opPlayers.Contains(player.netIdentity))
                    {
                        opPlayers.Add(player.netIdentity);
                        if(parameters[1] != "*")
                            TargetRpcLogMessage(conn, parameters[1] + " has been op'd.");
                        if(player.connectionToClient != conn)
                            TargetRpcLogMessage(player.connectionToClient, "You've been op'd.");
                    }
                    else if(parameters[1] != "*")
                        TargetRpcLogMessage(conn, parameters[1] + " is already op'd.");
                }
                break;
            case "deop":
                if (!opPlayers.Contains(conn.identity) && conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "You are not allowed to use this command.");
                    return;
                }
                if (conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "Only the host can use this command.");
                    return;
                }
                if (parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                // "*" collects every player, host included; only those currently in opPlayers are
                // notified in the loop.
                if (parameters[1] == "*")
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        players.Add(player);
                    }
                    TargetRpcLogMessage(conn, "Everyone has been deop'd.");
                }
                else
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if (player.username == parameters[1])
                        {
                            // A named host target aborts the whole command before anything
                            // changes.
                            if (player.connectionToClient.connectionId != 0)
                            {
                                players.Add(player);
                                break;
                            }
                            else
                            {
                                TargetRpcLogMessage(conn, "Can't deop the host.");
                                return;
                            }
                        }

                    }
                    if (players.Count == 0)
                        TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                }
                foreach (PlayerController player in players)
                {
                    if (opPlayers.Contains(player.netIdentity))
                    {
                        opPlayers.Remove(player.netIdentity);
                        if(parameters[1] != "*")
                            TargetRpcLogMessage(conn, parameters[1] + " has been deop'd.");
                        TargetRpcLogMessage(player.connectionToClient, "You've been deop'd.");
                    }
                    else if(parameters[1] != "*")
                        TargetRpcLogMessage(conn, parameters[1] + " is already deop'd.");
                }
                // After notifying the op'd players, "*" empties the list outright.
                if (parameters[1] == "*")
                    opPlayers.Clear();
                break;
            case "kick":
                if (!opPlayers.Contains(conn.identity) && conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "You are not allowed to use this command.");
                    return;
                }
                if (conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "Only the host can use this command.");
                    return;
                }
                if (parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                // As with op, "*" skips the caller and connection 0 players.
                if (parameters[1] == "*")
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if(player.connectionToClient != conn && player.connectionToClient.connectionId != 0)
                            players.Add(player);
                    }
                    TargetRpcLogMessage(conn, "Everyone has been kicked.");
                }
                else
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if (player.username == parameters[1]) 
                        {
                            if(player.connectionToClient.connectionId != 0)
                            {
                                players.Add(player);
                                break;
                            }
                            else
                            {
                                TargetRpcLogMessage(conn, "Can't kick the host.");
                                return;
                            }
                        }
                    }
                    if (players.Count == 0)
                        TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                }
                // Each target is disconnected first, then every client is told by broadcast.
                foreach (PlayerController player in players)
                {
                    player.connectionToClient.Disconnect();
                    if(player.connectionToClient != conn || parameters[1] != "*")
                        RpcHandleMessage(player.username + " has been kicked.");
                }
                break;
            // No operator check: any client may whisper.
            case "whisper":
                if (parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                if (parameters.Length < 3)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'message'.");
                    return;
                }
                foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                {
                    if (player.username == parameters[1])
                    {
                        string whisper = "";
                        // Rejoins the words from index 2 with single spaces; since Split keeps
                        // empty entries, "whisper bob hi  there" splits to
                        // ["whisper","bob","hi","","there"] and rebuilds "hi  there".
                        for (int i = 2; i < parameters.Length; i++)
                        {
                            whisper += parameters[i];
                            if (i < parameters.Length - 1)
                                whisper += " ";
                        }
                        // "whisper bob " splits to ["whisper","bob",""], passes the length check,
                        // and yields an empty whisper, rejected here.
                        if (!string.IsNullOrWhiteSpace(whisper))
                        {
                            string to_send = "[whisper] " + conn.identity.GetComponent<PlayerController>().username + ": " + whisper;
                            TargetRpcLogMessage(conn, to_send);
                            // The sender always gets a copy; the target gets a second only when it
                            // is a different connection, so whispering yourself shows one line.
                            if (player.connectionToClient != conn)
                                TargetRpcLogMessage(player.connectionToClient, to_send);
                        }
                        else
                            TargetRpcLogMessage(conn, "Can't send empty message.");
                        // Return stops at the first matching username, so the not-found message
                        // below runs only when nothing matched.
                        return;
                    }

                }
                TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                break;
            case "tp":
                // Operators or connection 0 may teleport.
                if (!opPlayers.Contains(conn.identity) && conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "You are not allowed to use this command.");
                    return;
                }
                if (parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                if (parameters.Length < 3)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'destination'.");
                    return;
                }
                if(parameters[1] == "*")
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        // "*" gathers everyone except players whose name equals the destination,
                        // so the destination player is not moved onto itself.
                        if(player.username != parameters[2])
                            players.Add(player);
                    }
                    TargetRpcLogMessage(conn, "Teleported everyone to " + parameters[2] + ".");
                }
                else
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if (player.username == parameters[1])
                        {
                            players.Add(player);
                            break;
                        }
                    }
                    if (players.Count == 0)
                    {
                        TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                        return;
                    }
                }
                // The destination is resolved after the targets, so a valid target with an unknown
                // destination still ends with "Can't find player" and nobody moves.
                PlayerController destinationPlayer = null;
                foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                {
                    if (player.username == parameters[2])
                    {
                        destinationPlayer = player;
                        break;
                    }
                }
                if(destinationPlayer == null)
                {
                    TargetRpcLogMessage(conn, "Can't find player: '" + parameters[2] + "'.");
                    return;
                }
                foreach (PlayerController player in players)
                {
                    // Sends the destination's current server-side position to the target's
                    // NetworkTransform as a teleport.
                    player.GetComponent<NetworkTransform>().RpcTeleport(destinationPlayer.transform.position);
                    if(parameters[1] != "*")
                        TargetRpcLogMessage(conn, "Teleported " + parameters[1] + " to " + parameters[2] + ".");
                    if(player.connectionToClient != conn)
                        TargetRpcLogMessage(player.connectionToClient, "You've been teleported to " + parameters[2] + ".");
                }
                break;
            case "give":
                if (!opPlayers.Contains(conn.identity) && conn.connectionId != 0)
                {
                    TargetRpcLogMessage(conn, "You are not allowed to use this command.");
                    return;
                }
                if (parameters.Length < 2)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'target'.");
                    return;
                }
                if (parameters.Length < 3)
                {
                    TargetRpcLogMessage(conn, "Missing argument: 'item'.");
                    return;
                }
                int count = 1;
                // Count is read only when there are exactly four words; with five or more it stays
                // 1.
                if(parameters.Length == 4)
                {
                    try
                    {
                        count = int.Parse(parameters[3]);
                    }
                    catch
                    {
                        TargetRpcLogMessage(conn, "Invalid argument: 'count' must be an integer.");
                        return;
                    }
                }
                // Zero or negative counts become 1: "give bob wood -3" gives one wood.
                count = Mathf.Max(count, 1);
                Item itemToGive;
                try
                {
                    // A missing key makes the dictionary indexer throw, which the catch turns into
                    // a "Can't find item" reply.
                    itemToGive = ScriptableDictionnary.Instance.itemDictionnary[parameters[2]];
                }
                catch
                {
                    TargetRpcLogMessage(conn, "Can't find item: '" + parameters[2] + "'.");
                    return;
                }
                if(parameters[1] == "*")
                {
                    // Unlike op and kick, "*" here includes the caller and the host.
                    foreach(PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        players.Add(player);
                    }
                    TargetRpcLogMessage(conn, "Gave " + count + " " + parameters[2] + " to everyone.");
                }
                else
                {
                    foreach (PlayerController player in FindObjectsOfType<PlayerController>())
                    {
                        if (player.username == parameters[1])
                        {
                            players.Add(player);
                            break;
                        }
                    }
                    if(players.Count == 0)
                    {
                        TargetRpcLogMessage(conn, "Can't find player: '" + parameters[1] + "'.");
                        return;
                    }
                }
                foreach(PlayerController player in players)
                {
                    player.gameObject.GetComponent<PlayerInventory>().AddItemToHotbar(itemToGive, count);
                    if(parameters[1] != "*")
                        TargetRpcLogMessage(conn, "Gave " + count + " " + parameters[2] + " to " + parameters[1] + ".");
                    if(player.connectionToClient != conn)
                        TargetRpcLogMessage(player.connectionToClient, "Received " + count + " " + parameters[2] + ".");
                }
                break;
            default:
                // A bare "/" arrives as "", splits to [""], and ends here as "Unknown command:
                // ''".
                TargetRpcLogMessage(conn, "Unknown command: '" + parameters[0] + "'.");
                return;
        }
    }

    /// <summary>
    /// Runs on every client with this object and shows the line in each chat.
    /// </summary>
    [ClientRpc]
    void RpcHandleMessage(string message)
    {
        AddChatMessage(message);
    }

    /// <summary>
    /// Runs only on the client owning conn; Mirror routes it there, and the parameter is not used
    /// in the body.
    /// </summary>
    [TargetRpc]
    void TargetRpcLogMessage(NetworkConnection conn, string message)
    {
        AddChatMessage(message);
    }

    private void AddChatMessage(string message)
    {
        // A newline goes in only when text already exists, so the first line has no leading blank.
        if (!string.IsNullOrWhiteSpace(chatText.text))
            chatText.text += "\n";
        chatText.text += message;
        // Restarting the timer keeps the text visible for a full textFadeTimer after the newest
        // message.
        if (activeCoroutine != null) StopCoroutine(activeCoroutine);
        activeCoroutine = StartCoroutine(textDisplayCoroutine());
    }

    public void OnSubmit()
    {
        if (!string.IsNullOrWhiteSpace(chatInput.text))
        {
            string msg = chatInput.text;
            // A line equal to the most recent entry is not stored again, so repeating one command
            // leaves one history entry.
            if(submitted.Count == 0 || msg != submitted[0])
                submitted.Insert(0, msg);
            if (msg.StartsWith("/"))
            {
                // TrimStart drops every leading slash: "//tp a b" is sent as "tp a b".
                msg = msg.TrimStart('/');
                CmdSendChatCommand(msg);
            }
            else
                CmdSendChatMessage(msg);
        }
        else
        {
            // Submitting an empty field starts the hide timer instead of sending anything.
            if (activeCoroutine != null) StopCoroutine(activeCoroutine);
            activeCoroutine = StartCoroutine(textFadeOutCoroutine());
        }
        chatInput.text = string.Empty;
        // Clearing the field and cursor after each submit makes the next Up start from the newest
        // entry.
        submittedNav = 0;
    }

    void Update()
    {
        if (!chatInput.isFocused)
        {
            // Enter only toggles chat when the field is unfocused and the player is not paused, in
            // an inventory, building, or in building mode.
            if (Keyboard.current.enterKey.wasPressedThisFrame && UIManager._instance.player.GetComponent<PlayerController>().IsNotInPauseOrInventory() && !UIManager._instance.player.GetComponent<Builder>().buildingMode && !UIManager._instance.player.GetComponent<PlayerController>().isInBuilding)
            {
                if (!isActive)
                {
                    chatInput.ActivateInputField();
                    // Selecting the field in the EventSystem lets it take keyboard focus right
                    // away.
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(chatInput.gameObject, null);
                    isActive = true;
                    // The "Chat" action map keeps typing from driving the player; closing switches
                    // back to "Player" and unlocks the camera.
                    UIManager._instance.player.GetComponent<PlayerController>().playerInput.SwitchCurrentActionMap("Chat");
                }
                else
                {
                    chatInput.DeactivateInputField();
                    isActive = false;
                    UIManager._instance.player.GetComponent<PlayerController>().playerInput.SwitchCurrentActionMap("Player");
                    UIManager._instance.player.GetComponent<PlayerController>().DelockCamera();
                }
            }
        }
        else if (submitted.Count > 0)
        {
            // With history ["c","b","a"], Up moves the cursor to 1, 2, 3 showing "c", "b", "a",
            // then stays at 3.
            if (Keyboard.current.upArrowKey.wasPressedThisFrame)
            {
                submittedNav = Mathf.Min(submittedNav+1, submitted.Count);
                chatInput.text = submitted[submittedNav - 1];
                // Moving the caret to the end lets the recalled line be edited or extended
                // directly.
                chatInput.caretPosition = chatInput.text.Length;
            }
            else if (Keyboard.current.downArrowKey.wasPressedThisFrame)
            {
                // Down never goes below 1, so from the newest entry it keeps showing submitted[0]
                // rather than clearing the field.
                submittedNav = Mathf.Max(submittedNav-1, 1);
                chatInput.text = submitted[submittedNav - 1];
                chatInput.caretPosition = chatInput.text.Length;
            }
                
        }
        // Once the field is emptied, browsing restarts from the newest entry.
        if (string.IsNullOrWhiteSpace(chatInput.text))
            submittedNav = 0;

        // While chatting in normal gameplay, the background and text are shown and the two
        // CanvasGroups are disabled so their settings no longer apply.
        if (chatInput.isFocused && UIManager._instance.player.GetComponent<PlayerController>().IsNotInPauseOrInventory() && !UIManager._instance.player.GetComponent<Builder>().buildingMode && !UIManager._instance.player.GetComponent<PlayerController>().isInBuilding)
        {
            chatBackground.enabled = true;
            chatInput.GetComponent<CanvasGroup>().enabled = false;
            chatScrollBar.GetComponent<CanvasGroup>().enabled = false;
            chatText.enabled = true;
        }
        else
        {
            // Otherwise the CanvasGroups take effect again; the text itself is left to the timers
            // to hide.
            chatBackground.enabled = false;
            chatInput.GetComponent<CanvasGroup>().enabled = true;
            chatScrollBar.GetComponent<CanvasGroup>().enabled = true;
        }
    }

    /// <summary>
    /// Waits textFadeTimer seconds, then hides the chat text.
    /// </summary>
    private IEnumerator textFadeOutCoroutine()
    {
        yield return new WaitForSeconds(textFadeTimer);
        chatText.enabled = false;
    }

    /// <summary>
    /// Shows the text at once, then hides it after textFadeTimer unless another message restarts
    /// the timer first.
    /// </summary>
    private IEnumerator textDisplayCoroutine()
    {
        if(!chatText.enabled)
            chatText.enabled = true;
        yield return new WaitForSeconds(textFadeTimer);
        chatText.enabled = false;
    }
}
