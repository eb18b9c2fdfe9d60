/*
 * Base networked enemy. The server picks the nearest living player, walks to it with a
 * NavMeshAgent and triggers an attack animation once within stopping distance. While the animator
 * state is tagged Attacking or InAir the agent is stopped. During InAir the enemy lands when a
 * downward ray finds level geometry, and hits at most one player per attack via an overlap sphere.
 * Health is a NetworkVariable changed only through a server RPC. Each instance that sees it at
 * zero or below switches to its ragdoll, the server destroys the object after despawnDelay, and
 * gold goes to the client that dealt the final hit.
 */
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;

public class EnemyController : NetworkBehaviour, IHealth
{
    [Header("Stats")]
    public float maxHealth = 20f;
    public float pathfindingUpdateFrequency = 5f;
    public float attackDamage = 2;
    public float attackRadius = 1;
    public float goldReward = 10;
    public float despawnDelay = 2;
    public string footstepSoundID = "footstep";

    [Header("Movement Quirks")]
    public bool changeAnimatorSpeed;
    public bool overrideNavRotation;

    [Header("References")]
    public Transform attackPoint;
    public RagdollController rc;

    // Components
    private Animator anim;
    private NetworkAnimator netAnim;
    private NavMeshAgent navAgent;

    // Controls
    private bool midAttack;
    private bool hasHitDuringAttack;
    private float pathfindingTimer = 0;
    private bool isDead;
    private Rigidbody rb;

    protected GameObject target;
    protected float timeSinceLastFootstep;
    private bool isInAttackRange;

    private void Awake()
    {
        // give our netvar the max health value
        // important to do here and not in Start because of timing constraints
        health = new NetworkVariable<float>(maxHealth);
    }

    void Start()
    {
        anim = GetComponent<Animator>();
        netAnim = GetComponent<NetworkAnimator>();
        navAgent = GetComponent<NavMeshAgent>();
        rb = GetComponent<Rigidbody>();

        if (rb != null) rb.isKinematic = true;

        // Starts with the ragdoll off so the animator and agent drive the body.
        rc.DeactivateRagdoll();

    }

    void OnSpawned()
    {

    }

    protected virtual void Update()
    {

        // Runs on every instance, not only the server, so each client ragdolls locally when the
        // replicated health reaches zero; isDead stops Die from running twice.
        if (health.Value <= 0 && !isDead) Die();

        if (!IsServer) return;
        if (isDead) return;

        isInAttackRange = false;

        // Attack if target is within stopping distance
        if (navAgent.hasPath)
        {
            // Only checked while a path exists, so an enemy with no target never starts an attack.
            if (navAgent.remainingDistance <= navAgent.stoppingDistance)
            {
                if (!midAttack) StartAttack();
                isInAttackRange = true;
            }
        }

        timeSinceLastFootstep += Time.deltaTime;

        // Path find to target
        pathfindingTimer -= Time.deltaTime;
        // With pathfindingUpdateFrequency 5 a new destination is chosen every 0.2 s; refreshes
        // wait while an attack is playing.
        if (pathfindingTimer <= 0 && !isDead && !midAttack) UpdatePathfinding();

        // Read from the animator after StartAttack sets its trigger, so midAttack turns true once
        // the attack state is entered; InAir also counts so the agent stays stopped through a
        // leap.
        midAttack = anim.GetCurrentAnimatorStateInfo(0).IsTag("Attacking") || anim.GetCurrentAnimatorStateInfo(0).IsTag("InAir");
        navAgent.isStopped = midAttack;

        CrawlerUpdate();

        // Normalised speed: an agent moving at half its max speed sends 0.5.
        if (changeAnimatorSpeed) anim.SetFloat("Speed", navAgent.velocity.magnitude / navAgent.speed);

        if (overrideNavRotation) OverrideRotation();
    }

