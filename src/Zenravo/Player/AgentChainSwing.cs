/*
 * Lets a 2D physics character grab and swing on chain links while airborne. Each frame while it is
 * not swinging, Update probes a circle at the grab point for a link on the chain layer.
 * AttachToLink then adds a HingeJoint2D that pins the hand anchor to that link's body and raises
 * the start event. While attached, SwingMove, which callers invoke with input, pushes the body
 * along the swing and climbs to neighbouring links through the link's manager. SwingJump removes
 * the joint and launches the body. The visual child follows the held link's rotation in LateUpdate
 * and eases back upright once released.
 */
using UnityEngine;
using Zenravo.Core;

namespace Zenravo.Player
{
    [RequireComponent(typeof(Rigidbody2D), typeof(CapsuleCollider2D))]
    public class AgentChainSwing : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private AgentMovement _movement;
        [SerializeField] private Transform _grabPoint;
        [SerializeField] private Animator _animator;

        [Tooltip("The Visual Child Object (Sprite + Animator)")]
        [SerializeField] private Transform _visualRoot;

        [Header("Audio")]
        [SerializeField] private Core.Events.AudioEventChannel _audioChannel;
        [SerializeField] private Audio.AudioConfigSO _chainAudioConfig;

        [Header("Detection Settings")]
        [SerializeField] private float _grabRadius = 0.8f;
        [SerializeField] private LayerMask _chainLayer;

        [Header("Swing Settings")]
        [SerializeField] private float _climbCooldown = 0.2f;
        [SerializeField] private float _jumpOffForce = 15f;
        [SerializeField] private float _reattachCooldown = 0.5f;
        [SerializeField] private float _swingForce = 60f;

        [Header("Visual Polish")]
        [SerializeField] private Vector2 _handAnchor = new Vector2(0f, 1.2f);

        private Environment.ChainLink _currentLink;
        private Rigidbody2D _rb;
        private HingeJoint2D _joint;
        private float _lastClimbTime;
        private float _lastDetachTime;
        private bool _isSwinging;

        public event System.Action OnStartSwinging;
        public event System.Action OnStopSwinging;

        public bool IsSwinging => _isSwinging;

        private static readonly int SwingAnimation = Animator.StringToHash("Player_Swing");
        private static readonly int JumpAnimation = Animator.StringToHash("Player_JumpUp");

        /// <summary>
        /// Fills references left unset in the inspector. The visual root falls back to the
        /// animator's transform, so with no animator it stays null and all rotation handling is
        /// skipped.
        /// </summary>
        private void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();
            if (!_movement) _movement = GetComponent<AgentMovement>();
            if (!_grabPoint) _grabPoint = transform;
            if (!_animator) _animator = GetComponentInChildren<Animator>();

