/*
 * Asset for one weapon. It holds the gun prefab, shop name and price, and settings for firing,
 * scoping and recoil.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "NewWeapon", menuName = "Game Content/Weapon", order = 1)]
public class WeaponScriptableObject : ScriptableObject
{
    public GameObject gunPrefab;

    [Header("Market Settings")]
    public string weaponName;
    public WeaponType weaponType;

    /// <summary>
    /// ShopManager uses each value's integer as a parent index, Pistol 0 to Shotgun 2. Adding a
    /// type would collide with index 3.
    /// </summary>
    public enum WeaponType { Pistol, Rifle, Shotgun }

    [Header("Gameplay Settings")]
    public float fireRate = 5;
    public float magazineCount = 15;
    public float damage = 10;
    public float spread = 0.1f;
    public float bulletsPerShot = 1;
    public bool isAutomatic = false;
    public string shootSoundID = "p1";

    public bool canScope = false;
    public float scopeFov = 60;
    public float scopedSpreadMultiplier = 1;

    [Header("Recoil Settings")]
    public float recoil = 10;
    public float recoilSway = 0.5f;
    public float recoilDecay = 20;

    /// <summary>
    /// Per-use state stored on the asset itself, so every user of the same asset shares it.
    /// </summary>
    [HideInInspector]public float shotTimer;
    [HideInInspector]public float curMagazineCount;
    public float value = 50;
}
