/*
 * Points the lobby list at a per-process JSON file in the temp folder through the STEAM_LOBBIES
 * environment variable, and checks what the server browser shows for it. The constructor deletes
 * the file before each test, so a test without its own data sees no lobbies.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class LobbyTests : Play
{
    readonly string file = Path.Combine(Path.GetTempPath(), "lobbies-" + Environment.ProcessId + ".json");

    public LobbyTests()
    {
        Environment.SetEnvironmentVariable("STEAM_LOBBIES", file);
        File.Delete(file);
    }

    string[] Rows()
    {
        // One row per listed lobby: title, a space, then members/max.
        return All<ServerListUIElement>().Select(r => r.serverTitle.text + " " + r.serverPlayerCount.text).ToArray();
    }

    [Fact]
    public void RefreshSelectAndJoinALobby()
    {
        File.WriteAllText(file, "[{\"id\": 1, \"members\": 3, \"maxMembers\": 8, \"data\": {\"lobby_name\": \"Night shift\", \"lobby_desc\": \"waves 1-5\"}}," +
            "{\"id\": 2, \"members\": 4, \"maxMembers\": 4, \"data\": {\"lobby_name\": \"Full house\"}}, {\"id\": 3, \"members\": 0, \"maxMembers\": 2, \"data\": {}}]");
        Start();
        Run("refresh", "refresh");
        // The third lobby has no lobby_name, so its row starts with just the space.
        Assert.Equal(new[] { "Night shift 3/8", "Full house 4/4", " 0/2" }, Rows());
        // select is 1-based here: 1 picks Night shift, the first row.
        Run("select 1");
        Assert.Equal("Night shift", ServerBrowser.instance.lobbyTitleText.text);
        Assert.Equal("waves 1-5", ServerBrowser.instance.lobbyDescriptionText.text);
        // Joining raises Night shift from 3 to 4 members.
        Run("joinlobby", "refresh");
        Assert.Equal("Night shift 4/8", Rows()[0]);
        // Joining the full lobby is refused, its count stays 4/4, and the description is blank
        // because that lobby has no lobby_desc.
        Run("select 2", "joinlobby", "refresh");
        Assert.Contains("Full house is full", Printed);
        Assert.Equal("Full house 4/4", Rows()[1]);
        Assert.Equal("", ServerBrowser.instance.lobbyDescriptionText.text);
        File.Delete(file);
    }

    [Fact]
    public void NoLobbyFileGivesAnEmptyList()
    {
        Start();
        Run("refresh");
        Assert.Empty(Rows());
    }
}
