/*
 * Marks an area with a ReplayMode choice and draws its BoxCollider2D in the scene view, red for
 * PhysicsOnly and green otherwise.
 */
using UnityEngine;
using Zenravo.Core;

namespace Zenravo.Cloning
{
    public class ReplayZone : MonoBehaviour
    {
        [Header("Zone Settings")]
        [Tooltip("PhysicsOnly = Elevators/Pushing Boxes.\nStaticPrecision = Normal Parkour.")]
        public ReplayMode ZoneMode = ReplayMode.PhysicsOnly;

        private void OnDrawGizmos()
        {
            Gizmos.color = ZoneMode == ReplayMode.PhysicsOnly ? 
                new Color(1, 0, 0, 0.1f) : 
                new Color(0, 1, 0, 0.1f); 

            var col = GetComponent<BoxCollider2D>();
            if (col)
            {
                // Draws at the world position plus the collider offset with the collider's own
                // size, ignoring rotation and scale.
                Gizmos.DrawCube(transform.position + (Vector3)col.offset, col.size);
            }
        }
    }
}