    private void OverrideRotation()
    {
        Vector3 moveDir = navAgent.desiredVelocity;

        // While attacking or in range, face the target on the horizontal plane instead of the path
        // direction.
        if ((midAttack || isInAttackRange) && target != null)
        {
            moveDir = target.transform.position - transform.position;
            moveDir.y = 0;
        }

        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(moveDir), 360 * Time.deltaTime);
    }

    private void CrawlerUpdate()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("InAir"))
        {
            // The ray starts one unit above the pivot and reaches 1.01 units, so landing registers
            // when ground is within 0.01 below the pivot.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, 1.01f, GameManager.instance.levelLayermask))
            {
                Land();
            }

            // hasHitDuringAttack limits each attack to one hit; StartAttack resets it.
            if (!hasHitDuringAttack) DoHitScan();
        }
    }

    private void StartAttack()
    {
        netAnim.SetTrigger("Attack");
        hasHitDuringAttack = false;
    }

    private void DoHitScan()
    {

        if (!IsServer) return;
        if (isDead) return;

        IHealth hit = DamageCastSingle(attackPoint.position, attackRadius, GameManager.instance.targetPlayerLayerMask);
        if (hit != null)
        {
            hit.TakeDamage(attackDamage, OwnerClientId, false);
            hasHitDuringAttack = true;
        }

    }

    private List<IHealth> DamageCast(Vector3 pos, float radius, LayerMask mask)
    {
        Collider[] hitColliders = Physics.OverlapSphere(pos, radius, mask);

        List<IHealth> result = new();

        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].transform.root == transform) continue;
            if (hitColliders[i].transform.root.tag != "Player") continue;

            IHealth hc = hitColliders[i].transform.root.GetComponent<IHealth>();
            if (hc != null)
            {
                result.Add(hc);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first overlap whose root is tagged Player, isn't this enemy and has an IHealth
    /// on the root, or null if none; order follows OverlapSphere's result, not distance.
    /// </summary>
    private IHealth DamageCastSingle(Vector3 pos, float radius, LayerMask mask)
    {
        Collider[] hitColliders = Physics.OverlapSphere(pos, radius, mask);

        IHealth result = null;
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].transform.root == transform) continue;
            if (hitColliders[i].transform.root.tag != "Player") continue;

            IHealth hc = hitColliders[i].transform.root.GetComponent<IHealth>();
            if (hc != null)
            {
                result = hc;
                break;
            }
        }

        return result;
    }

    private void UpdatePathfinding()
    {
        pathfindingTimer = 1f / pathfindingUpdateFrequency;

        List<PlayerController> players = GameManager.instance.pcs;
        List<GameObject> aliveTargets = new List<GameObject>();

        // Only players with health above zero are candidates; if none remain the path is cleared
        // and the enemy stands still.
        foreach (var target in players) 
        {
            if (target.health.Value > 0)
            {
                aliveTargets.Add(target.gameObject);
            }
        }

        target = FindClosest(aliveTargets);

        if (target != null) navAgent.destination = target.transform.position;
        else navAgent.ResetPath();
    }

    /// <summary>
    /// Straight-line distance, not path length; ties keep the earlier entry, and an empty list
    /// returns null.
    /// </summary>
    private GameObject FindClosest(List<GameObject> a)
    {
        float minDist = Mathf.Infinity;
        GameObject closest = null;

        foreach (GameObject t in a)
        {
            float curDist = Vector3.Distance(transform.position, t.transform.position);
            if (curDist < minDist)
            {
                minDist = curDist;
                closest = t;
            }
        }

        return closest;
    }

    private void Die()
    {
        // Despawn after delay
        isDead = true;
        navAgent.enabled = false;
        var cs = GetComponentsInChildren<Collider>();
        // Layer 2 is Unity's built-in Ignore Raycast layer, so the corpse no longer blocks
        // raycasts.
        foreach (Collider c in cs) { c.gameObject.layer = 2; }

        // The physics body and its network sync component are removed so the ragdoll takes over
        // the body.
        if (rb != null)
        {
            Destroy(GetComponent<NetworkRigidbody>());
            Destroy(rb);
        }


        rc.ActivateRagdoll();

        // Only the server destroys the networked object.
        if (IsServer)
        {
            Destroy(gameObject, despawnDelay);
        }

    }

    public NetworkVariable<float> health { get; set; }

    [ServerRpc(RequireOwnership = false)]
    private void TakeDamageServerRPC(float damage, ulong originID)
    {
        // Hits on an already dead enemy are dropped, so gold is awarded once, on the hit that
        // takes health from above zero to zero or below.
        if (health.Value <= 0) return;

        health.Value -= damage;
        if (health.Value <= 0)
        {
            // Sound and effect are sent only to the client identified by originID.
            GameManager.instance.SpawnSoundTargetedClientRPC("gold", Vector3.zero, originID);
            GameManager.instance.SpawnEffectTargetedClientRPC("gold", rc.head.position, originID);

            GameManager.instance.AddGold((int)originID, goldReward);
        }

    }

    /// <summary>
    /// isPvp is ignored; all damage, from any client, goes through the server RPC.
    /// </summary>
    public void TakeDamage(float damage, ulong originID, bool isPvp)
    {
        TakeDamageServerRPC(damage, originID);
    }

    private void Leap()
    {
        navAgent.enabled = false;
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.velocity = Vector3.zero;
        rb.AddForce((Vector3.up + (transform.forward * 2)).normalized * 500);
    }

    /// <summary>
    /// Physics off and agent back on, then the animator's Grounded trigger is set.
    /// </summary>
    private void Land()
    {
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        rb.useGravity = false;

        navAgent.enabled = true;

        anim.SetTrigger("Grounded");
    }

    public void Footstep()
    {
        // Footsteps closer than 0.2 s apart are dropped.
        if (timeSinceLastFootstep < 0.2f) return;

        timeSinceLastFootstep = 0;

        GameManager.instance.PlaySound(footstepSoundID, transform.position, false);

    }

}
