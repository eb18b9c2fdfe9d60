/*
 * Drives a networked first-person player. PlayerInput messages set input fields, and Update
 * handles the local player's camera, automatic fire, scope and field of view. Every instance,
 * local or remote, enters death or respawn from the replicated health value. Damage reaches the
 * server through TakeDamage, and health changes trigger a hurt flash on the owner. The weapon is
 * replicated as two owner-written indices: a slot change calls SwapWeapon, which destroys the gun
 * model so Update rebuilds it. Recoil is stored as CameraForce entries that fade out frame by
 * frame.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;

public class PlayerController : NetworkBehaviour, IHealth
{
    // Customization Settings
    public float lookSensitivity = 300;
    public float moveSpeed = 6;
    public float jumpForce = 10;
    public float maxHealth = 20;
    public float fov = 110;
    public float fovSmoothing;

    [Header("Dash Settings")]
    public float dashDuration = 0.5f;
    public float dashVelocity = 20f;
    public float dashFov = 140f;
    Vector3 dashDirection;

    [Header("Shoot Settings")]
    public float maxRange = 200;
    public LayerMask shootLayerMask;
    public WeaponScriptableObject curGun;

    /// <summary>
    /// Slot index into GameManager.instance.weapons. On every instance, each change calls
    /// SwapWeapon once OnNetworkSpawn has subscribed.
    /// </summary>
    public NetworkVariable<int> curWeaponIndex = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Index into GameManager.instance.allWeapons. Update uses it to build the same gun model on
    /// every instance.
    /// </summary>
    public NetworkVariable<int> curGlobalWeaponIndex = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [Header("References")]
    public Transform cameraHolder;
    public Transform gunHolder;
    public Animator anim;
    public Transform thirdPersonParent;
    public RagdollController rc;
    Camera cam;
    Animator thirdPersonAnim;
    SkinnedMeshRenderer thirdPersonRend;
    Collider[] thirdPersonColliders;
    Rigidbody rb;
    Transform curGunPrefab;

    Vector2 moveInput;
    Vector2 lookInput;
    float cameraPitch;
    float playerYaw;

    [HideInInspector]
    public bool isDead;
    [HideInInspector]
    public bool isFrozen;
    bool isReloading, isDashing, fireInput, scopeInput;
    [Header("Inventory")]
    public List<DeployableSO> deployables;
    float healCooldown;
    bool isScoped;
    bool isGrounded;

    /// <summary>
    /// A recoil impulse. Force pushes yaw (x) and pitch (y), scaled each frame by lifetime, and
    /// decay lowers lifetime toward zero.
    /// </summary>
    public struct CameraForce
    {
        public Vector2 force;
        public float decay;
        public float lifetime;

        public CameraForce(Vector2 force, float decay, float lifetime)
        {
            this.force = force;
            this.decay = decay;
            this.lifetime = lifetime;
        }
    }
    List<CameraForce> cameraForces = new List<CameraForce>();

    public void Awake()
    {
        // Health is created in Awake so it already exists when OnNetworkSpawn subscribes to it.
        health = new NetworkVariable<float>(maxHealth, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    }

    public override void OnNetworkSpawn()
    {
        curWeaponIndex.OnValueChanged += SwapWeapon;
        health.OnValueChanged += OnHealthChange;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        thirdPersonRend = thirdPersonParent.GetComponentInChildren<SkinnedMeshRenderer>();
        thirdPersonAnim = thirdPersonParent.GetComponent<Animator>();
        thirdPersonColliders = thirdPersonParent.GetComponentsInChildren<Collider>();
        cam = cameraHolder.GetComponentInChildren<Camera>();

        if (IsServer)
        {
            // Only the server may write health.
            health.Value = maxHealth;
        }

        // Remote copies turn off their own camera and listener. The local player hides its own
        // body mesh and disables that body's colliders.
        if (!IsLocalPlayer)
        {
            GetComponentInChildren<Camera>().enabled = false;
            GetComponentInChildren<AudioListener>().enabled = false;
        }
        else
        {
            GetComponent<PlayerInput>().enabled = true;
            thirdPersonRend.enabled = false;
            foreach (var r in thirdPersonColliders)
                r.enabled = false;
        }

        // Equips slot 0. SwapWeapon reads only its second argument.
        SwapWeapon(0, 0);
    }

    void Update()
    {
        // SwapWeapon only destroys the model, so a new one is built here from
        // curGlobalWeaponIndex. The same path runs on remote instances once the index arrives.
        if (curGunPrefab == null)
        {
            curGunPrefab = (Instantiate(GameManager.instance.allWeapons[curGlobalWeaponIndex.Value].gunPrefab, gunHolder)).transform;
        }

        // Death and respawn follow replicated health. isDead stops Die or Respawn from repeating
        // every frame.
        if (health.Value <= 0 && !isDead) Die();
        if (health.Value > 0 && isDead) Respawn();

        if (!IsLocalPlayer) return;

        CameraMovementUpdate();        

        // shotTimer lives on curGun and only counts down while that weapon is equipped.
        curGun.shotTimer -= Time.deltaTime;

        // Automatic guns fire here while the button is held; semi-automatic guns fire from OnFire
        // on press.
        if (fireInput && curGun.shotTimer <= 0 && curGun.isAutomatic && !isReloading && !isDead)
            Fire();

        // isReloading comes from the layer-0 state tag, so it lasts as long as the reload
        // animation.
        isReloading = anim.GetCurrentAnimatorStateInfo(0).IsTag("Reloading");
        isScoped = scopeInput && !isReloading && !isDashing && curGun.canScope;
        anim.SetBool("IsScoped", isScoped);

        // Field-of-view priority is dash, then scope, then normal. MoveTowards moves at most
        // deltaTime / fovSmoothing degrees per frame, e.g. about 1.67 at 60 fps with fovSmoothing
        // 0.01; a zero value snaps at once.
        if (isDashing)
        {
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, dashFov, Time.deltaTime / fovSmoothing);
        }
        else
        {
            if (isScoped)
            {
                cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, curGun.scopeFov, Time.deltaTime / fovSmoothing);
            }
            else
            {
                cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, fov, Time.deltaTime / fovSmoothing);
            }
        }

        // The cooldown keeps falling below zero; ConsumeUtility only checks that it is at most
        // zero.
        healCooldown -= Time.deltaTime;
    }

    void CameraMovementUpdate()
    {
        if (isFrozen || isDead) return;

        float curLookSense = lookSensitivity;
        // Scoped sensitivity scales with the zoom ratio, e.g. a 30° view over a 110° base gives
        // about 27% of normal sensitivity.
        if (isScoped)
            curLookSense *= cam.fieldOfView / fov;
        cameraPitch -= lookInput.y * Time.deltaTime * curLookSense * GameManager.instance.lookSensitivitySlider.value;
        // Each force pushes in proportion to its remaining lifetime, which then drops by decay ×
        // deltaTime. An entry already at zero gets one zero-strength pass and is dropped. Example:
        // decay 5 from lifetime 1 lasts about 0.2 s.
        List<CameraForce> forcesToKeep = new List<CameraForce>();
        for (int i = 0; i < cameraForces.Count; i++)
        {
            // Lowering pitch tilts the camera up, so positive force.y kicks the view upward.
            cameraPitch -= cameraForces[i].force.y * Time.deltaTime * cameraForces[i].lifetime * 10;
            playerYaw -= cameraForces[i].force.x * Time.deltaTime * cameraForces[i].lifetime * 10;
            if (cameraForces[i].lifetime > 0)
            {
                forcesToKeep.Add(new CameraForce(cameraForces[i].force, cameraForces[i].decay, Mathf.MoveTowards(cameraForces[i].lifetime, 0, Time.deltaTime * cameraForces[i].decay)));
            }
        }
        cameraForces = forcesToKeep;

        // Limits the view to straight up and straight down.
        cameraPitch = Mathf.Clamp(cameraPitch, -90, 90);
        cameraHolder.localRotation = Quaternion.Euler(cameraPitch, 0, 0);
        playerYaw += curLookSense * Time.deltaTime * lookInput.x * GameManager.instance.lookSensitivitySlider.value;
        // Yaw turns the whole body, while pitch turns only cameraHolder, so movement in
        // FixedUpdate follows yaw alone.
        transform.rotation = Quaternion.Euler(new Vector3(0, playerYaw, 0));
    }

    void FixedUpdate()
    {
        if (isFrozen || isDead) return;

        // Movement is relative to the body's facing. A dash replaces it with the facing captured
        // when the dash began.
        Vector3 vel = transform.forward * moveInput.y + transform.right * moveInput.x;
        float speed = moveSpeed;

        if (isDashing)
        {
            vel = dashDirection;
            speed = dashVelocity;
        }

        // Scoping or reloading halves whichever speed applies, dash included.
        if (isScoped || isReloading)
            speed *= 0.5f;

        // Distance per step is speed × input length × fixedDeltaTime, e.g. 6 × 1 × 0.02 = 0.12
        // units.
        rb.MovePosition(transform.position + vel * Time.fixedDeltaTime * speed);
    }

    void OnFire(InputValue value)
    {
        if (isFrozen || isDead) return;
        fireInput = value.isPressed;
        // Semi-automatic guns fire once per press. A magazine already below zero reloads instead
        // of firing.
        if (!curGun.isAutomatic && fireInput && !isReloading)
        {
            if (curGun.curMagazineCount < 0)
            {
                Reload();
            } else if (curGun.shotTimer <= 0)
            {
                Fire();
            }
        }
    }

    void OnScope(InputValue value)
    {
        if (isFrozen || isDead) return;
        scopeInput = value.isPressed;
    }

    void OnReload()
    {
        if (isFrozen || isDead) return;
        Reload();
    }

    void Reload()
    {
        anim.SetTrigger("Reload");
        // The magazine refills as soon as the reload starts. The animation tag then gates firing
        // and halves speed until it ends.
        curGun.curMagazineCount = curGun.magazineCount;
    }

    void Fire()
    {
        // Sets the delay between shots, e.g. fireRate 10 gives 0.1 s.
        curGun.shotTimer = 1 / (curGun.fireRate);

        // Decrementing before the check means a magazine of N yields N shots; the next trigger
        // pull drops the count below zero and reloads instead.
        curGun.curMagazineCount--;
        if (curGun.curMagazineCount < 0)
        {
            Reload();
            return;
        }

        int hitStatus = 0; //0 = no hit,1 = player, 2 = headshot

        for (int i = 0; i < curGun.bulletsPerShot; i++)
        {
            Vector3 shootDir = cameraHolder.forward;
            // The random point inside the unit sphere, scaled by spread, becomes Euler angles.
            // When scoped, it is multiplied by its own magnitude (at most 1) and by
            // scopedSpreadMultiplier, pulling shots toward the center.
            Vector3 rand = UnityEngine.Random.insideUnitSphere;
            if (isScoped)
                rand *= rand.magnitude * curGun.scopedSpreadMultiplier;
            shootDir = Quaternion.Euler(rand * curGun.spread) * shootDir;
            if (Physics.Raycast(cameraHolder.transform.position, shootDir, out RaycastHit hit, maxRange, shootLayerMask))
            {
                Debug.Log("Hit " + hit.transform.name);

                Debug.DrawRay(cameraHolder.position, hit.point - cameraHolder.position, Color.red, 5);

                if (hit.transform.root == transform)
                    continue;


                var h = hit.transform.root.GetComponent<IHealth>();
                if (h != null)
                {
                    // A target already dead absorbs the pellet with no damage, hit sound or impact
                    // effect.
                    if (h.health.Value <= 0)
                        continue;

                    // hitStatus only rises, so one headshot pellet chooses the headshot sound for
                    // the whole shot.
                    if (hitStatus != 2)
                        hitStatus = 1;

                    float mult = 1;
                    if (hit.transform.CompareTag("Head"))
                    {
                        mult = 2;
                        hitStatus = 2;
                    }
                    // Head-tagged colliders take double damage. This client's id is sent as the
                    // origin so the server can credit the kill.
                    h.TakeDamage(curGun.damage * mult, OwnerClientId, true);
                }

                GameManager.instance.SpawnEffect("impact", hit.point);
            }
        }

        if (hitStatus == 1)
            GameManager.instance.PlaySound("hit", transform.position);
        if (hitStatus == 2)
            GameManager.instance.PlaySound("headshot", transform.position);

        // Recoil lifts pitch by recoil and shifts yaw by a random amount within ±recoilSway ×
        // recoil, fading at recoilDecay.
        cameraForces.Add(new CameraForce(new Vector2((Random.value - 0.5f) * 2 * curGun.recoilSway, 1) * curGun.recoil, curGun.recoilDecay, 1));
        GameManager.instance.PlaySound(curGun.shootSoundID, transform.position, true);
        anim.SetTrigger("Fire");
    }

    void OnMove(InputValue value)
    {
        moveInput = value.Get<Vector2>();
        // The server applies the input to the third-person animator parameters.
        SetMoveAnimValuesServerRPC(moveInput);
    }

    [ServerRpc]
    void SetMoveAnimValuesServerRPC(Vector2 animInput)
    {
        thirdPersonAnim.SetFloat("X", animInput.x);
        thirdPersonAnim.SetFloat("Y", animInput.y);
    }

    void OnLook(InputValue value)
    {
        lookInput = value.Get<Vector2>();
    }

    void OnJump()
    {
        if (isFrozen || isDead) return;

        // The ray starts one unit above the pivot and reaches 1.1 units down, so any surface
        // within 0.1 below the pivot counts as ground.
        isGrounded = Physics.Raycast(transform.position + Vector3.up, Vector3.down, 1.1f);
        if (isGrounded) {
            rb.AddForce(Vector3.up * jumpForce);
        }
    }

    void Die()
    {
        isDead = true;

        if (IsLocalPlayer)
        {
            // Stops a running hurt flash so it cannot overwrite the grey death overlay set next.
            StopCoroutine("HurtFlash");
            // After three seconds GameManager.RespawnPlayer runs; Respawn here only runs once
            // health is above zero again.
            GameManager.instance.Invoke("RespawnPlayer", 3);
            GameManager.instance.SetDeathOverlay(new Color(0.5f, 0.5f, 0.5f, 0.8f));
        }
        else
        {
            // Remote copies show death as a ragdoll instead of an overlay.
            rc.ActivateRagdoll();
        }
    }

    void Respawn()
    {
        isDead = false;

        if (IsLocalPlayer)
        {
            // Re-equipping the current slot clears the gun model so Update rebuilds it.
            SwapWeapon(curWeaponIndex.Value, curWeaponIndex.Value);
            GameManager.instance.SetDeathOverlay(new Color(0, 0, 0, 0));
        }
        else
        {
            rc.DeactivateRagdoll();
        }
    }

    /// <summary>
    /// Keys 1 to 3 pick loadout slots 0 to 2; key 4 consumes a utility item instead.
    /// </summary>
    void OnWeaponSwap1()
    {
        if (isFrozen || isDead) return;
        curWeaponIndex.Value = 0;
    }

    void OnWeaponSwap2()
    {
        if (isFrozen || isDead) return;
        curWeaponIndex.Value = 1;
    }

    void OnWeaponSwap3()
    {
        if (isFrozen || isDead) return;
        curWeaponIndex.Value = 2;
    }

    void OnWeaponSwap4()
    {
        if (isFrozen || isDead) return;
        ConsumeUtility();
    }

    void OnDeploy()
    {
        if (isFrozen || isDead) return;
        DeployDeployable();
    }

    void OnInteract()
    {
        // Interaction reaches 5 units and reads IInteractable from the hit transform itself, not
        // its root.
        if (Physics.Raycast(cameraHolder.transform.position, cameraHolder.transform.forward, out RaycastHit hit, 5))
        {
            var i = hit.transform.GetComponent<IInteractable>();
            if (i != null)
            {
                i.OnInteract();
            }
        }

    }

    void DeployDeployable()
    {
        // Deployables are used in list order, first in first out.
        if (deployables.Count <= 0)
            return;
        GameManager.instance.DeployDeployable(deployables[0], transform.position + transform.forward);
        deployables.RemoveAt(0);
    }

    void ConsumeUtility()
    {
        if (GameManager.instance.utilityItems.Count > 0 && healCooldown <= 0)
        {
            // Healing is applied on the server, while the item is removed from GameManager's list
            // on this client. A 15-second cooldown then starts.
            RestoreHealthServerRPC(GameManager.instance.utilityItems[0].healthGain);
            GameManager.instance.utilityItems.RemoveAt(0);
            GameManager.instance.PlaySound("heal", Vector3.zero);
            healCooldown = 15;
        }
    }

    /// <summary>
    /// x, the previous value from OnValueChanged, is unused; y indexes the loadout.
    /// </summary>
    public void SwapWeapon(int x, int y)
    {
        curGun = GameManager.instance.weapons[y];
        if (curGunPrefab != null) Destroy(curGunPrefab.gameObject);

        // Only the owner may write these variables. Other instances get curGun from the callback
        // and the model from curGlobalWeaponIndex.
        if (IsOwner)
        {
            curWeaponIndex.Value = y;
            curGlobalWeaponIndex.Value = GameManager.instance.allWeapons.IndexOf(curGun);
        }
    }

    /// <summary>
    /// RequireOwnership is off, so any shooter's client can route damage here.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void TakeDamageServerRPC(float damage, ulong originID, bool isPvp = true)
    {
        // Dead targets ignore further damage, so the kill block runs at most once per life.
        if (health.Value <= 0) return;

        health.Value -= damage;

        if (health.Value <= 0)
        {
            // A PvP kill plays a sound for the killer and shows a gold effect above the killer. It
            // passes the victim's current match gold to AddGold for the killer and raises the
            // killer's score.
            if (isPvp)
            {
                GameManager.instance.SpawnSoundTargetedClientRPC("kill_player", Vector3.zero, originID);
                GameManager.instance.SpawnEffect("gold", NetworkManager.Singleton.ConnectedClients[originID].PlayerObject.transform.position + Vector3.up * 1.8f, true);
                GameManager.instance.AddGold((int)originID, GameManager.instance.playerMatchInfos[GameManager.instance.GetPlayerMatchInfoIndex(OwnerClientId)].gold);
                GameManager.instance.IncrementScore((int)originID);
            }
        }
    }

    [ServerRpc]
    public void RestoreHealthServerRPC(float healthGain)
    {
        // MoveTowards caps healing at maxHealth, e.g. 15 health with gain 10 and max 20 ends at
        // 20.
        health.Value = Mathf.MoveTowards(health.Value, maxHealth, healthGain);
    }

    public Unity.Netcode.NetworkVariable<float> health { get; set; }
    public void TakeDamage(float damage, ulong originID, bool isPvp)
    {
        TakeDamageServerRPC(damage, originID, isPvp);
    }

    void OnDash()
    {
        // A dash cannot restart while one is active; it ends through Invoke after dashDuration.
        if (!isDashing)
        {
            isDashing = true;
            dashDirection = transform.forward;
            Invoke("EndDash", dashDuration);
        }
    }

    void EndDash()
    {
        isDashing = false;
    }

    void OnHealthChange(float before, float after)
    {
        // Only the owner sees the flash, and only when health drops.
        if (!IsOwner)
            return;
        if (before > after)
        {
            StartCoroutine("HurtFlash");
        }
    }

    /// <summary>
    /// Steps the red overlay up over about 0.15 s, then clears it to fully transparent.
    /// </summary>
    IEnumerator HurtFlash()
    {
        GameManager.instance.SetDeathOverlay(new Color(1, 0, 0, 0.1f));
        yield return new WaitForSeconds(0.05f);
        GameManager.instance.SetDeathOverlay(new Color(1, 0, 0, 0.3f));
        yield return new WaitForSeconds(0.05f);
        GameManager.instance.SetDeathOverlay(new Color(1, 0, 0, 0.5f));
        yield return new WaitForSeconds(0.05f);
        GameManager.instance.SetDeathOverlay(new Color(0.5f, 0.5f, 0.5f, 0f));
    }
}
