/*
 * Server-side turret that finds the nearest enemy in range, turns two pivots toward it and fires
 * networked projectiles. Each server frame without a target it scans with an overlap sphere. With
 * a target it aims a yaw pivot and a pitch pivot at a point two units above it. It fires only when
 * the shoot point faces within about 8 degrees of the target and the fire-rate timer has run out.
 * Health is a local float lowered by TakeDamage, and the tower destroys itself once it reaches
 * zero.
 */
using static MF;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class Tower : NetworkBehaviour
{
    [Header("Stats")]
    public float baseDamage;
    public float baseHealth;
    public float baseFireRate = 1f;
    public float baseRange = 20f;
    public float exitVelocity = 10f;
    public float rotationSpeed = 360f;
    public float cutOffAngle = 0.5f;


    [Header("Misc")]
    public GameObject rangeIndicator;
    public GameObject projectile;
    public GameObject piercingProjectile;
    public Transform shootPoint;
    public Transform yRot;
    public Transform xRot;
    public GameObject muzzleFlash;

    public LayerMask blockingLayers;

    [HideInInspector]
    public float health;

    private GameObject curTarget;
    private float timer;
    private Quaternion targetXRot;
    private Quaternion targetYRot;


    public void Start()
    {
        health = baseHealth;
    }

    public void Update()
    {
        if (!IsServer) return;

        // Once set, the target is kept until its object is destroyed; range and line of sight
        // aren't rechecked.
        if (curTarget == null)
        {
            curTarget = ScanForTargets();
        }
        else
        {
            // Dot above 0.99 means within about 8.1 degrees; it uses the target's pivot, while
            // SimpleAim aims two units higher.
            bool canShoot = Vector3.Dot((curTarget.transform.position - shootPoint.position).normalized, shootPoint.forward.normalized) > 0.99f;
            if (timer <= 0 && curTarget != null && canShoot)
            {
                Shoot();
                // baseFireRate 2 gives a 0.5 s gap; the timer keeps counting below zero while
                // idle, so the first shot at a new target can go at once.
                timer = 1 / baseFireRate;
            }

            SimpleAim();

        }

        timer -= Time.deltaTime;

        if (health <= 0) { DestroyTower(); }

    }

    private void UpdateRangeIndicators()
    {
        rangeIndicator.transform.localScale = Vector3.one * baseRange;
    }

    private void DestroyTower()
    {
        Destroy(gameObject);
    }

    private GameObject ScanForTargets()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, baseRange);

        List<GameObject> validTargets = new List<GameObject>();

        for (int i = 0; i < hitColliders.Length; i++)
        {
            // Only objects whose root holds an EnemyController count; an enemy with several
            // colliders is added once.
            if (hitColliders[i].transform.root.GetComponent<EnemyController>() == null) continue;

            IHealth hc = hitColliders[i].transform.root.gameObject.GetComponent<IHealth>();
            if (hc != null)
            {
                if (validTargets.Contains(hitColliders[i].transform.root.gameObject)) continue;

                // A candidate is kept only if a ray from the shoot point toward its root hits
                // something on blockingLayers within 1000 units.
                if (Physics.Raycast(shootPoint.position, hitColliders[i].transform.root.position - shootPoint.position ,out RaycastHit hit, 1000f, blockingLayers))
                {
                    validTargets.Add(hitColliders[i].transform.root.gameObject);
                }
            }
        }

        float minDistance = Mathf.Infinity;
        int index = -1;

        // Nearest by distance from the tower's own position; no candidates leaves index at -1 and
        // returns null.
        for (int i = 0; i < validTargets.Count; i++)
        {
            float curDistance = Vector3.Distance(transform.position, validTargets[i].transform.position);
            if (curDistance < minDistance)
            {
                minDistance = curDistance;
                index = i;
            }
        }

        if (index == -1) return null;

        return validTargets[index];
    }

    private void SimpleAim()
    {
        Vector3 pos = curTarget.transform.position + (Vector3.up * 2);

        Vector3 hShootPoint = pos - shootPoint.position;
        hShootPoint.y = 0;

        // The yaw pivot turns in world space toward the target's horizontal direction.
        targetYRot = Quaternion.LookRotation(hShootPoint, Vector3.up);
        yRot.rotation = Quaternion.RotateTowards(yRot.rotation, targetYRot, rotationSpeed * Time.deltaTime);

        hShootPoint = pos - shootPoint.position;
        // Height divided by full distance, then atan: 3 up and 4 across gives 3/5 = 0.6, atan ≈
        // 31°, so the pitch target is −31°, negative because positive X rotation tilts forward and
        // down.
        float angle = -Mathf.Atan(hShootPoint.y / (hShootPoint.magnitude)) * Mathf.Rad2Deg;

        targetXRot = Quaternion.Euler(Vector3.right * angle);
        xRot.localRotation = Quaternion.RotateTowards(xRot.localRotation, targetXRot, rotationSpeed * Time.deltaTime);

    }

    private void AimYRot()
    {
        Vector3 hShootPoint = curTarget.transform.position - shootPoint.position;
        hShootPoint.y = 0;

        Quaternion curRot = Quaternion.LookRotation(hShootPoint, Vector3.up);
        yRot.rotation = Quaternion.RotateTowards(yRot.rotation, curRot, rotationSpeed * Time.deltaTime);
    }

    private static Quaternion GetXRotMortar(Vector3 targetPos, Vector3 _shootPoint, float projectileSpeed)
    {
        Vector3 targetPosLocal = targetPos - _shootPoint;
        targetPosLocal.y = 0;
        float x = targetPosLocal.magnitude;
        float y = _shootPoint.y - targetPos.y;
        float gravity = 9.81f;

        float angle0 = Mathf.Atan(x / y);
        float angle1 = Mathf.Acos((gravity * Mathf.Pow(x, 2) / Mathf.Pow(projectileSpeed, 2) - y) / Mathf.Sqrt(Mathf.Pow(y, 2) + Mathf.Pow(x, 2)));

        float thing =   (gravity * Mathf.Pow(x, 2) / Mathf.Pow(projectileSpeed, 2) - y) / Mathf.Sqrt(Mathf.Pow(y, 2) + Mathf.Pow(x, 2));
        Debug.Log(thing);


        float finalAngle = (angle1 + angle0) / 2;
        finalAngle = finalAngle * Mathf.Rad2Deg * -1;

        return Quaternion.Euler(new Vector3(finalAngle, 0, 0));
    }

    private void Shoot()
    {
        // Init runs before Spawn so direction, speed and damage are set when the projectile is
        // network-spawned.
        GameObject clone = Instantiate(projectile, shootPoint.position, shootPoint.rotation);
        Projectile cloneLogic = clone.GetComponent<Projectile>();
        cloneLogic.Init(shootPoint.forward, exitVelocity, baseDamage, TargetType.Both);
        clone.GetComponent<NetworkObject>().Spawn();

        if (muzzleFlash != null)
        {
            // The muzzle flash is a local, non-networked object removed after 2 s.
            GameObject muzzleFlashClone = Instantiate(muzzleFlash, shootPoint.position, shootPoint.rotation);
            Destroy(muzzleFlashClone, 2f);
        }
    }

    /// <summary>
    /// Only lowers the local health field; the server's Update destroys the tower once it reaches
    /// zero.
    /// </summary>
    public void TakeDamage(float damage)
    {
        health -= damage;
    }

    public Transform GetTransform()
    {
        if (transform == null) return null;
        return transform;
    }

    public Vector3 GetTargetPoint()
    {
        return transform.position;
    }

    public bool IsTargetable()
    {
        return true;
    }

    public float GetHealth()
    {
        return health;
    }

    /// <summary>
    /// Max health is baseHealth, the value health is set to in Start.
    /// </summary>
    public float GetMaxHealth()
    {
        return baseHealth;
    }
}
