/*
 * Runs one networked match: the server keeps a replicated scoreboard, a match clock and an enemy
 * wave counter, and every client handles its own HUD, menus, shop, loadout and settings. Network
 * callbacks registered in Start fill the scoreboard as clients join and trim it as they leave.
 * Update drives everything each frame, and on the server it ends the match either by the clock or
 * by reaching victoryWave, depending on disableWaveSpawning. Sounds, effects, gold changes and
 * deployables go from client to server through ServerRpcs, and the server sends them on to clients
 * through ClientRpcs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static DeployableSO;
using static ShopItemSO;
using static UtilityItemSO;
using TMPro;
using Steamworks;
public class GameManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton set in Awake; other code reaches shared state through GameManager.instance.
    /// </summary>
    public static GameManager instance;
    [Header("Player Settings")]
    public List<GameObject> players;
    public List<PlayerController> pcs;
    public GameObject localPlayer;
    /// <summary>
    /// Set once, from the first connect callback, to the PlayerController this machine owns.
    /// Update, the menus and the shop dereference it, so they need a connection first.
    /// </summary>
    PlayerController localPC;
    [Header("Sound Effect Settings")]
    public List<SFXParameters> soundEffects;
    public GameObject soundPrefab;
    [Header("Particle Effect Settings")]
    public List<VFXParameters> vfxList;
    [Header("Wave Settings")]
    public NetworkVariable<int> currentWave;
    /// <summary>
    /// Counts down every server frame; StartNextWave sets it to 1, so a new wave waits at least one
    /// second after the previous spawn.
    /// </summary>
    public float waveDelayTimer = 0;
    public EnemySpawner[] enemySpawners;
    public WaveTemplate waveTemplate;
    bool isGameFinished;
    public TextMeshProUGUI waveCounterUI;
    /// <summary>
    /// When true, the server runs the timed match instead of waves; when false, waves run and the
    /// clock is never decremented.
    /// </summary>
    public bool disableWaveSpawning;
    [Serializable]
    public class WaveContents
    {
        public List<EnemyUnit> enemies;
    }
    [Serializable]
    public class EnemyUnit
    {
        public GameObject enemyPrefab;
        public int unitCount;
    }
    [Serializable]
    public class WaveTemplate
    {
        public List<EnemyTemplate> enemies;
    }
    [Serializable]
    public class EnemyTemplate
    {
        public GameObject enemyPrefab;
        /// <summary>
        /// Enemies added per wave after startWave; see SpawnWave for the rounding.
        /// </summary>
        public float multiplier;
        public int startWave;
    }
    [Header("Respawn Settings")]
    public Transform[] respawnPoints;
    [Header("References")]
    public GameObject winText;
    public RectTransform playerHealthbar;
    [Header("Multiplayer Settings")]
    public NetworkList<PlayerMatchInfo> playerMatchInfos;
    public NetworkVariable<bool> matchHasStarted;
    public NetworkVariable<bool> matchOver;
    /// <summary>
    /// Reaching this wave number ends the match as a win, so only waves 1 to victoryWave-1 ever
    /// spawn.
    /// </summary>
    public int victoryWave = 5;
    public float matchTime = 300.0f;
    /// <summary>
    /// Stays 0 until ServerStarted copies matchTime into it; its value is in seconds.
    /// </summary>
    NetworkVariable<float> curMatchTime = new NetworkVariable<float>(0.0f);
    public TextMeshProUGUI matchTimerUI;
    public TextMeshProUGUI leaderboard;
    public struct PlayerMatchInfo : INetworkSerializable, System.IEquatable<PlayerMatchInfo>
    {
        public int nicknameCode;
        public int score;
        public int clientID;
        public float gold;
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref nicknameCode);
            serializer.SerializeValue(ref score);
            serializer.SerializeValue(ref clientID);
            serializer.SerializeValue(ref gold);
        }

        /// <summary>
        /// Value equality over all four fields, gold included with exact float comparison.
        /// NetworkList Remove and IndexOf use it to find entries, so two entries with identical
        /// fields cannot be told apart.
        /// </summary>
        public bool Equals(PlayerMatchInfo other)
        {
            return nicknameCode == other.nicknameCode && score == other.score && clientID == other.clientID && gold == other.gold;
        }
        public override bool Equals(object obj)
        {
            return obj is PlayerMatchInfo other && Equals(other);
        }
        public override int GetHashCode()
        {
            return System.HashCode.Combine(nicknameCode, score, clientID, gold);
        }
    }
    [Header("UI Settings")]
    public Image deathOverlayUI;
    public TextMeshProUGUI magCounter;
    public GameObject hudParent;
    [Header("IngameSettings")]
    public Slider lookSensitivitySlider;
    public GameObject ingameSettingsParent;
    GameSettings gameSettings;
    bool isEscapeMenuOpen;
    [Header("Weapon Settings")]
    public List<WeaponScriptableObject> starterWeapons;
    public WeaponScriptableObject[] weapons;
    public List<WeaponScriptableObject> allWeapons;
    [Header("Utility Settings")]
    public List<UtilityItemSO> utilityItems;
    public List<UtilityItemSO> allUtilityItems;
    [Header("Deployable Settings")]
    public List<DeployableSO> allDeployables;
    [Header("General Settings")]
    public LayerMask levelLayermask;
    public LayerMask targetEnemiesLayerMask;
    public LayerMask targetPlayerLayerMask;
    [Header("Shop Settings")]
    public GameObject shopUI;
    public bool isShopOpen;
    public ShopManager shopManager;
    [Header("Networking Settings")]
    public bool isUsingSteam;
    public UnityTransport transport;
    [System.Serializable]
    public class GameSettings
    {
        public float lookSensitivity;
        public GameSettings(float lookSensitivity)
        {
            this.lookSensitivity = lookSensitivity;
        }
    }

    /// <summary>
    /// A second instance destroys only this component and still goes on to run the remaining lines.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(this);
        }
        else
        {
            instance = this;
        }
        playerMatchInfos = new NetworkList<PlayerMatchInfo>();
        currentWave.Value = 0;
        // The loadout is a copy of the starter list, so purchases and upgrades that overwrite
        // slots leave starterWeapons unchanged.
        weapons = starterWeapons.ToArray();
    }
    #region Basic Functions

    /// <summary>
    /// Expects the local client to already have an entry; on a miss GetPlayerMatchInfoIndex returns
    /// -1 and that is used directly as the index.
    /// </summary>
    public PlayerMatchInfo FetchLocalPlayerMatchInfo()
    {
        return playerMatchInfos[GetLocalPlayerMatchInfoIndex()];
    }

    /// <summary>
    /// Matches by clientID, not list position. NetworkList elements are structs, so the entry is
    /// copied, changed and written back, and the write marks it for replication.
    /// </summary>
    public void IncrementScore(int playerIndex)
    {
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if (playerMatchInfos[i].clientID == playerIndex)
            {
                PlayerMatchInfo temp = playerMatchInfos[i];
                temp.score++;
                playerMatchInfos[i] = temp;
            }
            Debug.Log(playerMatchInfos[i].clientID + "'s score is: " + playerMatchInfos[i].score);
        }
    }

    /// <summary>
    /// Pass a negative amount to spend gold; UpgradeWeapon and BuyItem do this through
    /// AddGoldServerRPC.
    /// </summary>
    public void AddGold(int playerIndex, float gold)
    {
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if (playerMatchInfos[i].clientID == playerIndex)
            {
                PlayerMatchInfo temp = playerMatchInfos[i];
                temp.gold += gold;
                playerMatchInfos[i] = temp;
                Debug.Log(playerMatchInfos[i].clientID + "'s gold is: " + playerMatchInfos[i].gold);
            }
        }
    }

    /// <summary>
    /// RequireOwnership is false so any client can ask the server to change any player's gold.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void AddGoldServerRPC(int playerIndex, float gold)
    {
        AddGold(playerIndex, gold);
    }


    #endregion
    /// <summary>
    /// Connect callback. On the server it appends a scoreboard entry (score 0, gold 0, nicknameCode
    /// -1) and caches the new player object. On every machine it captures the local player the
    /// first time it runs, so later connections on a host do not overwrite it.
    /// </summary>
    void ClientStart(ulong playerID)
    {
        if (IsServer)
        {
            PlayerMatchInfo tempInfo = new PlayerMatchInfo();
            tempInfo.score = 0;
            tempInfo.clientID = (int)playerID;
            tempInfo.nicknameCode = -1;
            playerMatchInfos.Add(tempInfo);
            players.Add(NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.gameObject);
            pcs.Add(NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.GetComponent<PlayerController>());
        }

        //Set localPlayer to client once spawned
        if (localPlayer == null)
        {
            localPC = NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerController>();
            localPlayer = localPC.gameObject;
        }

        Application.targetFrameRate = 165;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void ClientDisconnected(ulong playerID)
    {
        if (IsServer)
        {
            // Destroyed Unity objects compare equal to null, so stale entries for the departing
            // player are purged first.
            pcs.RemoveAll(item => item == null);
            foreach (PlayerController pc in pcs)
            {
                if (pc.OwnerClientId == playerID)
                {
                    pcs.Remove(pc);
                    // Leaving the loop right after Remove matters, because changing a collection
                    // while foreach walks it invalidates the enumerator.
                    break;
                }
            }
            players.RemoveAll(item => item == null);
            foreach (GameObject player in players)
            {
                if (player.GetComponent<NetworkObject>().OwnerClientId == playerID)
                {
                    players.Remove(player);
                    break;
                }
            }
            // The scoreboard entry is removed by value, which relies on PlayerMatchInfo.Equals
            // matching the entry found.
            foreach (PlayerMatchInfo playerInfo in playerMatchInfos)
            {
                if (playerInfo.clientID == (int)playerID)
                {
                    playerMatchInfos.Remove(playerInfo);
                    break;
                }
            }
        }

    }
    /// <summary>
    /// Runs when hosting begins, so the match starts and the clock is armed immediately.
    /// </summary>
    void ServerStarted()
    {
        curMatchTime.Value = matchTime;
        matchOver.Value = false;
        matchHasStarted.Value = true;
    }
    /// <summary>
    /// Needs NetworkManager.Singleton to exist already. LoadSettings runs here so the slider shows
    /// saved or default sensitivity before any menu opens.
    /// </summary>
    void Start()
    {
        NetworkManager.Singleton.OnClientConnectedCallback += ClientStart;
        NetworkManager.Singleton.OnServerStarted += ServerStarted;
        NetworkManager.Singleton.OnClientDisconnectCallback += ClientDisconnected;
        LoadSettings();
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isEscapeMenuOpen)
            {
                CloseEscapeMenu();
            }
            else
            {
                OpenEscapeMenu();
            }
        }
        // B toggles the shop; like Escape, it freezes the local player and frees the cursor while
        // open.
        if (Input.GetKeyDown(KeyCode.B))
        {
            if (isShopOpen)
            {
                CloseShop();
            }
            else
            {
                OpenShop();
            }
        }
        if (localPC != null)
            playerHealthbar.sizeDelta = new Vector2(100f * (localPC.health.Value) / localPC.maxHealth, 100);

        // H and J are keyboard shortcuts for hosting and for joining a host on this machine.
        if (Input.GetKeyDown(KeyCode.H))
        {
            HostGame();
        }
        if (Input.GetKeyDown(KeyCode.J))
        {
            JoinGame("127.0.0.1");
        }
        LeaderboardUpdate();
        matchTimerUI.text = "Match Time Remaining: " + ((int)(curMatchTime.Value));
        // Timed mode: the server counts down, and the first frame at or below zero while the match
        // is running picks a winner, announces it and schedules ResetMatch 4 seconds later.
        if (IsServer && disableWaveSpawning)
        {
            {
                curMatchTime.Value -= Time.deltaTime;
                if (curMatchTime.Value <= 0 && matchHasStarted.Value)
                {
                    if (matchOver.Value == false)
                    {
                        matchOver.Value = true;
                        // Strict less-than keeps the earliest entry on a tie, and the -1 start
                        // lets a score of 0 win. With no entries winnerID stays -1, and the text
                        // reads Player_-1.
                        int winnerScore = -1;
                        int winnerID = -1;
                        for (int i = 0; i < playerMatchInfos.Count; i++)
                        {
                            if (winnerScore < playerMatchInfos[i].score)
                            {
                                winnerScore = playerMatchInfos[i].score;
                                winnerID = playerMatchInfos[i].clientID;
                            }
                        }
                        CloseMatchClientRPC("Player_" + winnerID + " Wins!");
                        Invoke("ResetMatch", 4);
                    }
                }
            }
        }
        if (IsServer && !disableWaveSpawning)
        {
            waveDelayTimer -= Time.deltaTime;
            // A new wave starts only when no EnemyController is left in the scene, the delay has
            // run out and the match is running and not over.
            if (FindObjectOfType<EnemyController>() == null && waveDelayTimer < 0 && !matchOver.Value && matchHasStarted.Value)
            {
                StartNextWave();
            }
        }
        if (matchHasStarted.Value == true)
        {
            waveCounterUI.text = "Wave: " + currentWave.Value + "/" + victoryWave;
            // Needs localPC to be set; matchHasStarted can be true before this client has
            // connected.
            if (localPC.curGun != null)
                magCounter.text = localPC.curGun.curMagazineCount + "/" + localPC.curGun.magazineCount;
        }
    }
    /// <summary>
    /// With isUsingSteam set, the transport already configured on NetworkManager is used as is.
    /// </summary>
    public void HostGame()
    {
        if (isUsingSteam)
        {

        }
        else
        {
            NetworkManager.Singleton.NetworkConfig.NetworkTransport = instance.transport;
        }
        NetworkManager.Singleton.StartHost();
    }

    /// <summary>
    /// Without Steam, the argument is an IP address and the port is fixed at 7777. With Steam it is
    /// parsed as a numeric Steam ID, and StartClient runs whatever the parse result.
    /// </summary>
    public void JoinGame(string ip)
    {
        if (instance.isUsingSteam)
        {
            ulong steamID;
            if (ulong.TryParse(ip, out steamID))
            {
            }
        }
        else
        {
            instance.transport.SetConnectionData(ip, 7777);
            NetworkManager.Singleton.NetworkConfig.NetworkTransport = instance.transport;
        }

        NetworkManager.Singleton.StartClient();
    }

    void OpenEscapeMenu()
    {
        localPC.isFrozen = true;
        Cursor.lockState = CursorLockMode.None;
        isEscapeMenuOpen = true;
        ingameSettingsParent.SetActive(true);
    }

    /// <summary>
    /// Closing the escape menu is the point where settings are saved, so slider changes persist
    /// only after the menu closes.
    /// </summary>
    void CloseEscapeMenu()
    {
        localPC.isFrozen = false;
        Cursor.lockState = CursorLockMode.Locked;
        isEscapeMenuOpen = false;
        ingameSettingsParent.SetActive(false);
        SaveSettings();
    }

    /// <summary>
    /// Rebuilt every frame, one line per scoreboard entry. Ping comes from the transport's
    /// round-trip time for that client id and stays -1 when isUsingSteam is set.
    /// </summary>
    void LeaderboardUpdate()
    {
        string newText = "";
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {

            float ping = -1.0f;
            if (isUsingSteam)
            {
            }
            else
            {
                ping = transport.GetCurrentRtt((ulong)playerMatchInfos[i].clientID);
            }

            newText += "Player_" + playerMatchInfos[i].clientID + " | " + playerMatchInfos[i].score + " kills | " +
                                   playerMatchInfos[i].gold + " Gold | " + ping + " ms \n";
        }
        leaderboard.text = newText;
    }
    #region weapon
    /// <summary>
    /// Applies the first upgrade whose slot and current weapon match and whose cost the replicated
    /// gold covers. The weapon swaps locally, and the server is asked to subtract the cost. The
    /// held weapon is re-equipped and the shop closes whether or not an upgrade was applied.
    /// </summary>
    public void UpgradeWeapon(int weaponIndex)
    {
        int pIndex = GetLocalPlayerMatchInfoIndex();
        foreach (global::UpgradeOption upgrade in upgrades)
        {
            if (upgrade.weaponSlot == weaponIndex)
            {
                // Comparing with the weapon currently in the slot lets upgrades chain: each output
                // can be the input of a later entry.
                if (upgrade.input == weapons[weaponIndex])
                {
                    if (upgrade.upgradeCost <= playerMatchInfos[pIndex].gold)
                    {
                        weapons[weaponIndex] = upgrade.output;
                        AddGoldServerRPC(playerMatchInfos[pIndex].clientID, -upgrade.upgradeCost);
                        break;
                    }
                    else
                    {
                    }
                }
            }
        }
        // Swapping to the current index reloads the held weapon from the slot, so a replaced
        // weapon takes effect right away.
        localPC.SwapWeapon(localPC.curWeaponIndex.Value, localPC.curWeaponIndex.Value);
        CloseShop();
    }

    /// <summary>
    /// The price check reads this client's copy of the replicated gold, and the deduction is
    /// requested from the server. A weapon lands in the slot numbered by its weaponType, while
    /// utility items and deployables are appended.
    /// </summary>
    public void BuyItem(ShopItemSO item)
    {
        int pIndex = GetLocalPlayerMatchInfoIndex();
        if (item.value > playerMatchInfos[pIndex].gold)
        {
            Debug.Log("Not enough gold to buy!");
            return;
        }
        AddGoldServerRPC(playerMatchInfos[pIndex].clientID, -item.value);
        if (item.itemType == ItemType.Weapon)
        {
            weapons[(int)item.weapon.weaponType] = item.weapon;
            localPC.SwapWeapon(localPC.curWeaponIndex.Value, localPC.curWeaponIndex.Value);
        }
        if (item.itemType == ItemType.UtilityItem)
        {
            utilityItems.Add(item.utilityItem);
        }
        if (item.itemType == ItemType.Deployable)
        {
            localPC.deployables.Add(item.deployable);
        }
        CloseShop();

    }
    #endregion
    #region Shop
    void CloseShop()
    {
        localPC.isFrozen = false;
        Cursor.lockState = CursorLockMode.Locked;
        isShopOpen = false;
        shopUI.SetActive(false);
        hudParent.SetActive(true);
    }

    void OpenShop()
    {
        localPC.isFrozen = true;
        Cursor.lockState = CursorLockMode.None;
        isShopOpen = true;
        shopUI.SetActive(true);
        hudParent.SetActive(false);
        shopManager.UpdateShop();
    }
    #endregion

    /// <summary>
    /// Looks up by NetworkManager.Singleton.LocalClientId, which identifies this machine's own
    /// player.
    /// </summary>
    int GetLocalPlayerMatchInfoIndex()
    {
        return GetPlayerMatchInfoIndex(NetworkManager.Singleton.LocalClientId);
    }

    public int GetPlayerMatchInfoIndex(ulong clientID)
    {
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if (playerMatchInfos[i].clientID == (int)clientID)
            {
                // IndexOf returns the first entry equal in every field, which is the entry at i
                // unless an earlier entry has identical fields.
                return playerMatchInfos.IndexOf(playerMatchInfos[i]);
            }
        }
        return -1;
    }

    [ClientRpc]
    void CloseMatchClientRPC(string winnerText)
    {
        winText.SetActive(true);
        winText.GetComponent<TextMeshProUGUI>().text = winnerText;
    }
    /// <summary>
    /// Runs on every client at reset: each one respawns its own local player and hides the win
    /// text.
    /// </summary>
    [ClientRpc]
    void StartMatchClientRPC()
    {
        RespawnPlayer();
        winText.SetActive(false);
    }

    /// <summary>
    /// Server-side; called by name through Invoke 4 seconds after a win. It restarts the clock and
    /// waves and zeroes every score and gold before clients respawn.
    /// </summary>
    public void ResetMatch()
    {
        curMatchTime.Value = matchTime;
        currentWave.Value = 0;
        matchOver.Value = false;
        matchHasStarted.Value = true;
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            PlayerMatchInfo temp = playerMatchInfos[i];
            temp.score = 0;
            temp.gold = 0;
            playerMatchInfos[i] = temp;
        }
        StartMatchClientRPC();
    }

    /// <summary>
    /// Picks the first SFXParameters with a matching name (First throws if none match) and plays a
    /// random clip, where Random.Range with ints excludes the upper bound. The reverb value is used
    /// as spatialBlend, and volume scales the prefab's own level. The source is destroyed after 10
    /// seconds.
    /// </summary>
    public void PlaySound(string soundID, Vector3 pos, bool propagate = true)
    {
        GameObject newSoundSource = Instantiate(soundPrefab, pos, Quaternion.identity);
        AudioSource audio = newSoundSource.GetComponent<AudioSource>();
        SFXParameters tempSfx = soundEffects.Where(x => x.sfxName == soundID).First();
        audio.clip = tempSfx.clip[UnityEngine.Random.Range(0, tempSfx.clip.Length)];
        audio.spatialBlend = tempSfx.reverb;
        audio.volume *= tempSfx.volume;
        audio.Play();
        Destroy(newSoundSource, 10);
        // Propagating sends the sound through the server to other clients; the origin id lets the
        // first client skip it, since it already played the sound.
        if (propagate)
            SpawnSoundServerRPC(soundID, pos, NetworkManager.Singleton.LocalClientId);
    }

    [Serializable]
    public class SFXParameters
    {
        public string sfxName;
        public AudioClip[] clip;
        public float volume = 1f;
        public float reverb = 1f;
    }

    [ServerRpc(RequireOwnership = false)]
    void SpawnSoundServerRPC(string effectIndex, Vector3 pos, ulong originID)
    {
        SpawnSoundClientRPC(effectIndex, pos, originID);
    }

    [ClientRpc]
    void SpawnSoundClientRPC(string effectIndex, Vector3 pos, ulong originID)
    {
        if (originID == NetworkManager.Singleton.LocalClientId)
            return;
        // Passing false stops relayed sounds from being sent back out again.
        PlaySound(effectIndex, pos, false);
    }
    /// <summary>
    /// Plays only on the client whose id equals targetID; every other client returns early.
    /// </summary>
    [ClientRpc]
    public void SpawnSoundTargetedClientRPC(string effectIndex, Vector3 pos, ulong targetID)
    {
        if (targetID != NetworkManager.Singleton.LocalClientId)
            return;
        PlaySound(effectIndex, pos, false);
    }

    /// <summary>
    /// Same lookup-and-relay pattern as PlaySound; effects are destroyed after 4 seconds.
    /// </summary>
    public void SpawnEffect(string vfxId, Vector3 pos, bool propagate = true)
    {
        VFXParameters tempVFX = vfxList.Where(x => x.vfxName == vfxId).First();
        GameObject effect = Instantiate(tempVFX.effect, pos, Quaternion.identity);
        Destroy(effect, 4);
        if (propagate)
        {
            SpawnEffectServerRPC(vfxId, pos, NetworkManager.Singleton.LocalClientId);
        }
    }

    [Serializable]
    public class VFXParameters
    {
        public string vfxName;
        public GameObject effect;
    }

    [ServerRpc(RequireOwnership = false)]
    void SpawnEffectServerRPC(string vfxId, Vector3 pos, ulong originID)
    {
        SpawnEffectClientRPC(vfxId, pos, originID);
    }

    [ClientRpc]
    void SpawnEffectClientRPC(string vfxId, Vector3 pos, ulong originID)
    {
        if (originID == NetworkManager.Singleton.LocalClientId)
            return;
        SpawnEffect(vfxId, pos, false);
    }
    [ClientRpc]
    public void SpawnEffectTargetedClientRPC(string vfxId, Vector3 pos, ulong targetID)
    {
        if (targetID != NetworkManager.Singleton.LocalClientId)
            return;
        SpawnEffect(vfxId, pos, false);
    }

    //Wave 
    void StartNextWave()
    {
        // Incrementing first means the check sees the new wave number; with victoryWave 5, the
        // fifth call ends the match instead of spawning.
        currentWave.Value++;
        if (currentWave.Value == victoryWave)
        {
            waveCounterUI.text = "";
            PlayerWins();
            return;
        }
        waveDelayTimer = 1;
        SpawnWave();
    }
    /// <summary>
    /// Runs on the server; it shows the win text there directly and on clients through the RPC,
    /// then schedules ResetMatch like the timed mode does.
    /// </summary>
    void PlayerWins()
    {
        winText.SetActive(true);
        matchOver.Value = true;
        CloseMatchClientRPC("You Win!");
        Invoke("ResetMatch",4);
    }
    void GoToMenu()
    {
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Builds each wave from the template. Count is round((wave - startWave) * multiplier), floored
    /// at 0: wave 5, startWave 2, multiplier 1.2 gives 3.6, so 4 units, and at wave 1 the same
    /// enemy gets 0. Every spawner receives the same contents.
    /// </summary>
    void SpawnWave()
    {
        WaveContents newWaveContents = new WaveContents();
        newWaveContents.enemies = new List<EnemyUnit>();
        for (int i = 0; i < waveTemplate.enemies.Count; i++)
        {
            EnemyUnit newEnemy = new EnemyUnit();
            newEnemy.enemyPrefab = waveTemplate.enemies[i].enemyPrefab;
            newEnemy.unitCount = Mathf.RoundToInt(Mathf.Max((currentWave.Value - waveTemplate.enemies[i].startWave), 0) * waveTemplate.enemies[i].multiplier);
            newWaveContents.enemies.Add(newEnemy);
        }
        Debug.Log(newWaveContents.enemies.Count);
        for (int i = 0; i < enemySpawners.Length; i++)
        {
            enemySpawners[i].SpawnWave(newWaveContents);
            // Spawn delay shrinks as waves advance: with victoryWave 5, wave 1 uses 0.9 of
            // spawnDelay and wave 4 uses 0.3. The float cast avoids integer division, which would
            // give 0.
            enemySpawners[i].curSpawnDelay = enemySpawners[i].spawnDelay * (1.1f - (currentWave.Value / (float)victoryWave));
        }
    }

    /// <summary>
    /// Moves the local player to a random respawn point and resets the loadout to the starter
    /// weapons on this client; the server restores health and zeroes gold.
    /// </summary>
    public void RespawnPlayer()
    {
        localPC.transform.position = respawnPoints[UnityEngine.Random.Range(0, respawnPoints.Length)].position;
        weapons = starterWeapons.ToArray();
        RespawnPlayerServerRPC(localPC.OwnerClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void RespawnPlayerServerRPC(ulong playerID)
    {
        PlayerController playerPC = NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.GetComponent<PlayerController>();
        playerPC.health.Value = playerPC.maxHealth;
        int index = GetPlayerMatchInfoIndex(playerID);
        // GetPlayerMatchInfoIndex must find the player here, since its result is used directly as
        // the index.
        PlayerMatchInfo tempInfo = playerMatchInfos[index];
        tempInfo.gold = 0;
        playerMatchInfos[index] = tempInfo;
    }

    public void SetDeathOverlay(Color color)
    {
        deathOverlayUI.color = color;
    }

    public void SetQuality()
    {

    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void LeaveMatch()
    {
        NetworkManager.Singleton.Shutdown();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Only the deployable's position in allDeployables crosses the network, so every machine needs
    /// the same list in the same order; an unlisted deployable gives index -1.
    /// </summary>
    public void DeployDeployable(DeployableSO deployable, Vector3 pos)
    {
        DeployDeployableServerRPC(allDeployables.IndexOf(deployable), pos);
    }
    [ServerRpc(RequireOwnership = false)]
    void DeployDeployableServerRPC(int deployableIndex, Vector3 pos)
    {
        DeployableSO deployable = allDeployables[deployableIndex];
        GameObject newDeployable = Instantiate(deployable.deployablePrefab, pos, Quaternion.identity);
        // Spawning the new NetworkObject on the server makes it appear on all clients.
        newDeployable.GetComponent<NetworkObject>().Spawn();
    }

    #region GameSettings

    /// <summary>
    /// Reads the slider into gameSettings and writes it as indented JSON to GameSettings.json in
    /// the persistent data folder. It requires gameSettings to be set, which Start does through
    /// LoadSettings.
    /// </summary>
    public void SaveSettings()
    {
        gameSettings.lookSensitivity = lookSensitivitySlider.value;
        string path = Application.persistentDataPath + "/GameSettings.json";
        string json = JsonUtility.ToJson(gameSettings, true);
        File.WriteAllText(path, json);
    }
    public void LoadSettings()
    {
        // Define the path to the file using Application.persistentDataPath.
        string path = Application.persistentDataPath + "/GameSettings.json";

        // Check if the file exists before attempting to load.
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);

            GameSettings settings = JsonUtility.FromJson<GameSettings>(json);
            gameSettings = settings;
        }
        // Runs even when no file exists; ApplyGameSettings then falls back to a sensitivity of
        // 1.0.
        ApplyGameSettings();
    }

    void ApplyGameSettings()
    {
        if (gameSettings == null)
        {
            gameSettings = new GameSettings(1.0f);
        }
        lookSensitivitySlider.value = gameSettings.lookSensitivity;
    }
    #endregion

    #region Upgrades
    /// <summary>
    /// Describes a single upgrade: the weapon expected in weaponSlot, what replaces it, and its
    /// gold cost.
    /// </summary>
    [Serializable]
    public class UpgradeOption
    {
        public WeaponScriptableObject input;
        public WeaponScriptableObject output;
        public int weaponSlot;
        public int upgradeCost;
    }
    /// <summary>
    /// UpgradeWeapon scans this list in order; note it is typed with the top-level
    /// global::UpgradeOption.
    /// </summary>
    public List<global::UpgradeOption> upgrades = new List<global::UpgradeOption>();
    #endregion
}
