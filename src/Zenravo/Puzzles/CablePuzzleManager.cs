/*
 * Runs a two-socket cable puzzle. Each frame it reads both sockets, solves when both hold a cable,
 * and resets if only one stays attached longer than the grace period. The BoxCollider2D trigger
 * tracks the player's presence, exposing this manager as CurrentActiveManager and waking or
 * sleeping the room's cable physics. Solving goes through SequenceManagerBase, which sets
 * _isSolved so Update stops polling, and also switches the generator's animation and audio. A
 * reset detaches both sockets and returns the cables to their anchors, and it is refused while any
 * cable is held.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenravo.Core.Events;
using Zenravo.Audio;

namespace Zenravo.Puzzles
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class CablePuzzleManager : SequenceManagerBase
    {
        [Header("Room Configuration")]
        [Tooltip("Drag ALL cables belonging to this puzzle here.")]
        public List<CableVerlet> RoomCables = new List<CableVerlet>();

        [Header("Generator Reference")]
        [SerializeField] private GeneratorAnimator _generator;

        [Header("Cable Setup (Sockets)")]
        [SerializeField] private CableSocket _socket1;
        [SerializeField] private CableSocket _socket2;

        [Header("Timing Settings")]
        [SerializeField] private float _gracePeriod = 3f;
        /// <summary>
        /// Seconds spent with exactly one socket filled; cleared whenever zero or two sockets are
        /// filled.
        /// </summary>
        private float _failureTimer = 0f;

        // Global Static Reference
        public static CablePuzzleManager CurrentActiveManager { get; private set; }

        // Audio
        [Header("Audio Settings")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _generatorWorkingAudioConfig;
        [SerializeField] private AudioConfigSO _generatorSolvedCutSceneAudioConfig;
        [SerializeField] private AudioConfigSO _generatorFailAudioConfig;

        public bool IsSolved => _isSolved;

        /// <summary>
        /// Null entries in RoomCables are skipped.
        /// </summary>
        private bool IsAnyCableHeld => RoomCables.Any(c => c != null && c.IsGrabbed);

        /// <summary>
        /// Completion is decided by CheckCompletion, not by comparing the progress index with this
        /// length.
        /// </summary>
        public override int SequenceLength => 2;

        private void Start()
        {
            // Force Broken state visual on start
            if (_generator != null)
                _generator.SetState(GeneratorAnimator.GeneratorState.Broken);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                // Entering claims the static reference even if another manager holds it; leaving
                // clears it only if it still points here.
                CurrentActiveManager = this;

                // Wake up cables only if they aren't solved
                if (!_isSolved)
                {
                    foreach (var cable in RoomCables)
                    {
                        if (cable != null)
                            cable.SetPhysicsActive(true);
                    }
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                if (CurrentActiveManager == this)
                {
                    CurrentActiveManager = null;

                    if (!_isSolved)
                    {
                        // Sleep cables (Keep positions purely visual in inventory)
                        foreach (var cable in RoomCables)
                        {
                            if (cable != null)
                                cable.SetPhysicsActive(false);
                        }
                    }
                }
            }
        }

        private void Update()
        {
            if (_isSolved) return;

            bool c1 = _socket1.IsAttached;
            bool c2 = _socket2.IsAttached;

            if (c1 && c2) // If cables are connected in BOTH sockets, Fix the generator
            {
                // CheckCompletion sees both sockets filled, so HandleCorrectInput solves at once;
                // this branch runs in a single frame before _isSolved makes Update return early.
                HandleCorrectInput();
                // Visual Update
                if (_generator != null)
                {
                    _generator.SetState(GeneratorAnimator.GeneratorState.Running);

                    if (_audioChannel != null)
                    {
                        // Music is stopped before the generator loop and the solved sound start.
                        _audioChannel.StopMusicRaise();
                    }
                    if (_audioChannel && _generatorWorkingAudioConfig)
                    {
                        _audioChannel.PlayAttenuatedLoop(_generatorWorkingAudioConfig, _generator.transform.position);
                        _audioChannel.PlayOneShotRaise(_generatorSolvedCutSceneAudioConfig, Vector3.zero);
                    }
                }
                _failureTimer = 0f;
            }
            else if (c1 || c2)
            {
                // With _gracePeriod at 3, one cable left alone in a socket for 3 seconds, about
                // 180 frames at 1/60 s, leads to a reset.
                _failureTimer += Time.deltaTime;

                if (_failureTimer >= _gracePeriod)
                {
                    if(_audioChannel != null && _generatorFailAudioConfig != null && _generator != null)
                    {
                        // The fail sound is held back while a cable is held, but the timer reset
                        // and HandleWrongInput still run.
                        if (!IsAnyCableHeld)
                        {
                            _audioChannel.PlayOneShotRaise(_generatorFailAudioConfig, _generator.transform.position);
                        }
                    }
                    // The timer is cleared before the reset attempt, so a refused reset starts a
                    // fresh countdown.
                    _failureTimer = 0f;
                    HandleWrongInput();
                }
            }
            else
            {
                _failureTimer = 0f;
            }
        }

        protected override bool CheckCompletion()
        {
            return _socket1.IsAttached && _socket2.IsAttached;
        }

        public override void ResetPuzzle()
        {
            // Do not reset if any cable is being held
            if (IsAnyCableHeld)
            {
                // Refusing leaves the puzzle as it is and restarts the grace timer, so Update
                // tries again after another full period.
                _failureTimer = 0f;
                return;
            }
            // Sockets are detached before the base reset raises OnPuzzleReset, so listeners see
            // empty sockets.
            if (_socket1 != null) _socket1.DetachCable();
            if (_socket2 != null) _socket2.DetachCable();

            base.ResetPuzzle();

            if (_generator != null)
                _generator.SetState(GeneratorAnimator.GeneratorState.Broken);

            _failureTimer = 0f;
            ResetMyCables();
        }
        protected override void SolvePuzzle()
        {
            base.SolvePuzzle();

            // Lock cables in place (Turn off physics so they can't be moved anymore)
            foreach (var cable in RoomCables)
            {
                // Solving sleeps the cables; with _isSolved set, later trigger enters and exits no
                // longer touch their physics.
                if (cable != null)
                    cable.SetPhysicsActive(false);
            }
        }

        private void ResetMyCables()
        {
            foreach (var cable in RoomCables)
            {
                if (cable == null) continue;

                // A cable with no anchor restarts from its own transform position.
                Vector2 safeStart = cable.AnchorTransform != null ? cable.AnchorTransform.position : cable.transform.position;
                cable.ResetCable(safeStart);

                // The flags are cleared after ResetCable has repositioned the cable.
                cable.IsGrabbed = false;
                cable.IsAttached = false;
                cable.IsReplaying = false;
            }
        }
    }
}
