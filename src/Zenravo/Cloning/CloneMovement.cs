/*
 * Clone movement that adds the velocity of a moving object under the clone to its jump, so a clone
 * jumping off a lift keeps the lift's motion.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.Puzzles; 

namespace Zenravo.Cloning
{
    public class CloneMovement : AgentMovement
    {
        [Header("Jump Platform Inheritance")]
        [SerializeField] private float _jumpPlatformRayExtra = 0.2f;
        [SerializeField] private LayerMask _supportLayerOverride;

        protected static readonly int CloneJumpUpAnim = Animator.StringToHash("Clone_JumpUp");

        protected override void ExecuteJump()
        {
            // Read before the base jump runs, so the probe sees what the clone stands on at
            // takeoff.
            Vector2 platformVelocity = GetCurrentMovingPlatformVelocity();

            base.ExecuteJump();

            if (platformVelocity != Vector2.zero)
            {
                _rb.linearVelocity += platformVelocity;
            }

            if (_animator) _animator.Play(CloneJumpUpAnim);
        }

        private Vector2 GetCurrentMovingPlatformVelocity()
        {
            // A zero override mask means the base ground layers are used instead.
            LayerMask maskToUse = (_supportLayerOverride.value != 0)
                ? _supportLayerOverride
                : _groundLayer;

            Vector2 origin =
                (Vector2)transform.position + _col.offset;

            // Reaches from the collider centre past its bottom edge. For example, height 1 with
            // extra 0.2 casts 0.7 units down.
            float rayDist =
                (_col.size.y * 0.5f) + _jumpPlatformRayExtra;

            RaycastHit2D hit =
                Physics2D.Raycast(origin, Vector2.down, rayDist, maskToUse);

            if (!hit.collider) return Vector2.zero;

            // Searched on parents so a child collider of the moving object still counts.
            var moving = hit.collider.GetComponentInParent<MovingObject>();
            if (!moving) return Vector2.zero;

            return moving.VelocityThisStep;
        }
    }
}
