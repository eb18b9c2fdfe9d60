using UnityEngine;

/// <summary>
/// Asset for a consumable, with a shop name, price and health gain.
/// </summary>
[CreateAssetMenu(fileName = "NewUtilityItem", menuName = "Game Content/Utility Item", order = 1)]
public class UtilityItemSO : ScriptableObject
{
    public string itemName;
    public float value;
    public float healthGain;
    
}
