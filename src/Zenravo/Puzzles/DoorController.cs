/*
 * Opens and closes a MovingObject door by counting signals against a required number. The door
 * shows one visual cue per required signal, lined up along its height. AddSignal, RemoveSignal,
 * ResetSignals and SetSolved all lead into CheckState. CheckState decides open or closed, plays
 * the open sound on a closed-to-open change, moves the door at the matching speed and lights one
 * cue per signal. Changing the required count rebuilds the cues.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenravo.Audio;
using Zenravo.Core.Events;

namespace Zenravo.Puzzles
{
    public class DoorController : MovingObject
    {
        [Header("Door Logic")]
        [SerializeField] private int _requiredSignals = 1;

        [Header("Door Speeds")]
        [SerializeField] private float _openSpeed = 5f;
        [SerializeField] private float _closeSpeed = 2f;
        [Tooltip("If true, never closes once opened.")]
        [SerializeField] private bool _stayOpenForever;

        [Header("Visual Feedback")]
        [SerializeField] private GameObject _cuePrefab;
        [Tooltip("Parent transform for cues. If null, uses this transform.")]
        [SerializeField] private Transform _cueContainer;
        [SerializeField] private bool _autoFitHeight = true;
        [SerializeField] private float _cueSpacing = 0.6f;
        [SerializeField] private float _verticalPadding = 0.5f;

        [Header("Audio")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _doorOpenAudio;
        [SerializeField] private AudioConfigSO _doorProgressedAudio;
        [SerializeField] private bool _useDoorProgressedAudio = false;
        private int _currentSignals;
        private bool _isOpen;
        private bool _hasOpenedOnce; // Track if it opened before

        /// <summary>
        /// Only instances whose prefab carries DoorVisualCue are tracked here.
        /// </summary>
        private List<DoorVisualCue> _spawnedCues = new List<DoorVisualCue>();

        public void SetRequiredSignals(int requiredSignals)
        {
            _requiredSignals = requiredSignals;
            InitializeVisualCues();
        }

        /// <summary>
        /// Replaces the required count with the number of colours, rebuilds the cues, then tints
        /// each cue in order. A null or empty list leaves the door unchanged.
        /// </summary>
        public void SetupMusicCues(List<Color> colors)
        {
            if (colors == null || colors.Count == 0) return;

            _requiredSignals = colors.Count;
            InitializeVisualCues();

            for (int i = 0; i < _spawnedCues.Count; i++)
            {
                if (i < colors.Count && _spawnedCues[i])
                {
                    _spawnedCues[i].SetCustomOnColor(colors[i]);
                }
            }
        }
        protected override void Start()
        {
            base.Start();
            // Builds the cues from the serialized count after the base start-up has run.
            SetRequiredSignals(_requiredSignals);
        }
        private void InitializeVisualCues()
        {
            if (!_cuePrefab) return;

            if (!_cueContainer)
            {
                _cueContainer = transform;
            }

            // Removes cues from an earlier build, so calling this again does not stack a second
            // column.
            foreach (Transform child in _cueContainer)
            {
                if (child.GetComponent<DoorVisualCue>())
                {
                    Destroy(child.gameObject);
                }
            }
            _spawnedCues.Clear();

            // A zero or negative count leaves the door with no cues.
            if (_requiredSignals <= 0) return;

            float currentSpacing = _cueSpacing;
            float height = 0f;
            // Spreads the cues evenly over the usable height. For example, a collider 4 units tall
            // with padding 0.5 leaves 3 units, and 4 signals give spacing 1. A single signal gets
            // spacing 0 and sits at the centre; if neither component is present, height stays 0
            // and all cues share the centre.
            if (_autoFitHeight)
            {
                if (TryGetComponent<BoxCollider2D>(out var boxCol))
                {
                    height = boxCol.size.y - (_verticalPadding * 2f);
                }
                else if (TryGetComponent<SpriteRenderer>(out var sprite))
                {
                    // Sprite bounds are in world units, so dividing by the world Y scale turns
                    // them back into local units to match localPosition.
                    height = (sprite.bounds.size.y / transform.lossyScale.y) - (_verticalPadding * 2f);
                }
                if (_requiredSignals > 1)
                {
                    currentSpacing = height / (_requiredSignals - 1); 
                }
                else
                {
                    currentSpacing = 0; 
                }
            }
            float totalSpan = (_requiredSignals - 1) * currentSpacing;
            // Centres the column: a span of 3 places cues at 1.5, 0.5, -0.5 and -1.5, each shifted
            // by the collider's Y offset.
            float startY = totalSpan / 2f;

            float colliderOffsetY = 0f;
            if (TryGetComponent<BoxCollider2D>(out var col))
            {
                colliderOffsetY = col.offset.y;
            }

            for (int i = 0; i < _requiredSignals; i++)
            {
                GameObject cueObj = Instantiate(_cuePrefab, _cueContainer);

                float targetY = colliderOffsetY + startY - (i * currentSpacing);

                // The small negative Z places each cue just in front of the door.
                cueObj.transform.localPosition = new Vector3(0, targetY, -0.1f);

                var cue = cueObj.GetComponent<DoorVisualCue>();
                if (cue)
                {
                    cue.SetState(false);
                    _spawnedCues.Add(cue);
                }
            }
        }

        public void AddSignal()
        {
            if (_useDoorProgressedAudio && _doorProgressedAudio != null)
            {
                _audioChannel.PlayOneShotRaise(_doorProgressedAudio, transform.position);
            }
            _currentSignals++;
            CheckState();
        }

        public void RemoveSignal()
        {
            _currentSignals--;
            CheckState();
        }

        public void ResetSignals()
        {
            _currentSignals = 0;
            CheckState();
        }

        public void SetSolved()
        {
            _currentSignals = _requiredSignals;
            CheckState();
        }

        private void CheckState()
        {
            bool wasOpen = _isOpen;
            bool shouldBeOpen = (_currentSignals >= _requiredSignals);

            // Once a stay-open door has opened, later signal drops cannot close it.
            if (_stayOpenForever && _hasOpenedOnce)
            {
                _isOpen = true;
            }
            else
            {
                _isOpen = shouldBeOpen;
            }
            // The open sound plays only on the change from closed to open, not on every signal
            // while the door is already open.
            if (!wasOpen && _isOpen)
            {
                if (_audioChannel && _doorOpenAudio)
                {
                    _audioChannel.PlayOneShotRaise(_doorOpenAudio, transform.position); 
                }
            }
            if (_isOpen) _hasOpenedOnce = true;

            // Speed and destination are resent on every signal change, so a door that loses its
            // signals returns at _closeSpeed.
            float speed = _isOpen ? _openSpeed : _closeSpeed;
            SetDestination(_isOpen, speed);
            UpdateVisualCues();
        }
        private void UpdateVisualCues()
        {
            for (int i = 0; i < _spawnedCues.Count; i++)
            {
                if (_spawnedCues[i])
                {
                    // Lights cues from the first one onward; for example, 2 signals out of 4 light
                    // cues 0 and 1.
                    _spawnedCues[i].SetState(i < _currentSignals);
                }
            }
        }
    }
}
