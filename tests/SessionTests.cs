using Mirror;
using UnityEngine;
using Xunit;

public class SessionTests : GameTest
{
    [Fact]
    public void J3_play_hosts_the_world_and_spawns_the_player_with_its_ui()
    {
        StartWorld();

        Assert.True(NetworkServer.active);
        Assert.Equal("Host", player.GetComponent<PlayerController>().username);
        Assert.Same(player, UIManager._instance.player);
        Assert.Equal(1, SteamLobby.instance.nbPlayer);
        Assert.StartsWith("Host_", SteamLobby.instance.hostAddress2);
    }
}
