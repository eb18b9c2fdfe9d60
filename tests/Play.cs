/*
 * Gives every test a fresh in-process game run. The console is captured so printed lines can be
 * asserted, commands go through Game one frame each, and Dispose shuts networking down and
 * restores the console. Tests run one at a time because they share Console output and the static
 * game singletons.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example's commands frame by frame, as the program does, and keeps what it prints.
public abstract class Play : IDisposable
{
    static readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    static Play()
    {
        // Each test process gets its own XDG_DATA_HOME under the temp folder, set before any test
        // runs.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "waveshooter-tests-" + Environment.ProcessId));
    }

    protected Play()
    {
        Console.SetOut(output);
        // A fixed seed keeps random choices the same from run to run.
        UnityEngine.Random.InitState(1);
    }

    protected void Start(bool pvp = false)
    {
        Game.Start(pvp);
    }

    protected void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            // Each command returns how long to wait; one frame runs before that wait, so even
            // "wait 0" advances one frame.
            float wait = Game.Run(command);
            Game.Frame();
            Game.Wait(wait);
        }
    }

    protected void Host(bool pvp = false)
    {
        Start(pvp);
        // 1.5 seconds lets the hosted match spawn the local player and the first wave.
        Run("host", "wait 1.5");
    }

    protected GameManager Gm
    {
        get { return GameManager.instance; }
    }

    protected PlayerController Player
    {
        get { return Game.LocalPlayer.GetComponent<PlayerController>(); }
    }

    protected float Gold
    {
        get { return Gm.FetchLocalPlayerMatchInfo().gold; }
    }

    protected string Printed
    {
        get { return output.ToString(); }
    }

    protected static T[] All<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }

    protected EnemyController SpawnEnemy(int kind, Vector3 position)
    {
        // kind indexes the wave template's enemy list; the tests use 0, 1 and 2 for zombie,
        // crawler and devil. NetworkObject.Spawn needs a running server, so this is called after
        // Host.
        GameObject enemy = UnityEngine.Object.Instantiate(Gm.waveTemplate.enemies[kind].enemyPrefab, position, Quaternion.identity);
        enemy.GetComponent<NetworkObject>().Spawn();
        return enemy.GetComponent<EnemyController>();
    }

    public void Dispose()
    {
        // Null-conditional because a test that never started the game may have no NetworkManager.
        NetworkManager.Singleton?.Shutdown();
        Console.SetOut(console);
    }
}
