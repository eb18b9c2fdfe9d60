/*
 * Runs real multiplayer sessions between this test process and a Peer, a second copy of the
 * example program started with dotnet and driven through its standard input. Each side advances
 * only when told to: this process through Run, the peer through its own commands. Waits therefore
 * loop on a condition, and Peer.Show can pump this side with Run while it polls the peer's printed
 * screen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A second player: the example program in its own process, on this machine.
public sealed class Peer : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Peer(string args, params string[] commands)
    {
        // Both streams are redirected so commands can be written to the child and its output
        // collected.
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + args) { RedirectStandardInput = true, RedirectStandardOutput = true };
        process = Process.Start(info);
        // Output lines arrive on another thread, so appends and reads share a lock on the builder.
        process.OutputDataReceived += (sender, e) =>
        {
            lock (output)
            {
                output.AppendLine(e.Data);
            }
        };
        process.BeginOutputReadLine();
        // Commands given to the constructor are sent right after the process starts.
        Send(commands);
    }

    public void Send(params string[] commands)
    {
        foreach (string command in commands)
        {
            process.StandardInput.WriteLine(command);
        }
    }

    // Prints the screen until its pattern matches.
    public string Show(string expected, Action pump = null)
    {
        // Only output printed after this call counts, so an older screen cannot satisfy the
        // pattern.
        int start = Printed.Length;
        // Up to 50 tries of 200 ms, about 10 seconds; the text is returned whether or not it
        // matched, and the caller asserts on it.
        for (int i = 0; i < 50 && !Regex.IsMatch(Printed.Substring(start), expected); i++)
        {
            Send("show");
            pump?.Invoke();
            Thread.Sleep(200);
        }
        return Printed.Substring(start);
    }

    string Printed
    {
        get
        {
            lock (output)
            {
                return output.ToString();
            }
        }
    }

    public void Dispose()
    {
        // Kill ends the child at once; WaitForExit returns after it has exited.
        process.Kill();
        process.WaitForExit();
    }
}

public class NetworkTests : Play
{
    void RunUntil(Func<bool> done)
    {
        // Up to 200 rounds of 0.1 game seconds plus 50 ms real time, giving the peer time to reach
        // the same state; it returns without failing if done never becomes true.
        for (int i = 0; i < 200 && !done(); i++)
        {
            Run("wait 0.1");
            Thread.Sleep(50);
        }
    }

    [Fact]
    public void JoinByAddressGetsTheHostsMatchAndPing()
    {
        using Peer host = new Peer("", "host", "wait 2");
        // The host peer hosts and runs two seconds, and its leaderboard must list Player_0 before
        // this side joins.
        Assert.Contains("Player_0 |", host.Show(@"Player_0 \|"));
        Start();
        Run("join 127.0.0.1");
        RunUntil(() => Gm != null && Gm.leaderboard.text.Contains("Player_1"));
        // The joining client gets client id 1 and sees the host's timer, wave and starting pistol.
        Assert.Equal(1UL, Unity.Netcode.NetworkManager.Singleton.LocalClientId);
        Assert.Equal("Match Time Remaining: 300", Gm.matchTimerUI.text);
        Assert.Equal("Wave: 1/5", Gm.waveCounterUI.text);
        Assert.Equal("Pistol", Player.curGun.weaponName);
        // The ping column must be a nonzero number of ms, on this side and on the host's screen.
        string measured = @"Player_1 \| 0 kills \| 0 Gold \| [1-9]\d* ms";
        RunUntil(() => Regex.IsMatch(Gm.leaderboard.text, measured));
        Assert.Matches(measured, Gm.leaderboard.text);
        Assert.Matches(measured, host.Show(measured, () => Run("wait 0.1")));
        Unity.Netcode.NetworkManager.Singleton.Shutdown();
        Thread.Sleep(500);
        // After this client shuts down, the host's next screen no longer lists Player_1.
        Assert.DoesNotContain("Player_1", host.Show(@"\[enemies\]"));
    }

    [Fact]
    public void JoinWithoutAHostOrAddressFailsAndSaysWhy()
    {
        Start();
        Run("join 127.0.0.1");
        RunUntil(() => Printed.Contains("failed"));
        // With no host listening, the join fails on port 7777 and the client is left disconnected.
        Assert.Contains("Connection to 127.0.0.1:7777 failed", Printed);
        Assert.False(Unity.Netcode.NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void PvpKillStealsGoldScoresAndTheTimerNamesTheWinner()
    {
        Start(true);
        Run("host");
        Gm.matchTime = 20;
        Run("wait 1.5", "input Move 0 -1", "wait 1", "input Move 0 0");
        // A first peer joins and leaves, and the next joiner is then named Player_2 rather than
        // Player_1.
        Peer leaver = new Peer("", "join 127.0.0.1");
        RunUntil(() => Gm.pcs.Count == 2);
        leaver.Dispose();
        RunUntil(() => Gm.pcs.Count == 1);
        using Peer client = new Peer("", "join 127.0.0.1");
        RunUntil(() => Gm.pcs.Count == 2);
        Assert.Contains("Player_2 |", client.Show(@"Player_2 \|", () => Run("wait 0.1")));
        Assert.Empty(All<EnemyController>());
        // Player 2 holds 40 gold; one shot kills them, scores a kill for player 0 and moves the 40
        // gold to the killer.
        Gm.AddGold(2, 40);
        Run("input Fire 1", "input Fire 0");
        Assert.Contains("[sound] kill_player", Printed);
        Assert.True(Gm.pcs[1].isDead);
        Assert.Equal(1, Gm.playerMatchInfos[0].score);
        Assert.Equal(40, Gold);
        Assert.Contains("Player_0 | 1 kills | 40 Gold", client.Show(@"Player_0 \| 1 kills", () => Run("wait 0.1")));
        // When the 20-second timer runs out, the match ends and names Player_0 as winner.
        RunUntil(() => Gm.winText.activeSelf);
        Assert.Equal("Player_0 Wins!", Gm.winText.GetComponent<TMPro.TextMeshProUGUI>().text);
        // After the 4-second reset the score is cleared and the timer restarts from the 20 set
        // above, already at 19.
        Run("wait 4.1");
        Assert.False(Gm.winText.activeSelf);
        Assert.Equal(0, Gm.playerMatchInfos[0].score);
        Assert.Equal("Match Time Remaining: 19", Gm.matchTimerUI.text);
    }
}
