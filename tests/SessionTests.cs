using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void J3_play_hosts_the_selected_world_and_spawns_the_player_with_its_ui()
    {
        World.Register();
        World.Boot();
        Transform canvas = GameObject.Find("MainMenuCanvas").transform;
        canvas.Find("MainMenu/PlayButton").GetComponent<Button>().Click();
        canvas.Find("PlayMenu/Saves/Save1").GetComponent<Button>().Click();
        canvas.Find("PlayMenu/Saves/Save3").GetComponent<Button>().Click();
        Assert.False(canvas.Find("PlayMenu/Saves/Save1").GetComponent<SavePrefabScript>().isSelected);
        Assert.True(canvas.Find("PlayMenu/Saves/Save3").GetComponent<SavePrefabScript>().isSelected);

        player = World.Play();

        Assert.True(NetworkServer.active);
        Assert.Equal("World3", SteamLobby.instance.hostAddress2);
        Assert.Equal("Host", player.GetComponent<PlayerController>().username);
        Assert.Equal("Host", player.GetComponent<PlayerController>().playerNameText.text);
        Assert.Same(player, UIManager._instance.player);
        Assert.Equal(1, SteamLobby.instance.nbPlayer);
    }

    [Fact]
    public void A_new_lobby_gets_a_new_world_and_joining_needs_a_running_server()
    {
        World.Register();
        World.Boot();
        MainMenuManager.instance.newLobby = true;
        MainMenuManager.instance.saveNameLobby = "World1";
        player = World.Play();
        Assert.StartsWith("Host_", SteamLobby.instance.hostAddress2);
        NetworkManager.singleton.StopHost();

        SteamLobby.instance.JoinLobby("World9");
        Assert.Equal("World9", NetworkManager.singleton.networkAddress);
        Assert.False(NetworkClient.active);
        Assert.Null(NetworkClient.localPlayer);
    }
}
