/*
 * Records a clone's inputs and resulting state into a ReplayClip, one ReplayFrame per physics
 * step. StartRecording resets the input buffer, calls TimeManager and snapshots cable positions.
 * The Set, Trigger and Cancel methods fill the buffer from outside. FixedUpdate applies the buffer
 * to movement and interaction and appends a frame, and StopRecording resumes time and pads the
 * clip to the requested length. StartRecording must run before StopRecording, since the clip is
 * created there.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.Puzzles;

namespace Zenravo.Cloning
{
    public class CloneRecorder : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private AgentMovement _movement;
        [SerializeField] private AgentInteraction _interaction;

        [Header("Detection")]
        [SerializeField] private float _groundCheckDistance = 1.1f;
        [SerializeField] private LayerMask _groundLayer; 
        
        [Header("Fallback Detection")]
        [SerializeField] private LayerMask _cableLayer;
        [SerializeField] private float _fallbackScanRadius = 15f;

        private ReplayClip _currentClip;
        private bool _isRecording;
        private float _maxRecordTime;

        // 輸入緩衝
        private Vector2 _currentMoveInput;
        private bool _jumpDownFrame;
        private bool _jumpHeld;
        private bool _interactPressedFrame;

        private void Awake()
        {
            // Replaces the inspector references with components found on this object.
            _movement = GetComponent<AgentMovement>();
            _interaction = GetComponent<AgentInteraction>();

            // The serialized masks are also overwritten here with masks built from layer names.
            _groundLayer = (1 << LayerMask.NameToLayer("Ground")) |
                           (1 << LayerMask.NameToLayer("MovingPlatform")) |
                           (1 << LayerMask.NameToLayer("Pushable"));

            _cableLayer = (1 << LayerMask.NameToLayer("Cable"));
        }

        public void StartRecording(float maxTime)
        {
            // Each call starts a fresh clip; an earlier clip survives only where StopRecording's
            // return value was kept.
            _currentClip = new ReplayClip();
            _isRecording = true;
            _maxRecordTime = maxTime;
            
            // Clears buffered input so presses made before recording don't leak into the first
            // frame.
            _currentMoveInput = Vector2.zero;
            _jumpDownFrame = false;
            _jumpHeld = false;
            _interactPressedFrame = false;

            // Calls SetTimeStop(true) only when a TimeManager instance exists; StopRecording calls
            // it with false.
            if (TimeManager.Instance) TimeManager.Instance.SetTimeStop(true);

            // With an active cable puzzle manager, the room's cable list is used; otherwise nearby
            // cables are found by a circle scan.
            if (CablePuzzleManager.CurrentActiveManager != null)
            {
                foreach (var cable in CablePuzzleManager.CurrentActiveManager.RoomCables)
                {
                    if (cable == null) continue;
                    
                    _currentClip.RecordedCables.Add(new CableStateData(
                        cable.ID, 
                        cable.transform.position
                    ));
                }
            }
            else
            {
                // 使用 OverlapCircleAll 而非 TryGetComponent，因為 Column Root 可能有子物件
                var hits = Physics2D.OverlapCircleAll(transform.position, _fallbackScanRadius, _cableLayer);
                // Several colliders can belong to one cable, so IDs keep each cable to a single
                // entry.
                var processedIDs = new System.Collections.Generic.HashSet<string>();

                foreach (var hit in hits)
                {
                    var cable = hit.GetComponentInParent<CableVerlet>();
                    if (cable != null && !processedIDs.Contains(cable.ID))
                    {
                        processedIDs.Add(cable.ID);
                        _currentClip.RecordedCables.Add(new CableStateData(cable.ID, cable.transform.position));
                    }
                }
            }
        }
        
        public ReplayClip StopRecording()
        {
            _isRecording = false;
            // Clears movement input so the agent doesn't keep moving in the last recorded
            // direction.
            _movement.SetInputVector(Vector2.zero);
            if (TimeManager.Instance) TimeManager.Instance.SetTimeStop(false);

            // Number of frames for the full duration. For example, 5 s at 0.02 s per step gives
            // 250 frames, so a clip of 180 frames gets 70 padding frames.
            int targetFrames = Mathf.CeilToInt(_maxRecordTime / Time.fixedDeltaTime);
            int currentFrames = _currentClip.Frames.Count;
            
            // Clips already at or above the target length are not trimmed.
            if (currentFrames < targetFrames)
            {
                // 使用建構函式創建 Padding Frame，明確指定 IsPadding = true
                // 傳入 _interaction.CurrentHeldID 確保回放初始狀態正確
                ReplayFrame paddingFrame = new ReplayFrame(
                    Vector2.zero, false, false, false, 
                    transform.position, true, false, 
                    _interaction.CurrentHeldID, // 傳入當前狀態
                    true // isPadding
                );

                for (int i = 0; i < (targetFrames - currentFrames); i++)
                {
                    // All padding frames are the same value: zero input, the position at stop,
                    // grounded true, not dragging, and the held ID at stop time.
                    _currentClip.Frames.Add(paddingFrame);
                }
            }
            return _currentClip;
        }

        public void SetMoveInput(Vector2 input) => _currentMoveInput = input;
        
        /// <summary>
        /// The press is one-shot in _jumpDownFrame, while _jumpHeld stays set until CancelJump, so
        /// the release timing is recorded too.
        /// </summary>
        public void TriggerJump()
        {
            _jumpDownFrame = true;
            _jumpHeld = true; 
        }
        
        public void CancelJump()
        {
            _jumpHeld = false;
            // Also cancels on movement right away, not only at the next FixedUpdate.
            _movement.CancelJump();
        }
        
        public void TriggerInteract()
        {
            // While the clone holds a cable, pressing interact releases it at once instead of
            // buffering a press.
            var cloneIntx = _interaction as CloneInteraction;
            if (cloneIntx != null && cloneIntx.IsHoldingCable)
            {
                _interaction.StopInteract();
                return;
            }
            
            _interactPressedFrame = true;
        }
        
        public void CancelInteract()
        {
            var cloneIntx = _interaction as CloneInteraction;
            // Releasing the button does not drop a held cable; only the next press does.
            if (cloneIntx != null && cloneIntx.IsHoldingCable) return;

            _interaction.StopInteract();
        }

        private void FixedUpdate()
        {
            if (!_isRecording) return;

            const float GroundRayOffsetY = 0.1f;
            
            _movement.SetInputVector(_currentMoveInput);
            // Buffered input is applied before the frame is stored, so each frame holds the inputs
            // that drove that step.
            if (_jumpDownFrame) _movement.TryJump();
            if (!_jumpHeld) _movement.CancelJump();
            if (_interactPressedFrame) _interaction.TryInteract();

            bool isGrounded = false;
            // The ray starts 0.1 above the pivot and reaches _groundCheckDistance downward, so it
            // still hits ground the pivot slightly overlaps.
            if (Physics2D.Raycast(transform.position + Vector3.up * GroundRayOffsetY, Vector2.down, _groundCheckDistance, _groundLayer).collider)
                isGrounded = true;

            // 注意：這裡的構造函式不傳最後一個 padding 參數，所以預設為 false (正常幀)
            ReplayFrame frame = new ReplayFrame(
                _currentMoveInput,
                _jumpDownFrame,
                _jumpHeld,
                _interactPressedFrame,
                transform.position,
                isGrounded,
                _movement.IsDragging,
                _interaction.CurrentHeldID
            );

            _currentClip.Frames.Add(frame);

            // One-shot flags are cleared after recording, so each press appears in exactly one
            // frame; the held flag and move input carry over.
            _jumpDownFrame = false;
            _interactPressedFrame = false;
        }
    }
    
    /// <summary>
    /// Snapshot of one physics step: inputs given, resulting position, ground and drag state, held
    /// object's ID, and whether it is filler added at stop.
    /// </summary>
    [System.Serializable]
    public struct ReplayFrame
    {
        public Vector2 MoveInput;
        public bool JumpDown;
        public bool JumpHeld;
        public bool InteractPressed;
        public Vector2 Position;
        public bool IsGrounded;
        public bool IsDragging;
        public bool IsPadding;
        public string HeldObjectID;
        
        /// <summary>
        /// heldID and padding have defaults, so recorded frames need not pass the padding flag.
        /// </summary>
        public ReplayFrame(Vector2 move, bool jumpDown, bool jumpHeld, bool interact, Vector2 pos, bool grounded, bool dragging, string heldID = null, bool padding = false)
        {
            MoveInput = move;
            JumpDown = jumpDown;
            JumpHeld = jumpHeld;
            InteractPressed = interact;
            Position = pos;
            IsGrounded = grounded;
            IsDragging = dragging;
            IsPadding = padding; // 設定填充標記
            HeldObjectID = heldID;
        }
    }

    /// <summary>
    /// A cable's ID with its position when recording started.
    /// </summary>
    [System.Serializable]
    public struct CableStateData
    {
        public string ID;
        public Vector2 StartPosition;

        public CableStateData(string id, Vector2 pos)
        {
            ID = id;
            StartPosition = pos;
        }
    }

    /// <summary>
    /// One take: recorded frames plus the cable states at its start.
    /// </summary>
    [System.Serializable]
    public class ReplayClip
    {
        public System.Collections.Generic.List<ReplayFrame> Frames = new System.Collections.Generic.List<ReplayFrame>();
        // 關卡一開始時的線纜狀態
        public System.Collections.Generic.List<CableStateData> RecordedCables = new System.Collections.Generic.List<CableStateData>();
    }
}
