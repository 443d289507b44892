/*
 * Rings a platform of bells when an agent lands on it. A trigger entry from an object with
 * AgentMovement plays a bell sound scaled by landing speed, reports this platform's note to the
 * parent MusicSequenceManager, and sets swing intensity to full. Update then lowers that intensity
 * each frame and rotates every bell around its rest pose. When the swing fades, the bells snap
 * back to rest. One selection index feeds the audio note, the puzzle note and the base colour, and
 * UpdateVisuals keeps them in sync in Awake and OnValidate.
 */
using System.Collections.Generic;
using Zenravo.Audio;
using Zenravo.Core;
using Zenravo.Core.Events;
using UnityEngine;

namespace Zenravo.Puzzles
{
    public class BellPlatform : BaseInteractable
    {
        /// <summary>
        /// Each entry pairs a bell transform with its own swing amplitude and speed. Entries with
        /// no transform are skipped by every loop.
        /// </summary>
        [Header("Bell Configuration")]
        [SerializeField]
        private List<BellSetup> _bells;

        [Header("Platform Visuals")]
        [SerializeField]
        [Range(0, 12)]
        [Tooltip("Select the Note Index (0-7). This drives Color, Audio, and Puzzle Logic.")]
        private int _selectionIndex = 0;
        [SerializeField] private SpriteRenderer _baseRenderer;

        [Header("Color Settings")]
        [Tooltip("Define the 8 colors corresponding to indices 0-7.")]
        [SerializeField]
        private List<Color> _noteColors = new List<Color>()
        {
            Color.white, Color.white, Color.white, Color.white,
            Color.white, Color.white, Color.white, Color.white
        };
        [Header("Settings")]
        [SerializeField] private float _decaySpeed = 1.5f;

        [Header("Audio")]
        [SerializeField]
        AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _bellSound; 
        /// <summary>
        /// UpdateVisuals copies _selectionIndex into this field, so any value set here in the
        /// Inspector is overwritten.
        /// </summary>
        [SerializeField] private int _noteIndex = 0; 

        [Header("Puzzle Integration")]
        [Tooltip("Automatically set by the Platform Type above.")]
        [SerializeField]
        private int _note = 0;

        private MusicSequenceManager _musicManager;
        /// <summary>
        /// Swing strength from 0 to 1. A landing sets it to 1, and Update lowers it by _decaySpeed
        /// per second.
        /// </summary>
        private float _currentIntensity = 0f;
        private bool _isPlayerOnPlatform = false;
        /// <summary>
        /// Rest rotation of each bell, indexed like _bells. Every swing is applied on top of these.
        /// </summary>
        private Quaternion[] _initialRotations;
        /// <summary>
        /// Time.time of the landing that started the current swing. The sine phase is measured from
        /// it.
        /// </summary>
        private float _activationTime = 0f;
        public int NoteIndex => _selectionIndex;

        public Color CurrentColor
        {
            get
            {
                if (_baseRenderer)
                    return _baseRenderer.color;
                return Color.white;
            }
        }

        private void Awake()
        {
            // The array is sized once here, so bells added to the list after Awake have no stored
            // rest rotation.
            _initialRotations = new Quaternion[_bells.Count];
            for (int i = 0; i < _bells.Count; i++)
            {
                if (_bells[i].bellTransform)
                    _initialRotations[i] = _bells[i].bellTransform.localRotation;
            }

            // Landing on the platform triggers it, not the interact input.
            _triggerOnInteract = false;
            _triggerOnJump = true;
            _musicManager = GetComponentInParent<MusicSequenceManager>();

            UpdateVisuals();
        }

