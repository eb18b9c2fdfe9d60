/*
 * Checks menus and match setup through Play: the main menu at start, a hosted match's HUD, offline
 * play, weapon slots, the shop, upgrades, and the escape menu's saved settings. It also covers
 * leaving and quitting, the time-scale wheel and the menu camera. Assertions read GameManager
 * fields and printed lines after each command sequence.
 */
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MatchTests : Play
{
    [Fact]
    public void StartOpensTheMainMenu()
    {
        Start();
        Assert.NotNull(Object.FindObjectOfType<MainMenuManager>());
        Assert.True(ServerBrowser.instance != null);
        Assert.True(GameManager.instance == null);
    }

    [Fact]
    public void HostStartsAMatchWithTheLocalPlayer()
    {
        Host();
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Null(Object.FindObjectOfType<MainMenuManager>());
        // A fresh host shows one leaderboard row for Player_0 with no kills, gold or ping.
        Assert.Equal("Player_0 | 0 kills | 0 Gold | 0 ms", Gm.leaderboard.text.Trim());
        Assert.Equal("Wave: 1/5", Gm.waveCounterUI.text);
        Assert.Equal("15/15", Gm.magCounter.text);
        Assert.Equal("Match Time Remaining: 300", Gm.matchTimerUI.text);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void PlayOfflineThenHostWithH()
    {
        Start();
        Run("play", "wait 0.2");
        Assert.False(NetworkManager.Singleton.IsServer);
        // Offline play has no network server and no local player object until H starts hosting.
        Assert.Null(Game.LocalPlayer);
        Run("key H", "wait 0.2");
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.NotNull(Game.LocalPlayer);
    }

    [Fact]
    public void WeaponSwapsPutTheSlotsGunInHand()
    {
        Host();
        Run("input WeaponSwap2");
        Assert.Equal("Rifle", Player.curGun.weaponName);
        Run("input WeaponSwap3");
        Assert.Equal("Shotgun", Player.curGun.weaponName);
        // WeaponSwap3 selects index 2, so the slot index is zero-based.
        Assert.Equal(2, Player.curWeaponIndex.Value);
        Run("input WeaponSwap1");
        Assert.Equal("Pistol", Player.curGun.weaponName);
    }

    [Fact]
    public void ShopListsEveryItemAndRefusesWhatGoldCannotPay()
    {
        Host();
        Run("key B", "wait 0.1");
        Assert.True(Gm.isShopOpen);
        Assert.False(Gm.hudParent.activeSelf);
        ShopListingUI[] listings = All<ShopListingUI>();
        // Eight listings split over five category parents as 2, 2, 2, 1 and 1.
        Assert.Equal(8, listings.Length);
        Assert.Equal(new[] { 2, 2, 2, 1, 1 }, Gm.shopManager.weaponCategoryParents.Select(p => p.childCount));
        ShopListingUI rifle = listings.Single(l => l.item.itemName == "Rifle");
        Assert.Equal("$100", rifle.price.text);
        // With 0 gold the $100 rifle shows the no-buy indicator while the pistol does not.
        Assert.True(rifle.noBuyIndicator.enabled);
        Assert.False(listings.Single(l => l.item.itemName == "Pistol").noBuyIndicator.enabled);
        Run("buy Rifle");
        Assert.Contains("Not enough gold to buy!", Printed);
        // A refused purchase prints a message and leaves the shop open.
        Assert.True(Gm.isShopOpen);
        Run("key B");
        Assert.False(Gm.isShopOpen);
        Assert.True(Gm.hudParent.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void BuyingTakesGoldAndGivesTheItem()
    {
        Host();
        Gm.AddGold(0, 1000);
        // A purchase closes the shop, which is why each further buy below is preceded by key B.
        Run("key B", "wait 0.1", "buy Marksman Rifle");
        Assert.Equal("Marksman Rifle", Gm.weapons[1].weaponName);
        Assert.False(Gm.isShopOpen);
        Run("key B", "buy Medkit", "key B", "buy Tower");
        Assert.Single(Gm.utilityItems);
        Assert.Single(Player.deployables);
        // Marksman Rifle 250, Medkit 30 and Tower 100 come off the 1000 gold.
        Assert.Equal(1000 - 250 - 30 - 100, Gold);
    }

    [Fact]
    public void UpgradeReplacesTheSlotsWeaponForItsCost()
    {
        Host();
        // With no upgrade option for slot 0 this changes nothing.
        Run("upgrade 0");
        Assert.Equal("Pistol", Gm.weapons[0].weaponName);
        // An option for slot 0 costing 50; 110 gold minus 50 leaves the 60 asserted below, and the
        // held gun changes along with the slot.
        Gm.upgrades.Add(new UpgradeOption { weaponSlot = 0, input = Gm.allWeapons[3], output = Gm.allWeapons[4], upgradeCost = 50 });
        Gm.AddGold(0, 110);
        Run("upgrade 0", "wait 0.1");
        Assert.Equal("Magnum", Gm.weapons[0].weaponName);
        Assert.Equal("Magnum", Player.curGun.weaponName);
        Assert.Equal(60, Gold);
        // Slot 1 has no option, so its Rifle stays.
        Run("upgrade 1");
        Assert.Equal("Rifle", Gm.weapons[1].weaponName);
    }

    [Fact]
    public void EscapeMenuSavesSensitivityForTheNextRun()
    {
        string path = Application.persistentDataPath + "/GameSettings.json";
        // Removing the saved settings makes the slider start at its default of 1.
        File.Delete(path);
        Host();
        Assert.Equal(1, Gm.lookSensitivitySlider.value);
        Run("key Escape");
        Assert.True(Gm.ingameSettingsParent.activeSelf);
        Assert.True(Player.isFrozen);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Run("sensitivity 2.5", "key Escape");
        Assert.False(Gm.ingameSettingsParent.activeSelf);
        // Look -18 gave -90 degrees at sensitivity 1, 5 degrees per unit, so 4 units at 2.5 give 4
        // × 5 × 2.5 = 50.
        Run("input Look 4 0");
        Assert.Equal(50, Player.transform.eulerAngles.y, 1);
        Assert.Contains("2.5", File.ReadAllText(path));
        // Shutting down and hosting again reloads the 2.5 from the settings file.
        NetworkManager.Singleton.Shutdown();
        Host();
        Assert.Equal(2.5f, Gm.lookSensitivitySlider.value);
        File.Delete(path);
    }

    [Fact]
    public void LeaveGoesBackToTheMenuAndQuitEndsTheRun()
    {
        Host();
        // The scroll lowers the time scale before leaving; after quit, the scale and
        // fixedDeltaTime are back at 1 and 0.02.
        Run("scroll -1", "leave", "wait 0.1");
        Assert.True(GameManager.instance == null);
        Assert.NotNull(Object.FindObjectOfType<MainMenuManager>());
        Assert.False(NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer);
        Run("play", "wait 0.1", "quit");
        Assert.True(UnityEngine.Host.quitting);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime);
    }

    [Fact]
    public void ScrollWheelChangesTheTimeScale()
    {
        Host();
        TextMeshProUGUI label = Object.FindObjectOfType<AdjustTimeScale>().GetComponent<TextMeshProUGUI>();
        Run("scroll -1", "scroll -1");
        Assert.Equal("Time Scale : 0.8", label.text);
        // Each scroll step is 0.1: two down give 0.8, and fixedDeltaTime scales with it, 0.02 ×
        // 0.8 = 0.016.
        Assert.Equal(0.016f, Time.fixedDeltaTime, 4);
        Run("scroll 1", "scroll 1", "scroll 1");
        // Three steps up from 0.8 would give 1.1, but the label shows 1, so the scale stops at 1.
        Assert.Equal("Time Scale : 1", label.text);
    }

    [Fact]
    public void MouseTurnsTheMenuCamera()
    {
        Start();
        MouseLook look = Object.FindObjectOfType<MouseLook>();
        // In the menu 6 mouse units turn the body 10 degrees; 6 up tilts the camera to 350, that
        // is -10.
        Run("mouse 6 0");
        Assert.Equal(10, look.playerBody.eulerAngles.y, 2);
        Run("mouse 0 6");
        Assert.Equal(350, look.transform.eulerAngles.x, 2);
    }
}
