/*
 * Moves a 2D agent from an input vector that live or replayed input sets through SetInputVector.
 * Each FixedUpdate checks the ground, runs the jump buffer, steers horizontal velocity with
 * impulses and picks a gravity scale for the jump phase. Update flips facing and feeds the
 * animator. TryJump only arms a buffer, and the jump fires on a physics step where the agent is
 * grounded and not dragging. In replay mode the animator is driven through UpdateReplayAnimations
 * instead, and SetIsDragging switches to push-pull speed.
 */
using UnityEngine;
using Zenravo.Player;

namespace Zenravo.Core
{
    [RequireComponent(typeof(Rigidbody2D), typeof(CapsuleCollider2D))]
    public abstract class AgentMovement : MonoBehaviour
    {
        [Header("Data Configuration")]
        [SerializeField] protected AgentMovementConfigSO _movementData;

        [Header("Physics Checks")]
        [SerializeField] protected LayerMask _groundLayer;

        [SerializeField] protected Animator _animator;

        // --- COMPONENTS ---
        protected Rigidbody2D _rb;
        protected CapsuleCollider2D _col;
        
        // --- STATE ---
        protected Vector2 _currentInputVector;
        protected bool _isGrounded;
        protected bool _isDragging;
        protected float _jumpBufferCounter;
        protected AgentSoundSource _audioSource;

        protected static readonly int SpeedAnim = Animator.StringToHash("Speed");
        protected static readonly int IsGroundedAnim = Animator.StringToHash("IsGrounded");
        protected static readonly int VerticalVelocityAnim = Animator.StringToHash("VerticalVelocity");
        protected static readonly int IsDraggingAnim = Animator.StringToHash("IsDragging");
        protected static readonly int LocalVelocityXAnim = Animator.StringToHash("LocalVelocityX");

        protected bool _isReplayMode = false;
        
        public bool IsGrounded => _isGrounded;
        public bool IsDragging => _isDragging;
        
        public LayerMask GroundLayer => _groundLayer;
        protected virtual void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();
            _col = GetComponent<CapsuleCollider2D>();
            _audioSource = GetComponent<AgentSoundSource>();

            if (_movementData == null) 
                Debug.LogError("Movement Data is missing on " + gameObject.name + "!");
        }

        protected virtual void Update()
        {
            // 1. Visual Orientation (Precision: Handle Scale Flip-Flop)
            if (_currentInputVector.x != 0 && !_isDragging)
            {
                // Facing is not flipped while dragging, so the agent keeps facing the box while
                // pulling it backwards.
                transform.localScale = new Vector3(Mathf.Sign(_currentInputVector.x), 1f, 1f);
            }
            
            UpdateAnimations();
        }

        protected virtual void FixedUpdate()
        {
            // Ground is checked first so a buffered jump can fire on the step the agent lands.
            CheckGrounded();

            // 2. Timers
            if (_jumpBufferCounter > 0) 
            { 
                // The decrement comes before the grounded test, so the step that brings the
                // counter to zero or below still gets a chance to jump.
                _jumpBufferCounter -= Time.fixedDeltaTime; 
                if (_isGrounded && !_isDragging) 
                { 
                    ExecuteJump(); 
                    _jumpBufferCounter = 0f; 
                } 
            }

            ApplyMovement();
            ApplyGravityModifiers(); 
        }

        public void SetReplayMode(bool state)
        {
            _isReplayMode = state;
        }

        /// <summary>
        /// Sets the same animator parameters as UpdateAnimations, but from the values passed in.
        /// LocalVelocityX is velocity times facing, so moving left at 3 while facing left gives +3.
        /// </summary>
        public void UpdateReplayAnimations(Vector2 calculatedVelocity, bool isGrounded, bool isDragging)
        {
            if (!_animator) return;

            _animator.SetFloat(SpeedAnim, Mathf.Abs(calculatedVelocity.x));
            _animator.SetBool(IsGroundedAnim, isGrounded);
            _animator.SetFloat(VerticalVelocityAnim, calculatedVelocity.y);
            _animator.SetBool(IsDraggingAnim, isDragging);
            
            float localVelX = calculatedVelocity.x * transform.localScale.x;
            _animator.SetFloat(LocalVelocityXAnim, localVelX);
        }

        public void SetIsDragging(bool state) => _isDragging = state;

