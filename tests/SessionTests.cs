/*
 * Tests the menu's world slots and hosting: Play with nothing saved hosts a new world named from
 * "Host_", and the next boot lists it as a slot that, once selected, restores the player's life. A
 * new lobby gets a fresh world even with a save name set, and joining an address with no server
 * leaves no client active.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void J3_play_hosts_the_selected_world_and_spawns_the_player_with_its_ui()
    {
        // With no world saved the panel lists no slot, and Play hosts a new world.
        World.Register();
        World.Boot();
        Assert.Equal(0, GameObject.Find("MainMenuCanvas").transform.Find("PlayMenu/Saves").childCount);
        player = World.Play();

        Assert.True(NetworkServer.active);
        string world = SteamLobby.instance.hostAddress2;
        Assert.StartsWith("Host_", world);
        Assert.Equal("Host", player.GetComponent<PlayerController>().username);
        Assert.Equal("Host", player.GetComponent<PlayerController>().playerNameText.text);
        Assert.Same(player, UIManager._instance.player);
        Assert.Equal(1, SteamLobby.instance.nbPlayer);
        // Damage is taken so the life saved at StopHost can be recognised after the reload.
        player.GetComponent<PlayerHability>().TakeDamage(30, player);
        int life = player.GetComponent<PlayerHability>().GetLife();
        NetworkManager.singleton.StopHost();

        // The next time, that world is listed beside the others; selecting it hosts it with the player's saved state.
        Saved("World1");
        World.Register();
        World.Boot();
        SelectSave("World1");
        // Selecting a second slot deselects the first, as the next asserts show.
        SelectSave(world);
        Assert.False(Slot("World1").isSelected);
        Assert.True(Slot(world).isSelected);
        Assert.Equal(world, Slot(world).GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        player = World.Play();
        Assert.Equal(world, SteamLobby.instance.hostAddress2);
        Assert.Equal(life, player.GetComponent<PlayerHability>().GetLife());
    }

    [Fact]
    public void A_new_lobby_gets_a_new_world_and_joining_needs_a_running_server()
    {
        World.Register();
        World.Boot();
        // Even with a save name given, a new lobby hosts a fresh "Host_" world.
        MainMenuManager.instance.newLobby = true;
        MainMenuManager.instance.saveNameLobby = "World1";
        player = World.Play();
        Assert.StartsWith("Host_", SteamLobby.instance.hostAddress2);
        NetworkManager.singleton.StopHost();

        // The address is taken, but with no server running no client becomes active.
        SteamLobby.instance.JoinLobby("World9");
        Assert.Equal("World9", NetworkManager.singleton.networkAddress);
        Assert.False(NetworkClient.active);
        Assert.Null(NetworkClient.localPlayer);
    }
}
