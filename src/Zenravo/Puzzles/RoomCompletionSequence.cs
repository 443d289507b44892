using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenravo.Core;
using Zenravo.DialogueSystem;
using Unity.Cinemachine;

namespace Zenravo.Puzzles
{
    /// <summary>
    /// Locks input, plays a list of camera or logic shots in order, then either starts dialogue or
    /// gives control back.
    /// </summary>
    public class RoomCompletionSequence : MonoBehaviour
    {
        [Header("Sequence Configuration")]
        [SerializeField] private List<CutsceneShot> _shots;
        [SerializeField] private DialogueSequence _dialogue;
        [SerializeField] private float _dialogueStartDelay = 0f;

        [Header("References")]
        [SerializeField] private InputReader _inputReader;
        private GameObject _dialogueOwner;

        private void Start()
        {
            // Cached here so dialogue can be parented to the player instead of to this object.
            _dialogueOwner = ReferenceManager.Instance.PlayerInteraction.gameObject;
        }

        public void PlaySequence()
        {
            StartCoroutine(SequenceRoutine());
        }

        private IEnumerator SequenceRoutine()
        {
            // 1. Lock Player
            if (_inputReader)
            {
                _inputReader.DisableAllInput();
            }

            // 2. Play Shots
            foreach (var shot in _shots)
            {
                // A. PRE-SHOT
                shot.onShotStart?.Invoke();

                // B. CAMERA HANDLING
                if (shot.camera) // If it's a CineMachine Shot
                {
                    // Raised to 100 so this camera wins over others, then dropped to 10 when the
                    // shot ends; other cameras are assumed to be between those values.
                    shot.camera.Priority = 100;
                    
                    // 1. Wait for the SHOT (Camera settling)
                    // duration is treated as "Time to Look at Camera"
                    yield return new WaitForSeconds(shot.duration);

                    // B. PRE-EVENT DELAY (Hold before cut)
                    yield return new WaitForSeconds(shot.preEventDelay);

                    // C. EXTERNAL EVENTS (The Cut: Door Open / Cue On)
                    shot.onShotEnd?.Invoke();

                    // D. POST-EVENT DELAY (Breath time)
                    if (shot.postEventDelay > 0f)
                        yield return new WaitForSeconds(shot.postEventDelay);

                    // Revert Camera
                    shot.camera.Priority = 10;
                }
                else // If it's just a logic step (Fallback)
                {
                     // Logic-only shots keep the same timing as camera shots, just without
                     // changing any camera.
                     yield return new WaitForSeconds(shot.duration);
                     yield return new  WaitForSeconds(shot.preEventDelay);
                     // Fire Event - No camera switch
                     shot.onShotEnd?.Invoke();
                     
                     if (shot.postEventDelay > 0f)
                         yield return new WaitForSeconds(shot.postEventDelay);
                }
            }

            // 3. Play Dialogue
            if (_dialogue && DialogueRunner.Instance)
            {
                yield return new WaitForSeconds(_dialogueStartDelay);
                
                if (_inputReader)
                    _inputReader.EnableDialogueInput(); // Enable Input for Dialogue UI
                
                // Use the assigned dialogue owner (Player) so the dialogue prefab is parented 
                // to the Player and doesn't get deleted if this puzzle object is destroyed/reset.
                var owner = _dialogueOwner ? _dialogueOwner : gameObject;
                // Gameplay input is not re-enabled on this path; it stays with whatever the
                // dialogue does afterwards.
                DialogueRunner.Instance.StartSequence(_dialogue, owner);
            }
            else
            {
                // Regain Control
                if (_inputReader)
                    _inputReader.EnableGameplayInput();
            }
        }
        /// <summary>
        /// Timing per shot is duration, then preEventDelay, then onShotEnd, then postEventDelay.
        /// </summary>
        [Serializable]
        public class CutsceneShot
        {
            [Tooltip("The camera to switch to.")]
            public Unity.Cinemachine.CinemachineCamera camera;
            
            [Tooltip("Events to fire at START of shot (e.g. Turn on Lights).")]
            public UnityEngine.Events.UnityEvent onShotStart;
            
            [Tooltip("Events to fire at END of shot (e.g. Activate Visual Cue).")]
            public UnityEngine.Events.UnityEvent onShotEnd;
            
            [Tooltip("Time to wait AFTER firing the end event before cutting to the next shot.")]
            public float postEventDelay = 0f;

            [Tooltip("Time to wait BEFORE firing the end event before cutting to the next shot.")]
            public float preEventDelay = 0f;

            [Tooltip("How long to hold this shot.")]
            public float duration = 2.0f;
        }
    }
}