        protected override void ExecuteInteraction(GameObject agent)
        {
            // Acts as a once-per-visit latch: a second trigger entry is ignored until
            // OnTriggerExit2D sees the agent leave.
            if (_isPlayerOnPlatform)
                return;

            _isPlayerOnPlatform = true;

            float landingSpeed = 0f;

            if (agent.TryGetComponent<Rigidbody2D>(out var rb))
            {
                landingSpeed = Mathf.Abs(rb.linearVelocity.y);
            }

            // Only a fresh swing, with intensity nearly gone, restarts the phase and picks new
            // random directions. Landing again mid-swing tops intensity back to 1 and keeps the
            // motion continuous.
            if (_currentIntensity < 0.1f)
            {
                _activationTime = Time.time;

                foreach (var bell in _bells)
                {
                    bell.swingDirection = Random.value > 0.5f ? 1 : -1;
                }
            }

            _currentIntensity = 1f;
            
            PlaySound(landingSpeed);

            if (_musicManager)
            {
                _musicManager.ReportNoteHit(_note);
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.GetComponent<AgentMovement>())
            {
                _isPlayerOnPlatform = false;
            }
        }

        protected override void OnTriggerEnter2D(Collider2D other)
        {
            // Landings are ignored while the world is frozen, and only objects carrying
            // AgentMovement count.
            if (TimeManager.Instance && TimeManager.Instance.IsWorldFrozen) return;
            if (!_isInteractable || !_triggerOnJump)
                return;

            if (!other.GetComponent<AgentMovement>())
                return;

            ExecuteInteraction(other.gameObject);
        }

        private void PlaySound(float velocity)
        {
            if (_audioChannel && _bellSound)
            {
                // The absolute vertical landing velocity is passed as the hit velocity, together
                // with the note index.
                _audioChannel.DrumHitRaise(_bellSound, transform.position, velocity, _noteIndex);
            }
        }

        private void Update()
        {
            float previousIntensity = _currentIntensity;
            _currentIntensity = Mathf.MoveTowards(_currentIntensity, 0f, Time.deltaTime * _decaySpeed);

            // With the default _decaySpeed of 1.5, intensity falls from 1 to the 0.01 threshold in
            // about 0.66 seconds.
            if (_currentIntensity > 0.01f)
            {
                SwingBells();
            }
            else if (previousIntensity > 0f)
            {
                // This runs once per swing. Forcing intensity to exactly 0 makes previousIntensity
                // 0 on the next frame, so an idle platform does not keep resetting its bells.
                SnapBellsToRest();
                _currentIntensity = 0f;
            }
        }

        private void SwingBells()
        {
            float timeSinceStart = Time.time - _activationTime;

            for (int i = 0; i < _bells.Count; i++)
            {
                if (_bells[i].bellTransform)
                {
                    // Sine swing scaled by amplitude, remaining intensity and direction. For
                    // example, maxSwingAngle 30, intensity 0.5, sine 1 and direction -1 give -15
                    // degrees about the Z axis.
                    float angle = Mathf.Sin(timeSinceStart * _bells[i].swingSpeed) * 
                                  _bells[i].maxSwingAngle * 
                                  _currentIntensity * 
                                  _bells[i].swingDirection;

                    Quaternion swingRot = Quaternion.AngleAxis(angle, Vector3.forward);
                    // Multiplying onto the rest rotation keeps any authored tilt of each bell.
                    _bells[i].bellTransform.localRotation = _initialRotations[i] * swingRot;
                }
            }
        }

        private void SnapBellsToRest()
        {
            for (int i = 0; i < _bells.Count; i++)
            {
                if (_bells[i].bellTransform)
                {
                    _bells[i].bellTransform.localRotation = _initialRotations[i];
                }
            }
        }

        [System.Serializable]
        public class BellSetup
        {
            public string name;
            public Transform bellTransform;
            [Range(0, 90)] public float maxSwingAngle = 30f;
            public float swingSpeed = 5f;
            [HideInInspector] public int swingDirection = 1;
        }

        private void OnValidate()
        {
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            _noteIndex = _selectionIndex;
            _note = _selectionIndex;

            if (_baseRenderer && _noteColors != null && _noteColors.Count > 0)
            {
                // Out-of-range indices use the nearest colour; for example, index 10 with 8
                // colours picks entry 7.
                int clampedIndex = Mathf.Clamp(_selectionIndex, 0, _noteColors.Count - 1);
                _baseRenderer.color = _noteColors[clampedIndex];
            }
        }
    }
}
