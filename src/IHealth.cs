/*
 * Contract for objects with networked health that take damage.
 */
using Unity.Netcode;

public interface IHealth
{
    NetworkVariable<float> health { get; set; }

    void TakeDamage(float damage, ulong originID, bool isPvp);
}
