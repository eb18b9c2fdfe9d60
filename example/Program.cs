/*
 * Stdin lines are read on a background thread into a queue. The main loop takes at most one line
 * per pass, runs it through Game.Run and then advances one frame on a fixed Time.frameStep
 * schedule. A nonzero result from Run blocks further commands until that many seconds pass, while
 * frames keep running. Start must run first: it gives Host the scene builders and loads scene 0
 * before the first frame.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host program: it loads the scenes, runs the frames and turns typed commands into what a player would do.
public static class Game
{
    /// <summary>
    /// Set by an input Look command. The next Frame then sends a Look action of (0, 0) right after
    /// Host.Frame, so the look values reach the game for one frame only.
    /// </summary>
    static bool resetLook;

    public static void Start(bool pvp)
    {
        Host.RegisterScenes(Scenes.Menu, () => Scenes.Game(pvp));
        // Index 0 is Scenes.Menu, the first builder passed to RegisterScenes. The game scene's
        // lambda captures pvp for when index 1 is loaded.
        SceneManager.LoadScene(0);
        Frame();
    }

    public static void Frame()
    {
        Host.Frame();
        // This is checked after Host.Frame, so the frame just run still sees the look values the
        // command sent.
        if (resetLook)
        {
            resetLook = false;
            SendInput("Look", 0, 0);
        }
    }

    public static void Wait(float seconds)
    {
        // This counts 60 frames per second instead of using Time.frameStep, and a fraction rounds
        // up: 0.51 s gives 30.6, so i runs from 0 to 30, which is 31 frames.
        for (int i = 0; i < seconds * 60; i++)
        {
            Frame();
        }
    }

    public static GameObject LocalPlayer
    {
        get { return NetworkManager.Singleton?.LocalClient?.PlayerObject?.gameObject; }
    }

    static void SendInput(string action, float x, float y)
    {
        if (LocalPlayer != null)
        {
            Host.SendAction(LocalPlayer, action, x, y);
        }
    }

    static float Number(string[] words, int index, float fallback)
    {
        // A missing word gives the fallback. A word that is not a number throws FormatException,
        // which Main catches and prints. Invariant culture makes a dot the decimal separator
        // whatever the machine's locale.
        return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : fallback;
    }

    // Runs one command and returns how many seconds to hold the next one back.
    public static float Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return 0;
        }
        // This is cut from the trimmed line rather than joined from words, so inner spacing
        // survives and names like Marksman Rifle or an address pass whole.
        string rest = line.Trim().Substring(words[0].Length).Trim();
        MainMenuManager menu = UnityEngine.Object.FindObjectOfType<MainMenuManager>();
        if (menu == null && (words[0] == "host" || words[0] == "join" || words[0] == "play"))
        {
            Console.WriteLine("The main menu is not open");
            return 0;
        }
        switch (words[0])
        {
            case "host":
                menu.HostServer();
                break;
            case "join":
                menu.ipField.text = rest;
                menu.JoinServer();
                break;
            case "play":
                menu.GoToGame();
                break;
            case "key":
                Host.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            case "input":
                // With no numbers the action gets x = 1 and y = 0, so input Fire sends (1, 0).
                SendInput(words[1], Number(words, 2, 1), Number(words, 3, 0));
                resetLook = words[1] == "Look";
                break;
            case "buy":
                // The name must equal itemName exactly. FindObjectsOfType skips inactive objects,
                // so listings in a hidden shop are not found.
                ShopListingUI listing = UnityEngine.Object.FindObjectsOfType<ShopListingUI>().FirstOrDefault(l => l.item.itemName == rest);
                if (listing == null)
                {
                    Console.WriteLine("No listing " + rest + " in the open shop");
                }
                listing?.Buy();
                break;
            case "upgrade":
                GameManager.instance.UpgradeWeapon(int.Parse(words[1]));
                break;
            case "sensitivity":
                GameManager.instance.lookSensitivitySlider.value = Number(words, 1, 1);
                break;
            case "leave":
                GameManager.instance.LeaveMatch();
                break;
            case "quit":
                if (GameManager.instance != null)
                {
                    GameManager.instance.QuitGame();
                }
                else
                {
                    Application.Quit();
                }
                break;
            case "refresh":
                ServerBrowser.instance.RefreshLobbyList();
                break;
            case "select":
                // Rows are numbered from 1 in FindObjectsOfType order. Passing 0, or a number past
                // the count, throws, and Main prints the error.
                UnityEngine.Object.FindObjectsOfType<ServerListUIElement>()[int.Parse(words[1]) - 1].SelectThis();
                break;
            case "joinlobby":
                ServerBrowser.instance.JoinSelectedLobby();
                break;
            case "scroll":
                Host.FeedAxis("Mouse ScrollWheel", Number(words, 1, 0));
                break;
            case "mouse":
                Host.FeedAxis("Mouse X", Number(words, 1, 0));
                Host.FeedAxis("Mouse Y", Number(words, 2, 0));
                break;
            case "wait":
                // This is the only case that returns a nonzero value.
                return Number(words, 1, 0);
            case "show":
                Show();
                break;
            case "seed":
                UnityEngine.Random.InitState(int.Parse(words[1]));
                break;
            default:
                Console.WriteLine("Unknown command " + words[0]);
                break;
        }
        return 0;
    }

    static void Show()
    {
        foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.text != ""))
        {
            Console.WriteLine("[text] " + text.name + ": " + text.text.TrimEnd());
        }
        foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
        {
            Console.WriteLine("[slider] " + slider.name + ": " + slider.value);
        }
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
        {
            Console.WriteLine("[image] " + image.name + ": " + image.color + (image.enabled ? " shown" : " hidden"));
        }
        if (GameManager.instance != null && GameManager.instance.playerHealthbar.gameObject.activeInHierarchy)
        {
            Console.WriteLine("[healthbar] " + GameManager.instance.playerHealthbar.sizeDelta.x + "%");
        }
        Console.WriteLine("[cursor] " + Cursor.lockState);
        foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
        {
            Console.WriteLine("[camera] " + cam.name + " at " + cam.transform.position + " facing " + cam.transform.eulerAngles);
        }
        if (LocalPlayer != null)
        {
            PlayerController pc = LocalPlayer.GetComponent<PlayerController>();
            Console.WriteLine("[player] at " + pc.transform.position + ", health " + pc.health.Value + ", gun " + pc.curGun?.weaponName);
        }
        EnemyController[] enemies = UnityEngine.Object.FindObjectsOfType<EnemyController>();
        // Only enemies with health above 0 are counted, while the loop below lists every enemy
        // found, including dead ones.
        Console.WriteLine("[enemies] " + enemies.Count(e => e.health.Value > 0) + " alive");
        foreach (EnemyController enemy in enemies)
        {
            Console.WriteLine("[enemy] " + enemy.name + " at " + enemy.transform.position + ", health " + enemy.health.Value);
        }
        foreach (Door door in UnityEngine.Object.FindObjectsOfType<Door>())
        {
            Console.WriteLine("[door] " + door.name + (door.isOpen.Value ? " open" : " closed"));
        }
        foreach (Tower tower in UnityEngine.Object.FindObjectsOfType<Tower>())
        {
            Console.WriteLine("[tower] at " + tower.transform.position);
        }
        foreach (Projectile projectile in UnityEngine.Object.FindObjectsOfType<Projectile>())
        {
            Console.WriteLine("[projectile] " + projectile.name + " at " + projectile.transform.position);
        }
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        // ReadLine blocks, so it runs off the frame loop. The thread ends at end of input, and
        // being a background thread it does not keep the process alive.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
        }) { IsBackground = true }.Start();
        Game.Start(args.Contains("--pvp"));
        Stopwatch clock = Stopwatch.StartNew();
        // next is the clock time the next frame is due. holdUntil is the time before which no
        // command is taken.
        double next = 0, holdUntil = 0;
        while (!Host.quitting)
        {
            // The clock is checked first, so no command leaves the queue while a wait is pending.
            if (clock.Elapsed.TotalSeconds >= holdUntil && commands.TryDequeue(out string command))
            {
                try
                {
                    // If Run throws, holdUntil keeps its old value and the loop goes on to the
                    // next frame.
                    holdUntil = clock.Elapsed.TotalSeconds + Game.Run(command);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().Name + ": " + e.Message);
                }
            }
            Game.Frame();
            // next grows by a fixed step from 0 rather than from the current time. When a frame
            // runs late, the sleep is skipped and later frames run back to back until the schedule
            // is met again.
            next += Time.frameStep;
            double sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
        }
    }
}
