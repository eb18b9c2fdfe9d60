/*
 * Networked door whose open state lives in a server-written NetworkVariable. Any client's
 * interaction asks the server to flip it. Every instance's Update swings the hinge toward -110 or
 * 0 degrees around Y at 360 degrees per second.
 */
using Unity.Netcode;
using UnityEngine;

public class Door : NetworkBehaviour, IInteractable
{
    public NetworkVariable<bool> isOpen;

    public Transform doorHinge;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (isOpen.Value)
        {
            Vector3 targetRot = new(0, -110, 0);
            doorHinge.transform.localRotation = Quaternion.RotateTowards(doorHinge.transform.localRotation, Quaternion.Euler(targetRot), 360 * Time.deltaTime);
        }
        else
        {
            Vector3 targetRot = new(0, 000, 0);
            doorHinge.transform.localRotation = Quaternion.RotateTowards(doorHinge.transform.localRotation, Quaternion.Euler(targetRot), 360 * Time.deltaTime);

        }
    }

    public void OnInteract()
    {
        ToggleOpenServerRPC();
    }

    /// <summary>
    /// RequireOwnership = false lets clients that don't own the door send the toggle.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ToggleOpenServerRPC()
    {
        isOpen.Value = !isOpen.Value;
    }
}
