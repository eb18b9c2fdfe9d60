/*
 * The scenes are built in code from small helpers. Obj makes a named object at a local position
 * under an optional parent. Prefab hands a fresh object to Host.KeepAsPrefab. Text adds a
 * TextMeshProUGUI child, and Box adds a sized collider and sets the object's layer. Menu wires the
 * main menu, the server browser and a camera rig. Game fills one GameManager with every reference
 * it uses: network manager and player prefab, sounds, effects, HUD, shop, weapons, tower, enemy
 * templates with their animator states, and level geometry.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// Builds the two scenes the engine would load from disk: the main menu (0) and the game (1), with their prefabs and content.
public static class Scenes
{
    /// <summary>
    /// Game turns each layer into a one-bit mask with 1 &lt;&lt; layer; enemyLayer 8 gives mask
    /// 256.
    /// </summary>
    public const int levelLayer = 6, playerLayer = 7, enemyLayer = 8;

    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the position set next is relative to the parent. A null
        // parent leaves the object at the root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Prefab(string name)
    {
        // The result of KeepAsPrefab is what gets returned. Other code copies these templates, as
        // NetworkManager.AddClient does with the player prefab.
        return Host.KeepAsPrefab(new GameObject(name));
    }

    static TextMeshProUGUI Text(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// This sets the layer of the whole object, not only the collider.
    /// </summary>
    static void Box(GameObject go, Vector3 center, Vector3 size, int layer)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        go.layer = layer;
    }

    public static void Menu()
    {
        // The input fields sit on children of the menu object. The join command writes the address
        // into ipField.
        MainMenuManager menu = Obj("MainMenu").AddComponent<MainMenuManager>();
        menu.ipField = Obj("IP", menu.transform).AddComponent<TMP_InputField>();
        menu.nicknameField = Obj("Nickname", menu.transform).AddComponent<TMP_InputField>();

        ServerBrowser browser = Obj("ServerBrowser").AddComponent<ServerBrowser>();
        browser.lobbyTitleText = Text("LobbyTitle", browser.transform);
        browser.lobbyDescriptionText = Text("LobbyDescription", browser.transform);
        browser.serverListParent = Obj("ServerList", browser.transform).transform;
        // This is the server list row template. Its Name and Players texts are wired once, here,
        // on the prefab.
        GameObject row = Prefab("ServerRow");
        ServerListUIElement element = row.AddComponent<ServerListUIElement>();
        element.serverTitle = Text("Name", row.transform);
        element.serverPlayerCount = Text("Players", row.transform);
        browser.serverListElement = row;

        Obj("SteamManager").AddComponent<SteamManager>();

        GameObject rig = Obj("MenuRig", null, 0, 1, -5);
        GameObject cam = Obj("MenuCamera", rig.transform);
        cam.AddComponent<Camera>();
        // The camera is a child of the rig at (0, 1, -5), and the rig itself is MouseLook's
        // playerBody.
        cam.AddComponent<MouseLook>().playerBody = rig.transform;
    }

    static RuntimeAnimatorController Idle()
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController("Idle");
        c.State("Idle", "", 1, null);
        return c;
    }

    /// <summary>
    /// Footstep events come as (time, name) pairs, for example (0.5f, "Footstep"), and are added to
    /// the Walk state.
    /// </summary>
    static RuntimeAnimatorController Walker(string attack, params (float, string)[] footsteps)
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController("Walk");
        c.State("Walk", "", 1, null, footsteps);
        c.Transition("Attack", attack, "Walk");
        return c;
    }

    static GameObject Enemy(string name, float health, float gold, float stop, RuntimeAnimatorController controller, float height = 1.8f)
    {
        GameObject go = Prefab(name);
        // Only the name Devil adds the DevilController subclass. Game depends on this when it
        // calls GetComponent<DevilController> on that prefab.
        EnemyController enemy = name == "Devil" ? go.AddComponent<DevilController>() : go.AddComponent<EnemyController>();
        enemy.maxHealth = health;
        enemy.goldReward = gold;
        enemy.overrideNavRotation = true;
        go.AddComponent<NetworkObject>();
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        go.AddComponent<NetworkAnimator>();
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        agent.stoppingDistance = stop;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NetworkRigidbody>();
        // The body and head boxes stack without overlap. With height 1.8, the body box (center
        // 0.72, size 1.44) spans 0 to 1.44, and the head box at 1.62 with size 0.36 spans 1.44 to
        // 1.8.
        Box(go, new Vector3(0, height * 0.4f, 0), new Vector3(0.8f, height * 0.8f, 0.8f), enemyLayer);
        enemy.rc = go.AddComponent<RagdollController>();
        enemy.attackPoint = Obj("AttackPoint", go.transform, 0, 1, 0.8f).transform;
        GameObject head = Obj("Head", go.transform, 0, height * 0.9f, 0);
        // The head is a separate child with its own collider on the enemy layer and the Head tag,
        // so hits on it differ by tag from body hits. Its kinematic Rigidbody is not moved by
        // physics forces.
        head.tag = "Head";
        head.AddComponent<Rigidbody>().isKinematic = true;
        Box(head, Vector3.zero, new Vector3(0.8f, height * 0.2f, 0.8f), enemyLayer);
        return go;
    }

    static GameObject PlayerPrefab()
    {
        GameObject go = Prefab("Player");
        go.tag = "Player";
        PlayerController pc = go.AddComponent<PlayerController>();
        pc.jumpForce = 300;
        pc.fovSmoothing = 0.005f;
        pc.shootLayerMask = Physics.DefaultRaycastLayers;
        go.AddComponent<NetworkObject>();
        go.AddComponent<Rigidbody>();
        Box(go, new Vector3(0, 0.85f, 0), new Vector3(0.8f, 1.7f, 0.8f), playerLayer);
        go.AddComponent<PlayerInput>().enabled = false;
        pc.cameraHolder = Obj("CameraHolder", go.transform, 0, 1.6f, 0).transform;
        pc.cameraHolder.gameObject.AddComponent<Camera>();
        pc.cameraHolder.gameObject.AddComponent<AudioListener>();
        pc.gunHolder = Obj("GunHolder", pc.cameraHolder, 0.3f, -0.3f, 0.5f).transform;
        RuntimeAnimatorController arms = Idle();
        arms.State("Fire", "", 0.1f, null);
        arms.State("Reload", "Reloading", 1.5f, null);
        arms.Transition("Fire", "Fire");
        arms.Transition("Reload", "Reload");
        Obj("Arms", pc.cameraHolder).AddComponent<Animator>().runtimeAnimatorController = arms;
        // Arms is the only Animator under the camera holder, so anim gets the arms controller with
        // Fire and Reload, not the body's Idle one.
        pc.anim = pc.cameraHolder.GetComponentInChildren<Animator>();
        GameObject body = Obj("Body", go.transform);
        body.AddComponent<Animator>().runtimeAnimatorController = Idle();
        body.AddComponent<SkinnedMeshRenderer>();
        pc.rc = body.AddComponent<RagdollController>();
        pc.thirdPersonParent = body.transform;
        GameObject head = Obj("Head", body.transform, 0, 1.7f, 0);
        head.tag = "Head";
        head.AddComponent<Rigidbody>().isKinematic = true;
        // The player's head box spans 1.5 to 1.9, overlapping the top of the body box, which spans
        // 0 to 1.7.
        Box(head, Vector3.zero, new Vector3(0.9f, 0.4f, 0.9f), playerLayer);
        return go;
    }

    static WeaponScriptableObject Gun(string name, WeaponScriptableObject.WeaponType type, float value, float damage, float fireRate, float magazine, string sound, bool automatic = false, float bullets = 1, float spread = 0.1f)
    {
        // canScope is true only for rifles. The magazine starts full because curMagazineCount is
        // given the same number as magazineCount.
        WeaponScriptableObject w = new WeaponScriptableObject
        {
            weaponName = name, weaponType = type, value = value, damage = damage, fireRate = fireRate,
            magazineCount = magazine, curMagazineCount = magazine, shootSoundID = sound, isAutomatic = automatic,
            bulletsPerShot = bullets, spread = spread, canScope = type == WeaponScriptableObject.WeaponType.Rifle
        };
        w.name = name;
        w.gunPrefab = Prefab(name + "Model");
        return w;
    }

    public static void Game(bool pvp)
    {
        GameObject gmObject = Obj("GameManager");
        GameManager gm = gmObject.AddComponent<GameManager>();
        gmObject.AddComponent<NetworkObject>();
        // In PvP only wave spawning is switched off; the rest of the scene is built the same.
        gm.disableWaveSpawning = pvp;
        gm.levelLayermask = 1 << levelLayer;
        gm.targetPlayerLayerMask = 1 << playerLayer;
        gm.targetEnemiesLayerMask = 1 << enemyLayer;

        NetworkManager nm = Obj("NetworkManager").AddComponent<NetworkManager>();
        gm.transport = nm.gameObject.AddComponent<UnityTransport>();
        nm.NetworkConfig.PlayerPrefab = PlayerPrefab();

        gm.soundPrefab = Prefab("Sound");
        gm.soundPrefab.AddComponent<AudioSource>();
        // Each sound id gets one clip of the same name. These include the shootSoundID values
        // given to guns below: p1, rifle and shotgun.
        foreach (string id in new[] { "p1", "rifle", "shotgun", "hit", "headshot", "heal", "kill_player", "gold", "footstep" })
        {
            gm.soundEffects.Add(new GameManager.SFXParameters { sfxName = id, clip = new[] { new AudioClip { name = id } } });
        }
        foreach (string id in new[] { "impact", "gold", "explosion", "giant_footstep" })
        {
            // Each effect id gets a prefab named id plus Effect, such as impactEffect.
            gm.vfxList.Add(new GameManager.VFXParameters { vfxName = id, effect = Prefab(id + "Effect") });
        }

        Transform hud = Obj("HUD").transform;
        gm.hudParent = hud.gameObject;
        gm.waveCounterUI = Text("WaveCounter", hud);
        gm.matchTimerUI = Text("MatchTimer", hud);
        gm.leaderboard = Text("Leaderboard", hud);
        gm.magCounter = Text("MagCounter", hud);
        gm.playerHealthbar = Obj("HealthBar", hud).AddComponent<RectTransform>();
        // The death overlay starts fully transparent.
        gm.deathOverlayUI = Obj("DeathOverlay").AddComponent<Image>();
        gm.deathOverlayUI.color = Color.clear;
        gm.winText = Text("WinText", null).gameObject;
        gm.winText.SetActive(false);
        gm.ingameSettingsParent = Obj("EscapeMenu");
        gm.lookSensitivitySlider = Obj("LookSensitivity", gm.ingameSettingsParent.transform).AddComponent<Slider>();
        // The escape menu starts inactive. The sensitivity command can still set its slider,
        // because it reaches the slider through GameManager rather than by a search.
        gm.ingameSettingsParent.SetActive(false);

        gm.shopUI = Obj("Shop");
        gm.shopManager = gm.shopUI.AddComponent<ShopManager>();
        gm.shopManager.weaponCategoryParents = new Transform[5];
        for (int i = 0; i < 5; i++)
        {
            gm.shopManager.weaponCategoryParents[i] = Obj("Category" + i, gm.shopUI.transform).transform;
        }
        GameObject listing = Prefab("Listing");
        ShopListingUI listingUI = listing.AddComponent<ShopListingUI>();
        listingUI.weaponName = Text("Name", listing.transform);
        listingUI.price = Text("Price", listing.transform);
        listingUI.noBuyIndicator = Obj("Unaffordable", listing.transform).AddComponent<Image>();
        gm.shopManager.shopListingPrefab = listing;
        // The shop starts inactive. FindObjectsOfType, which the buy command uses, skips anything
        // under it until it is shown.
        gm.shopUI.SetActive(false);

        // The arguments are, in order: name, type, value, damage, fire rate, magazine and sound.
        // The pistol costs 0, deals 10 and holds 15.
        WeaponScriptableObject pistol = Gun("Pistol", WeaponScriptableObject.WeaponType.Pistol, 0, 10, 5, 15, "p1");
        WeaponScriptableObject rifle = Gun("Rifle", WeaponScriptableObject.WeaponType.Rifle, 100, 5, 10, 30, "rifle", true);
        rifle.recoil = 2;
        // The shotgun fires 6 bullets per shot with spread 5, against the defaults of 1 bullet and
        // 0.1.
        WeaponScriptableObject shotgun = Gun("Shotgun", WeaponScriptableObject.WeaponType.Shotgun, 150, 4, 1.5f, 6, "shotgun", false, 6, 5);
        WeaponScriptableObject magnum = Gun("Magnum", WeaponScriptableObject.WeaponType.Pistol, 120, 20, 3, 6, "p1");
        // Starters are three of the six weapons in allWeapons. The magnum is also the output of
        // the upgrade below.
        gm.starterWeapons = new List<WeaponScriptableObject> { pistol, rifle, shotgun };
        gm.allWeapons = new List<WeaponScriptableObject>
        {
            pistol, rifle, shotgun, magnum,
            Gun("Marksman Rifle", WeaponScriptableObject.WeaponType.Rifle, 250, 15, 4, 10, "rifle"),
            Gun("Auto Shotgun", WeaponScriptableObject.WeaponType.Shotgun, 300, 4, 4, 12, "shotgun", true, 6, 5)
        };
        gm.allUtilityItems.Add(new UtilityItemSO { itemName = "Medkit", value = 30, healthGain = 10 });
        // This upgrade is for slot 0, from pistol to magnum, at a cost of 50. The upgrade command
        // passes the slot number to UpgradeWeapon.
        gm.upgrades.Add(new UpgradeOption { weaponSlot = 0, input = pistol, output = magnum, upgradeCost = 50 });

        GameObject shell = Prefab("Shell");
        shell.AddComponent<Projectile>();
        shell.AddComponent<NetworkObject>();
        shell.AddComponent<Rigidbody>();
        SphereCollider shellCollider = shell.AddComponent<SphereCollider>();
        shellCollider.isTrigger = true;
        shellCollider.radius = 0.2f;
        // Layer 2 is Unity's built-in Ignore Raycast layer; the fireball below uses it too.
        shell.layer = 2;
        GameObject towerPrefab = Prefab("Tower");
        Tower tower = towerPrefab.AddComponent<Tower>();
        towerPrefab.AddComponent<NetworkObject>();
        tower.baseDamage = 10;
        tower.baseHealth = 100;
        tower.exitVelocity = 40;
        tower.baseRange = 30;
        tower.projectile = shell;
        tower.blockingLayers = Physics.DefaultRaycastLayers;
        tower.rangeIndicator = Obj("Range", towerPrefab.transform);
        tower.yRot = Obj("YRot", towerPrefab.transform, 0, 0.5f, 0).transform;
        // ShootPoint hangs under XRot, which hangs under YRot, so turning both aims the point 0.6
        // in front of XRot.
        tower.xRot = Obj("XRot", tower.yRot).transform;
        tower.shootPoint = Obj("ShootPoint", tower.xRot, 0, 0, 0.6f).transform;
        gm.allDeployables.Add(new DeployableSO { itemName = "Tower", value = 100, deployablePrefab = towerPrefab });

        // Animation events drive the attacks. Crawlers carry Leap at 0.1. Zombies carry DoHitScan
        // at 0.5. Devils carry SpawnProjectile at 0.3 and LaunchProjectile at 1.5.
        RuntimeAnimatorController crawler = Walker("Attack", (0.5f, "Footstep"));
        crawler.State("Attack", "Attacking", 0.5f, "InAir", (0.1f, "Leap"));
        crawler.State("InAir", "InAir", 0, null);
        crawler.Transition("Grounded", "Walk", "InAir");
        RuntimeAnimatorController zombie = Walker("Attack", (0.5f, "Footstep"));
        zombie.State("Attack", "Attacking", 1, null, (0.5f, "DoHitScan"));
        RuntimeAnimatorController devilAnim = Walker("Attack", (0.25f, "LeftFootstep"), (0.75f, "RightFootstep"));
        devilAnim.State("Attack", "Attacking", 2, null, (0.3f, "SpawnProjectile"), (1.5f, "LaunchProjectile"));
        // The devil has health 100, gold 50, stopping distance 10 and height 3. Its body box spans
        // 0 to 2.4, and its head box at 2.7 spans 2.4 to 3.
        GameObject devilObject = Enemy("Devil", 100, 50, 10, devilAnim, 3);
        DevilController devil = devilObject.GetComponent<DevilController>();
        devil.leftFoot = Obj("LeftFoot", devilObject.transform, -0.4f).transform;
        devil.rightFoot = Obj("RightFoot", devilObject.transform, 0.4f).transform;
        devil.shootPoint = Obj("ShootPoint", devilObject.transform, 0, 2.5f, 1.5f).transform;
        devil.projectileSize = 1;
        GameObject fireball = Prefab("Fireball");
        fireball.AddComponent<Projectile>();
        fireball.AddComponent<NetworkObject>();
        Rigidbody fireballBody = fireball.AddComponent<Rigidbody>();
        // The fireball flies without gravity, unlike the tower shell, whose Rigidbody keeps the
        // default.
        fireballBody.useGravity = false;
        fireballBody.mass = 5;
        fireball.AddComponent<SphereCollider>().isTrigger = true;
        fireball.layer = 2;
        devil.devilProjectilePrefab = fireball;
        // Zombies start at wave 0, crawlers at 1 and devils at 2. Devils have multiplier 0.5
        // against 1 for the others.
        gm.waveTemplate.enemies.Add(new GameManager.EnemyTemplate { enemyPrefab = Enemy("Zombie", 20, 10, 1.5f, zombie), multiplier = 1, startWave = 0 });
        gm.waveTemplate.enemies.Add(new GameManager.EnemyTemplate { enemyPrefab = Enemy("Crawler", 10, 15, 4, crawler, 1), multiplier = 1, startWave = 1 });
        gm.waveTemplate.enemies.Add(new GameManager.EnemyTemplate { enemyPrefab = devilObject, multiplier = 0.5f, startWave = 2 });

        // The ground is a 200 by 200 box whose top face is at y = 0 (center -0.5, height 1).
        Box(Obj("Ground"), new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200), levelLayer);
        gm.respawnPoints = new[] { Obj("RespawnA", null, -2).transform, Obj("RespawnB", null, 2).transform };
        // There are two spawners, 25 units ahead of the origin, at x = -6 and x = 6.
        gm.enemySpawners = new[] { Obj("SpawnerA", null, -6, 0, 25).AddComponent<EnemySpawner>(), Obj("SpawnerB", null, 6, 0, 25).AddComponent<EnemySpawner>() };
        GameObject door = Obj("Door", null, -3);
        door.AddComponent<Door>().doorHinge = Obj("Hinge", door.transform).transform;
        door.AddComponent<NetworkObject>();
        // The door box is on layer 0, not the level layer.
        Box(door, new Vector3(0, 1, 0), new Vector3(0.2f, 2, 1.5f), 0);
        Text("TimeScale", null).gameObject.AddComponent<AdjustTimeScale>();
    }
}
