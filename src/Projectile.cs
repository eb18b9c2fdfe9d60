/*
 * Drives an explosive projectile. Init gives it a velocity, damage and target filter. On the
 * server, entering any trigger detonates it: every IHealth that MF.DamageCast finds within
 * explosionRadius takes damage, then the effect spawns and the object is destroyed. While
 * tracking, the server pins it to a transform each frame.
 */
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

public class Projectile : NetworkBehaviour
{
    private Transform trackTransform;
    Rigidbody rb;
    public float explosionRadius = 3;
    public float damage = 10;
    public string vfxID = "explosion";
    [HideInInspector]
    public bool isTracking = false;
    MF.TargetType targetPlayers = MF.TargetType.Both;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        if (isTracking && IsServer)
            transform.position = trackTransform.position;
    }

    public void SetTracking(Transform x)
    {
        isTracking = true;
        trackTransform = x;
    }

    public void ReleaseTracking()
    {
        isTracking = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsServer)
            Detonate();
    }

    void Detonate()
    {
        var things = MF.DamageCast(transform.position, explosionRadius, targetPlayers);

        foreach (var thing in things)
        {
            // isPvp false means these kills grant no gold or score. The origin is the server's own
            // client id.
            thing.TakeDamage(damage, NetworkManager.Singleton.LocalClientId, isPvp:false);
        }
        GameManager.instance.SpawnEffect(vfxID, transform.position);
        Destroy(gameObject);
    }

    public void Init(Vector3 dir, float speed, float damage, MF.TargetType targetType = MF.TargetType.Both)
    {
        // Init can run before Start, so the Rigidbody is fetched here if missing.
        if (rb == null)
            rb = GetComponent<Rigidbody>();
        rb.isKinematic = false;
        // VelocityChange ignores mass, e.g. speed 20 moves it 20 units per second along dir.
        rb.AddForce(dir.normalized * speed, ForceMode.VelocityChange);
        this.damage = damage;
        targetPlayers = targetType;
    }
}