            if (!_visualRoot && _animator)
            {
                _visualRoot = _animator.transform;
            }
        }

        private void Update()
        {
            if (!_isSwinging)
            {
                CheckForChain();

                // AUTO-STRAIGHTEN: Rotate the visual child back to 0 rotation
                if (_visualRoot)
                {
                    // Turns at most 720 degrees per second. At 60 fps that is about 12 degrees per
                    // frame, so a 90 degree tilt clears in roughly an eighth of a second.
                    _visualRoot.rotation = Quaternion.RotateTowards(
                        _visualRoot.rotation,
                        Quaternion.identity,
                        720f * Time.deltaTime
                    );
                }
            }
        }

        private void LateUpdate()
        {
            // Align the visual child with the link being held
            if (_isSwinging && _currentLink && _visualRoot)
            {
                // This runs in LateUpdate, after Update, and copies the link's world rotation
                // directly with no easing.
                _visualRoot.rotation = _currentLink.transform.rotation;
            }
        }

        private void CheckForChain()
        {
            // Reattaching is blocked for _reattachCooldown seconds after a detach (0.5 by
            // default), so the character does not instantly regrab the chain it just jumped off.
            if (Time.time < _lastDetachTime + _reattachCooldown) return;
            if (_movement.IsGrounded) return;

            // Check the grab point position, not the root
            Collider2D col = Physics2D.OverlapCircle(_grabPoint.position, _grabRadius, _chainLayer);

            // Only the single collider returned is checked. If it has no ChainLink, no attach
            // happens this frame even if another link is in range.
            if (col && col.TryGetComponent(out Environment.ChainLink link))
            {
                AttachToLink(link);
            }
        }

        public void SwingMove(Vector2 input)
        {
            if (!_isSwinging) return;

            if (Mathf.Abs(input.x) > 0.1f)
            {
                Vector3 linkPos = _currentLink.transform.position;

                // Calculate direction from the link to the player
                // We normalize it to ensure we are operating on the unit circle (length 1)
                Vector2 radialDir = (transform.position - linkPos).normalized;

                // Rotating the radial direction 90 degrees counter-clockwise gives the tangent.
                // For example, hanging straight below the link gives radial (0,-1), which becomes
                // (1,0), so positive x input pushes right.
                Vector2 swingDir = new Vector2(-radialDir.y, radialDir.x);

                // The impulse is scaled by deltaTime so the push tracks frame length. With the
                // default force of 60, input 1 and 60 fps, each frame adds an impulse of 1.
                Vector2 finalForce = swingDir * (input.x * _swingForce * Time.deltaTime);

                _rb.AddForce(finalForce, ForceMode2D.Impulse);
            }

            if (Mathf.Abs(input.y) > 0.5f && Time.time > _lastClimbTime + _climbCooldown)
            {
                // Up input steps to index minus one and down input to index plus one, at most once
                // per _climbCooldown seconds. Nothing happens when GetLink returns no link for
                // that index.
                int dir = input.y > 0 ? -1 : 1;

                if (_currentLink && _currentLink.Manager)
                {
                    int nextID = _currentLink.LinkIndex + dir;
                    Environment.ChainLink nextLink = _currentLink.Manager.GetLink(nextID);

                    if (nextLink)
                    {
                        SwitchLink(nextLink);
                    }
                }
            }
        }

        public void SwingJump(Vector2 inputDirection)
        {
            if (!_isSwinging) return;

            // The launch always has an upward component. Sideways input tilts it, so x = 1 gives
            // (1,1), which normalises to about (0.71, 0.71), a 45 degree launch.
            Vector2 fling = Vector2.up;
            if (Mathf.Abs(inputDirection.x) > 0.1f)
            {
                fling += Vector2.right * inputDirection.x;
            }

            DetachFromChain(fling.normalized);
        }

        /// <summary>
        /// A new joint is created on each attach and destroyed on detach, so _joint exists only
        /// while swinging. _handAnchor is in the character's local space, and a zero connected
        /// anchor pins it to the link's origin. Rotation is frozen on the body so that only the
        /// visual child tilts.
        /// </summary>
        private void AttachToLink(Environment.ChainLink link)
        {
            _isSwinging = true;
            _currentLink = link;
            OnStartSwinging?.Invoke();
            _movement.ForceStop();

            _joint = gameObject.AddComponent<HingeJoint2D>();
            _joint.connectedBody = link.Rb;
            _joint.autoConfigureConnectedAnchor = false;
            _joint.anchor = _handAnchor;
            _joint.connectedAnchor = Vector2.zero;

            _rb.constraints = RigidbodyConstraints2D.FreezeRotation;

            if (_animator) _animator.Play(SwingAnimation);

            if (_audioChannel && _chainAudioConfig)
            {
                _audioChannel.PlayOneShotRaise(_chainAudioConfig, _grabPoint.position);
            }
        }

        /// <summary>
        /// Only the joint's connected body changes; the anchors and the swinging state stay as they
        /// are. The climb timer is reset here, which enforces the cooldown checked in SwingMove.
        /// </summary>
        private void SwitchLink(Environment.ChainLink newLink)
        {
            _currentLink = newLink;
            if (_joint) _joint.connectedBody = newLink.Rb;

            _lastClimbTime = Time.time;

            if (_audioChannel && _chainAudioConfig)
            {
                _audioChannel.PlayOneShotRaise(_chainAudioConfig, _grabPoint.position);
            }
        }

        /// <summary>
        /// Clearing _isSwinging hands control back to Update, which starts straightening the visual
        /// and, once the reattach cooldown passes, probing for chains again.
        /// </summary>
        private void DetachFromChain(Vector2 launchDir)
        {
            _isSwinging = false;
            _currentLink = null;
            _lastDetachTime = Time.time;
            OnStopSwinging?.Invoke();

            if (_joint)
            {
                Destroy(_joint);
                _joint = null;
            }

            // Uses Play (No Crossfade), Rotation straightens in Update
            if (_animator)
            {
                _animator.Play(JumpAnimation);
            }

            if (_audioChannel && _chainAudioConfig)
            {
                _audioChannel.PlayOneShotRaise(_chainAudioConfig, _grabPoint.position);
            }

            // A zero direction leaves the velocity untouched. SwingJump always passes a non-zero
            // vector because its y component starts at 1. Otherwise velocity is replaced outright,
            // at 15 units per second by default.
            if (launchDir != Vector2.zero)
            {
                _rb.linearVelocity = launchDir * _jumpOffForce;
            }
        }
    }
}
