// Stand-in for Unity's navigation: an agent that walks straight toward its destination on the ground plane.
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Walks the agent in a straight line over the ground plane each Update, without the navmesh
    /// pathfinding Unity does.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        [NonSerialized] public bool isStopped;
        [NonSerialized] Vector3 target, motion;
        [NonSerialized] bool pathSet;

        public Vector3 destination
        {
            set { target = value; pathSet = true; }
        }

        public void ResetPath() => pathSet = false;

        public bool hasPath => enabled && pathSet;
        public float remainingDistance => Ahead().magnitude;
        public Vector3 velocity => enabled ? motion : Vector3.zero;
        public Vector3 desiredVelocity => velocity;

        Vector3 Ahead() => new(target.x - transform.position.x, 0, target.z - transform.position.z);

        void Update()
        {
            Vector3 ahead = Ahead();
            float left = ahead.magnitude - stoppingDistance;
            motion = pathSet && !isStopped && left > 0 ? ahead.normalized * speed : Vector3.zero;
            if (motion != Vector3.zero)
            {
                transform.position += ahead.normalized * Mathf.Min(speed * Time.deltaTime, left);
                transform.rotation = Quaternion.LookRotation(ahead);
            }
        }
    }
}