        // --- MOVEMENT LOGIC ---
        protected void ApplyMovement()
        {
            if (!_movementData) return;
            
            float targetSpeed = _isDragging ? _movementData.pushPullSpeed : _movementData.maxMoveSpeed;
            float targetVelocityX = _currentInputVector.x * targetSpeed;

            float accel;
            // Dragging uses half the ground acceleration even in the air. On the ground,
            // deceleration applies when the target speed is near zero.
            if (_isDragging) 
            {
                accel = _movementData.groundAcceleration * 0.5f; 
            }
            else if (_isGrounded) 
            {
                accel = Mathf.Abs(targetVelocityX) > 0.01f ? _movementData.groundAcceleration : _movementData.deceleration;
            }
            else 
            {
                accel = _movementData.airAcceleration;
            }

            float speedDif = targetVelocityX - _rb.linearVelocity.x;
            float velocityChange = speedDif * accel * Time.fixedDeltaTime;

            // Multiplying by mass makes the velocity change speedDif times accel times step at any
            // mass. Example: target 5, current 0, accel 10 and a 0.02 step give a change of 1,
            // which shrinks as the gap closes.
            _rb.AddForce(Vector2.right * (velocityChange * _rb.mass), ForceMode2D.Impulse);
        }

        protected void CheckGrounded()
        {
            bool wasGrounded = _isGrounded;
            
            // Width reduced to 90% to prevent horizontal "ground stick" when walking near walls.
            Vector2 boxSize = new Vector2(_col.size.x * 0.9f, 0.1f);
            // The origin is the bottom edge of the capsule, including its offset.
            Vector2 boxOrigin = (Vector2)transform.position + _col.offset + Vector2.down * (_col.size.y / 2f);
            
            _isGrounded = Physics2D.OverlapBox(boxOrigin, boxSize, 0f, _groundLayer);

            // LAND DETECTION (Clean Jump)
            if (!wasGrounded && _isGrounded && _rb.linearVelocity.y <= 0.1f)
            {
                if (_audioSource) _audioSource.HandleLand();
            }
        }

        protected void ApplyGravityModifiers()
        {
            if (!_movementData) return;

            if (_isDragging && _isGrounded)
            {
                _rb.gravityScale = _movementData.defaultGravityScale;
                return;
            }

            // An airborne agent below the apex speed threshold gets apex gravity. Otherwise a
            // falling or still agent, grounded included, gets fall gravity, and a rising agent
            // gets rise gravity.
            if (!_isGrounded && Mathf.Abs(_rb.linearVelocity.y) < _movementData.apexVelThreshold)
            {
                _rb.gravityScale = _movementData.defaultGravityScale * _movementData.apexGravityMult;
            }
            else if (_rb.linearVelocity.y <= 0)
            {
                _rb.gravityScale = _movementData.defaultGravityScale * _movementData.fallGravityMult;
            }
            else
            {
                _rb.gravityScale = _movementData.defaultGravityScale * _movementData.riseGravityMult;
            }
        }

        protected virtual void UpdateAnimations()
        {
            if (_isReplayMode) return;
            
            if (!_animator) return;

            _animator.SetFloat(SpeedAnim, Mathf.Abs(_rb.linearVelocity.x));
            _animator.SetBool(IsGroundedAnim, _isGrounded);
            _animator.SetFloat(VerticalVelocityAnim, _rb.linearVelocity.y);
            _animator.SetBool(IsDraggingAnim, _isDragging);
            
            float localVelX = _rb.linearVelocity.x * transform.localScale.x;
            _animator.SetFloat(LocalVelocityXAnim, localVelX);
        }

        public virtual void SetInputVector(Vector2 input) => _currentInputVector = input;
        
        public virtual void ForceStop() 
        { 
            _currentInputVector = Vector2.zero; 
            // Vertical velocity is kept. Only the drag flag is cleared, not any joint held by
            // AgentInteraction.
            _rb.linearVelocity = new Vector2(0, _rb.linearVelocity.y);
            _isDragging = false; 
        }

        public virtual void TryJump() { if (_movementData) _jumpBufferCounter = _movementData.jumpBufferTime; }
        
        protected virtual void ExecuteJump()
        {
            if (!_movementData) return;
            
            // Play Jump Sound
            if (_audioSource) _audioSource.HandleJump();

            // Zeroing vertical speed first gives each jump the same impulse whether the agent was
            // rising or falling.
            _rb.linearVelocity = new Vector2(_rb.linearVelocity.x, 0f);
            _rb.AddForce(Vector2.up * _movementData.jumpForce, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Clears any buffered jump and halves upward speed. Speed is untouched while falling.
        /// </summary>
        public virtual void CancelJump()
        {
            _jumpBufferCounter = 0f;
            if (_rb.linearVelocity.y > 0f) 
                _rb.linearVelocity = new Vector2(_rb.linearVelocity.x, _rb.linearVelocity.y * 0.5f);
        }
    }
}
