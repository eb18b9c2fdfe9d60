/*
 * Extends the base enemy with two footstep hooks that spawn a large footprint effect at each foot,
 * and a two-step ranged attack. SpawnProjectile creates a networked projectile at the shoot point.
 * It starts kinematic, at zero scale and tracking that point, and Update grows it toward
 * projectileSize while it tracks. LaunchProjectile then detaches it, turns physics on and pushes
 * it at the current target. A launch must follow a spawn, because it works on the stored
 * projectile.
 */
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;

public class DevilController : EnemyController
{
    [Header("Devil Settings")]
    public Transform leftFoot; // serialized in editor
    public Transform rightFoot;

    public GameObject devilProjectilePrefab;
    public Transform shootPoint;

    private Projectile projectileCloneLogic;
    public float projectileSize;
    private float chargeSpeed = 2;
    protected override void Update()
    {
        base.Update();

        // Charge up projectile
        if (projectileCloneLogic != null)
        {
            // Scale moves by at most one unit per second per axis, so from zero a projectileSize
            // of 3 takes three seconds to reach.
            if (projectileCloneLogic.isTracking) projectileCloneLogic.transform.localScale = Vector3.MoveTowards(projectileCloneLogic.transform.localScale, Vector3.one * projectileSize, Time.deltaTime);
        }
    }

    public void LeftFootstep()
    {
        // Same 0.2 s debounce as Footstep, checked here too so the effect isn't spawned when
        // Footstep skips its sound.
        if (timeSinceLastFootstep < 0.2f) return;

        Footstep();
        GameManager.instance.SpawnEffect("giant_footstep", leftFoot.position, false);

    }

    public void RightFootstep()
    {
        if (timeSinceLastFootstep < 0.2f) return;

        Footstep();
        GameManager.instance.SpawnEffect("giant_footstep", rightFoot.position, false);

    }

    public void SpawnProjectile()
    {

        if (!IsServer) return;

        GameObject clone = Instantiate(devilProjectilePrefab, shootPoint.position, Quaternion.identity);
        clone.GetComponent<NetworkObject>().Spawn();

        projectileCloneLogic = clone.GetComponent<Projectile>();
        projectileCloneLogic.SetTracking(shootPoint);
        clone.GetComponent<Rigidbody>().isKinematic = true;

        clone.transform.localScale = Vector3.zero;
    }

    public void LaunchProjectile()
    {
        if (!IsServer) return;

        projectileCloneLogic.transform.parent = null;
        projectileCloneLogic.ReleaseTracking();

        Rigidbody prb = projectileCloneLogic.GetComponent<Rigidbody>();
        prb.isKinematic = false;

        // Aims one unit above the target's pivot; target is the nearest living player chosen by
        // the base class's server-side pathfinding.
        var ray = target.transform.position + (Vector3.up) - shootPoint.position;

        prb.AddForce(ray.normalized * 3000);

    }

}
