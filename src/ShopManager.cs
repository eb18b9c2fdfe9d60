using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one shop listing for every weapon, utility item and deployable held by GameManager. Each
/// listing is placed under a category parent and given a new ShopItemSO that wraps its source
/// asset. The listings are kept so that UpdateShop can redraw their prices and affordability later.
/// </summary>
public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Holds every listing created by InitShop, in creation order.
    /// </summary>
    List<ShopListingUI> shopListingUis = new List<ShopListingUI>();

    /// <summary>
    /// Indexes 0 to 2 follow the WeaponType order. Index 3 holds utility items and index 4 holds
    /// deployables, so the array needs at least five entries.
    /// </summary>
    public Transform[] weaponCategoryParents;
    public GameObject shopListingPrefab;

    void Start()
    {
        InitShop();
    }

    void Update()
    {
        
    }

    void InitShop()
    {
        foreach (WeaponScriptableObject weapon in GameManager.instance.allWeapons)
        {
            // The enum's integer value chooses the parent. For example, Rifle is 1.
            GameObject shopListingBase = Instantiate(shopListingPrefab, weaponCategoryParents[(int)weapon.weaponType]);
            ShopListingUI shopListingUI = shopListingBase.GetComponent<ShopListingUI>();
            ShopItemSO item = new ShopItemSO(weapon.weaponName, weapon.value);
            item.itemType = ShopItemSO.ItemType.Weapon;
            item.weapon = weapon;
            // The item is assigned before the listing's own Start runs Init, so Init always sees
            // it.
            shopListingUI.item = item;

            shopListingUis.Add(shopListingUI);
        }

        foreach(UtilityItemSO utilityItem in GameManager.instance.allUtilityItems)
        {
            GameObject shopListingBase = Instantiate(shopListingPrefab, weaponCategoryParents[3]);
            ShopListingUI shopListingUI = shopListingBase.GetComponent<ShopListingUI>();
            ShopItemSO item = new ShopItemSO(utilityItem.itemName, utilityItem.value);
            item.itemType = ShopItemSO.ItemType.UtilityItem;
            item.utilityItem = utilityItem;
            shopListingUI.item = item;

            shopListingUis.Add(shopListingUI);
        }

        foreach (DeployableSO deployable in GameManager.instance.allDeployables)
        {
            GameObject shopListingBase = Instantiate(shopListingPrefab, weaponCategoryParents[4]);
            ShopListingUI shopListingUI = shopListingBase.GetComponent<ShopListingUI>();
            ShopItemSO item = new ShopItemSO(deployable.itemName, deployable.value);
            item.itemType = ShopItemSO.ItemType.Deployable;
            item.deployable = deployable;
            shopListingUI.item = item;

            shopListingUis.Add(shopListingUI);
        }
    }

    /// <summary>
    /// This re-runs Init on every listing, which refreshes the text and the unaffordable marker
    /// against current gold.
    /// </summary>
    public void UpdateShop()
    {
        foreach(var listing in shopListingUis)
        {
            listing.Init();
        }
    }
}
