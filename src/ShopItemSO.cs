/*
 * A plain class, not an asset, that describes one shop entry. itemType tells which of weapon,
 * utilityItem or deployable is filled.
 */
using UnityEngine;

public class ShopItemSO
{
    public string itemName;
    public ItemType itemType;

    public enum ItemType {Weapon, UtilityItem, Deployable}

    public WeaponScriptableObject weapon;
    public UtilityItemSO utilityItem;
    public DeployableSO deployable;

    public float value = 50;

    public ShopItemSO(string itemName, float value)
    {
        this.itemName = itemName;
        this.value = value;
    }
}
