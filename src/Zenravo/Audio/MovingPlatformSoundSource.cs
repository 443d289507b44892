/*
 * Plays the loop while the platform moves, taking its speed from the position change between
 * physics steps rather than from a rigidbody.
 */
using UnityEngine;

namespace Zenravo.Audio
{
    public class MovingPlatformSoundSource : MovingSoundSource
    {
        [Header("Platform Settings")]
        [SerializeField] private float _moveThreshold = 0.1f;

        private Vector3 _lastPosition;
        private float _currentSpeed;

        protected override void Start()
        {
            base.Start();
            // Seeding with the start position keeps the first step from reading a huge distance
            // from the origin.
            _lastPosition = transform.position;
        }

        private void FixedUpdate()
        {
            float dist = Vector3.Distance(transform.position, _lastPosition);
            // Units per second. Moving 0.004 units in a 0.02 s step gives 0.2, which is above the
            // default threshold of 0.1.
            _currentSpeed = dist / Time.fixedDeltaTime;
            _lastPosition = transform.position;
        }

        protected override bool ShouldPlay()
        {
            return _currentSpeed > _moveThreshold;
        }
    }
}
