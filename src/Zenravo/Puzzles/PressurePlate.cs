/*
 * Counts qualifying colliders inside its trigger and drives a linked SignalReceiver. It activates
 * when the first one arrives and deactivates when the last leaves, with a tweened press and a
 * sound on press. Trigger events are skipped entirely while the player input handler reports
 * recording.
 */
using UnityEngine;
using DG.Tweening;
using Zenravo.Cloning;
using Zenravo.Core;
using Zenravo.Core.Events;

namespace Zenravo.Puzzles
{
    public class PressurePlate : MonoBehaviour
    {
        public enum FilterType { Everything, AgentsOnly, HeavyObjectsOnly }

        [Header("Settings")]
        [SerializeField] private FilterType _filterType = FilterType.Everything;
        [SerializeField] private SignalReceiver _target; // Network linking

        [Header("Audio")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private Zenravo.Audio.AudioConfigSO _plateSound;

        private float _initialLocalPosY;
        /// <summary>
        /// The count lets stacked objects share the plate without toggling the signal on every
        /// entry and exit.
        /// </summary>
        private int _objectsOnPlate = 0; // Track count to handle stacking

        private void Awake()
        {
            _initialLocalPosY = transform.localPosition.y;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Ignore trigger events if we are currently recording (ghost physics confusion)
            if (ReferenceManager.Instance.PlayerInputHandler && ReferenceManager.Instance.PlayerInputHandler.IsRecording) return;

            if (IsValidObject(other))
            {
                _objectsOnPlate++;
                // For a box and then an agent the count goes 1, which activates, and then 2, which
                // does nothing. The agent leaving gives 1 and nothing happens; the box leaving
                // gives 0 and the plate deactivates.
                if (_objectsOnPlate == 1) // Only press fully when FIRST object arrives
                {
                    if (_target) _target.Activate();
                    // The plate sinks 0.1 below its starting local y over 0.3 s; release returns
                    // it in 0.1 s.
                    transform.DOLocalMoveY(_initialLocalPosY - 0.1f, 0.3f).SetEase(Ease.OutBack);

                    if (_audioChannel && _plateSound)
                    {
                        _audioChannel.PlayOneShotRaise(_plateSound, transform.position);
                    }
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Ignore trigger events if we are currently recording
     
            if (ReferenceManager.Instance.PlayerInputHandler && ReferenceManager.Instance.PlayerInputHandler.IsRecording) return;

            if (IsValidObject(other))
            {
                _objectsOnPlate--;
                if (_objectsOnPlate <= 0) // Only deactivate when LAST object leaves
                {
                    // This clamp stops the count going negative when an exit arrives for an entry
                    // that was never counted, such as one skipped during recording.
                    _objectsOnPlate = 0;
                    if (_target) _target.Deactivate();
                    transform.DOLocalMoveY(_initialLocalPosY, 0.1f).SetEase(Ease.OutBack);
                }
            }
        }

        private bool IsValidObject(Collider2D col)
        {
            // Objects with a CloneRecorder are rejected under every filter.
            if (col.GetComponent<CloneRecorder>()) return false; // Explicitly ignore Ghosts

            bool isAgent = col.GetComponent<AgentMovement>();
            
            // Check for Heavy Object (Rigidbody2D dynamic > mass threshold)
            Rigidbody2D rb = col.attachedRigidbody;
            // Mass must be strictly above 10, so a dynamic body of mass 10 is not heavy.
            bool isHeavy = rb && rb.bodyType == RigidbodyType2D.Dynamic && rb.mass > 10f; // Using 10 as "Heavy" for now

            switch (_filterType)
            {
                case FilterType.AgentsOnly: return isAgent;
                case FilterType.HeavyObjectsOnly: return isHeavy;
                case FilterType.Everything: 
                // Everything accepts agents or any dynamic body regardless of mass; kinematic and
                // static bodies that are not agents are rejected.
                default: return isAgent || (rb && rb.bodyType == RigidbodyType2D.Dynamic); // Default = Dynamic things
            }
        }
    }
}
