/*
 * Moves a platform toward one of two destinations depending on how many signals are active, and
 * carries agents standing on it by parenting them. Each AddSignal or RemoveSignal changes a
 * counter and re-evaluates the target.
 */
using UnityEngine;
using Zenravo.Core; 
using Zenravo.Core.Events;

namespace Zenravo.Puzzles
{
    public class PlatformController : MovingObject
    {
        [Header("Platform Settings")]
        [SerializeField] private int _requiredSignals = 1;
        [SerializeField] private float _moveSpeed = 3f;

        private int _currentSignals = 0;

        public void AddSignal() 
        {
            _currentSignals++;
            UpdateTarget();
        }

        public void RemoveSignal() 
        {
            _currentSignals--;
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            // With _requiredSignals 2, the first signal gives 1 and passes false. The second gives
            // 2 and passes true. One removal goes back to false.
            SetDestination(_currentSignals >= _requiredSignals, _moveSpeed);
        }

        protected override void OnDestinationReached()
        {
            // Zeroes the vertical velocity of child bodies other than the platform's own _rb, so
            // parented riders don't keep drifting once it stops.
            var riders = GetComponentsInChildren<Rigidbody2D>();
            foreach (var rb in riders)
            {
                if (rb != _rb) 
                {
                    rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0);
                }
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.GetComponent<AgentMovement>())
            {
                foreach(var point in collision.contacts)
                {
                    // Only a mostly vertical contact with normal y below -0.5 parents the agent,
                    // so side bumps are ignored.
                    if (point.normal.y < -0.5f)
                    {
                        collision.transform.SetParent(transform);
                        break;
                    }
                }
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (collision.gameObject.GetComponent<AgentMovement>())
            {
                collision.transform.SetParent(null);
            }
        }
    }
}
