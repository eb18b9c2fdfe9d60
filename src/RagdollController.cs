/*
 * Switches a character between animation and ragdoll physics. Init finds the child rigidbodies,
 * records the one tagged "Head", and drops the root's own body from the list. The activate and
 * deactivate methods then flip every listed body between simulated and kinematic and turn the
 * Animator off or on to match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RagdollController : MonoBehaviour
{
    [HideInInspector] public Transform head;

    Collider[] thirdPersonColliders;
    List<Rigidbody> ragdollRbs;

    Animator thirdPersonAnim;

    private void Start()
    {
        Init();
    }

    void Init()
    {
        thirdPersonAnim = GetComponent<Animator>();
        ragdollRbs = GetComponentsInChildren<Rigidbody>().ToList();

        foreach(Rigidbody rb in ragdollRbs)
        {
            if(rb.transform.CompareTag("Head"))
            {
                head = rb.transform;
            }
        }

        // The root body is excluded so that toggling the ragdoll never changes physics on the
        // character's root.
        foreach(Rigidbody rb in ragdollRbs)
        {
            if (rb.transform == transform.root)
            {
                ragdollRbs.Remove(rb);
                // The break is required because removing from the list while the foreach is still
                // enumerating would throw on the next step.
                break;
            }
        }
    }

    public void ActivateRagdoll()
    {
        // This builds the list lazily, so a call made before Start runs still works.
        if (ragdollRbs == null) Init();

        foreach(Rigidbody rb in ragdollRbs)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
        }

        thirdPersonAnim.enabled = false;
    }

    public void DeactivateRagdoll()
    {
        if (ragdollRbs == null) Init();

        foreach (Rigidbody rb in ragdollRbs)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        thirdPersonAnim.enabled = true;
    }
}
