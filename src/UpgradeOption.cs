using UnityEngine;

/// <summary>
/// Asset that pairs a weapon slot and cost with input and output weapons.
/// </summary>
[CreateAssetMenu(fileName = "New Upgrade", menuName = "Game Content/Upgrade", order = 1)]
public class UpgradeOption : ScriptableObject
{
    public float upgradeCost;
    public int weaponSlot;
    public WeaponScriptableObject input, output;
}
