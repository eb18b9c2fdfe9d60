/*
 * Finds every damageable object with a collider inside a sphere and returns each one once. The
 * target type filters hits by whether the object's root carries a PlayerController.
 */
using Unity.Netcode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MF
{
    public enum TargetType
    {
        Enemy,
        Player,
        Both
    }

    public static List<IHealth> DamageCast(Vector3 pos, float radius, TargetType targetPlayers = TargetType.Player)
    {
        var cols = Physics.OverlapSphere(pos, radius);
        List<IHealth> hits = new List<IHealth>();
        for (int i = 0; i < cols.Length; i++)
        {
            // The lookup uses the root, so a hit on any child collider counts for the whole
            // object.
            var h = cols[i].transform.root.GetComponent<IHealth>();
            if (h != null) {
                var p = cols[i].transform.root.GetComponent<PlayerController>();
                // Player keeps only roots with a PlayerController and Enemy keeps only roots
                // without one. Both skips this filter.
                if ((targetPlayers == TargetType.Player && p == null) || (targetPlayers == TargetType.Enemy && p != null))
                    continue;
                // An object with several colliders in the sphere is listed once, so callers damage
                // it once.
                if (!hits.Contains(h))
                    hits.Add(h);
            }
        }

        return hits;
    }
}
