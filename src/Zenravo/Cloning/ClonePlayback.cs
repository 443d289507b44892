/*
 * Drives a clone from a recorded ReplayClip, one frame per physics step, in place of live input.
 * StartPlayback resets state, puts movement into replay mode and prepares any active cable puzzle.
 * FixedUpdate then applies each frame's move, jump, interact and held-cable data, and drives
 * animations from the velocity implied by the recorded positions. In StaticPrecision mode it also
 * pulls the body toward each recorded position, and ReplayZone triggers switch that mode. Once the
 * index passes the last frame, playback stops and the clone is destroyed.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Effects;
using Zenravo.Puzzles;

namespace Zenravo.Cloning
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class ClonePlayback : MonoBehaviour
    {
        [Header("Default Behavior")] [SerializeField] private ReplayMode _defaultMode;
        /// <summary>
        /// Mode used for each frame. It starts as _defaultMode, entering a ReplayZone sets it to
        /// that zone's mode, and leaving any ReplayZone sets it back to the default.
        /// </summary>
        [SerializeField] private ReplayMode _currentMode;

        [Header("References")] [SerializeField] private AgentMovement _movement;
        [SerializeField] private AgentInteraction _interaction;
        private Rigidbody2D _rb;

        private ReplayClip _clip;
        private int _playbackIndex = 0;
        private bool _isPlaying = false;

        [SerializeField] private float _correctionStrength = 0.8f;

        /// <summary>
        /// Jump-held value from the last applied frame. A release is the change from held to not
        /// held, so CancelJump runs once per release.
        /// </summary>
        private bool _prevJumpHeld = false;
        /// <summary>
        /// Position of the last non-padding frame, used to derive replay velocity. Padding frames
        /// leave it unchanged.
        /// </summary>
        private Vector2 _previousFramePosition;

        private void Awake()
        {
            _movement = GetComponent<AgentMovement>();
            _interaction = GetComponent<AgentInteraction>();
            _rb = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// FixedUpdate does nothing until this runs. ForceStop clears leftover velocity and the
        /// drag flag, and replay mode stops AgentMovement from overwriting the animator.
        /// </summary>
        public void StartPlayback(ReplayClip clip)
        {
            _clip = clip;
            _playbackIndex = 0;
            _isPlaying = true;
            _currentMode = _defaultMode;
            _prevJumpHeld = false;
            
            // With an empty clip the first FixedUpdate finishes playback at once.
            if (_clip.Frames.Count > 0)
            {
                _previousFramePosition = _clip.Frames[0].Position;
            }

            _interaction.IsReplayAgent = true;
            _movement.ForceStop();
            _movement.SetReplayMode(true);
            
            PrepareCablePuzzleForReplay();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var zone = other.GetComponent<ReplayZone>();
            if (zone != null)
            {
                _currentMode = zone.ZoneMode;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.GetComponent<ReplayZone>() != null)
            {
                _currentMode = _defaultMode;
            }
        }

        private void FixedUpdate()
        {
            if (!_isPlaying || _clip == null) return;

            // a) Check Completion
            if (_playbackIndex >= _clip.Frames.Count)
            {
                FinishPlayback();
                return;
            }

            // b) Prepare Frame Data
            ReplayFrame frame = _clip.Frames[_playbackIndex];

            // Padding frames hold the clone still, end any held jump and animate from the body's
            // real velocity.
            if (frame.IsPadding)
            {
                _movement.ForceStop();
                if (_prevJumpHeld) _movement.CancelJump();
                _prevJumpHeld = false;
                _movement.UpdateReplayAnimations(_rb.linearVelocity, _movement.IsGrounded, false);
            }
            else
            {
                // 1. Movement & Jump Logic
                _movement.SetInputVector(frame.MoveInput);

                // Jump Logic: Use buffered TryJump for hit registration
                if (frame.JumpDown) _movement.TryJump();

                // Variable Height Jump: Cancel if released (Apply ONCE per release)
                if (!frame.JumpHeld && _prevJumpHeld)
                {
                    _movement.CancelJump();
                }

                _prevJumpHeld = frame.JumpHeld;

                // 2. Interaction
                if (frame.InteractPressed) _interaction.TryInteract();

                // 3. Handle Visuals / Physics 
                // Calculate velocity MANUALLY (Pos / Time) to get smooth animations
                Vector2 calculatedVelocity = (frame.Position - _previousFramePosition) / Time.fixedDeltaTime;

                // Fix Spike on first frame
                if (_playbackIndex == 0) calculatedVelocity = Vector2.zero;

                // Example: positions 2.00 then 2.10 with a 0.02 s step give 5 units per second.
                _movement.UpdateReplayAnimations(calculatedVelocity, frame.IsGrounded, frame.IsDragging);

                // 4. Interaction / Box Logic
                string targetID = frame.HeldObjectID;
                string currentID = _interaction.CurrentHeldID;

                // Acts only when the recorded held cable differs from the current one, so an
                // unchanged grab is not re-applied. An empty recorded ID releases.
                if (targetID != currentID)
                {
                    if (!string.IsNullOrEmpty(targetID)) _interaction.ForceGrabCable(targetID);
                    else _interaction.ForceRelease();
                }
                
                _previousFramePosition = frame.Position;
            }
            
            // d) Modulated Precision Logic (No Time Scale Drift)
            if (_currentMode == ReplayMode.StaticPrecision && !frame.IsPadding)
            {
                // Runs after the frame's input is applied and is skipped for padding frames.
                ApplyPrecisionLogic(frame);
            }
            
            _playbackIndex++;
        }
        
        /// <summary>
        /// Moves the body part of the way toward the recorded position. With strength 0.8, body x 0
        /// and target x 1, the new x is 0.8. MovePosition applies it on the next physics step.
        /// </summary>
        private void ApplyPrecisionLogic(ReplayFrame frame)
        {
            // Target Position
            Vector2 targetPos = frame.Position;

            // Calculate the corrective vector
            // We want to move towards the target, not force it.
            Vector2 currentPos = _rb.position;
            Vector2 newPos = currentPos;

            newPos.x = Mathf.Lerp(currentPos.x, targetPos.x, _correctionStrength);
            newPos.y = Mathf.Lerp(currentPos.y, targetPos.y, _correctionStrength);

            _rb.MovePosition(newPos);
        }

        private void FinishPlayback()
        {
            // Cleared first so FixedUpdate stops calling this while the dematerialize effect runs.
            _isPlaying = false;
            _movement.SetReplayMode(false);
            _movement.SetInputVector(Vector2.zero);

            if (_interaction) _interaction.StopInteract();

            MaterializeController effect = GetComponent<MaterializeController>();

            if (effect)
            {
                effect.Dematerialize(() => { Destroy(gameObject); });
            }
            else
            {
                Destroy(gameObject);
            }
            
            
        }
        
        /// <summary>
        /// Acts only while a cable puzzle is active and unsolved. Each recorded cable ID found in
        /// ActiveCables is flagged as replaying and detached, and IDs that are not found are
        /// skipped. The puzzle is reset afterwards.
        /// </summary>
        private void PrepareCablePuzzleForReplay()
        {
            // Check if there is an active cable puzzle
            if (CablePuzzleManager.CurrentActiveManager != null && !CablePuzzleManager.CurrentActiveManager.IsSolved)
            {
                // 1. Mark cables from recording as part of replay state and detach them
                foreach (var cableData in _clip.RecordedCables)
                {
                    if (CableVerlet.ActiveCables.TryGetValue(cableData.ID, out CableVerlet cable))
                    {
                        cable.IsReplaying = true;
                        cable.IsAttached = false;
                    }
                }

                // 2. Reset the puzzle state
                CablePuzzleManager.CurrentActiveManager.ResetPuzzle();
            }
        }
    }
}
