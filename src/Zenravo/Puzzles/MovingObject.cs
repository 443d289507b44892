/*
 * Base for objects that glide between their start position and start plus _moveOffset. Subclasses
 * call SetDestination to choose an end and a speed. FixedUpdate steps toward it each physics tick,
 * records the step as DeltaThisStep, and calls OnDestinationReached once when motion stops.
 * Registering with TimeManager lets a pause freeze movement and zero the reported delta.
 */
using UnityEngine;
using Zenravo.Core;

namespace Zenravo.Puzzles
{
    public abstract class MovingObject : MonoBehaviour, IPauseable
    {
        [Header("Base Movement Settings")]
        [SerializeField] protected Vector3 _moveOffset = new Vector3(0, 3, 0);
        [SerializeField] protected Rigidbody2D _rb; 

        protected Vector3 _startPos;
        protected Vector3 _targetPos;
        /// <summary>
        /// Starts at _startPos, so nothing moves until SetDestination is called.
        /// </summary>
        protected Vector3 _currentDestination; 
        protected float _currentSpeed;

        private bool _wasMoving;

        public Vector2 DeltaThisStep { get; private set; }
        /// <summary>
        /// Speed in units per second from the last step: a 0.05 step at the default fixedDeltaTime
        /// of 0.02 gives 2.5.
        /// </summary>
        public Vector2 VelocityThisStep => DeltaThisStep / Time.fixedDeltaTime;

        private bool _isPaused;

        protected virtual void Awake()
        {
            // Both endpoints are fixed from the position at Awake; moving the transform later
            // doesn't shift them.
            _startPos = transform.position;
            _targetPos = _startPos + _moveOffset;
            _currentDestination = _startPos;

            if (!_rb) _rb = GetComponent<Rigidbody2D>();
        }

        protected virtual void Start()
        {
            if (TimeManager.Instance) TimeManager.Instance.Register(this);
        }

        protected virtual void OnDestroy()
        {
            if (TimeManager.Instance) TimeManager.Instance.Unregister(this);
        }

        public void OnGamePaused()
        {
            _isPaused = true;
            DeltaThisStep = Vector2.zero;
        }

        public void OnGameResumed()
        {
            _isPaused = false;
        }

        protected virtual void FixedUpdate()
        {
            if (_isPaused) return;
            Vector3 previousPos = transform.position;

            // Anything within 0.01 units counts as arrived, so float rounding can't keep the
            // object moving forever.
            bool isCurrentlyMoving = Vector3.Distance(transform.position, _currentDestination) > 0.01f;

            if (isCurrentlyMoving)
            {
                Vector3 nextPos = Vector3.MoveTowards(transform.position, _currentDestination, _currentSpeed * Time.fixedDeltaTime);

                // With a Rigidbody2D, the move goes through MovePosition so the body moves inside
                // the physics simulation; otherwise the transform is set directly.
                if (_rb) _rb.MovePosition(nextPos);
                else transform.position = nextPos;

                // The delta comes from the computed nextPos, not from where the transform ends up.
                DeltaThisStep = nextPos - previousPos;
            }
            else
            {
                DeltaThisStep = Vector2.zero;
            }

            // Fires only on the tick when moving turns into stopped, not on every idle tick; a
            // destination set where the object already stands never fires it.
            if (_wasMoving && !isCurrentlyMoving)
            {
                OnDestinationReached();
            }

            _wasMoving = isCurrentlyMoving;
        }

        protected virtual void OnDestinationReached() { }

        protected void SetDestination(bool goToTarget, float speed)
        {
            _currentDestination = goToTarget ? _targetPos : _startPos;
            _currentSpeed = speed;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            // In edit mode the line is drawn from the current position, since _targetPos is set
            // only in Awake.
            Vector3 target = Application.isPlaying ? _targetPos : transform.position + _moveOffset;
            Gizmos.DrawLine(transform.position, target);
        }
    }
}
