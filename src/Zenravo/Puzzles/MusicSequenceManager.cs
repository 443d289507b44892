using System.Collections.Generic;
using System.Linq;
using Zenravo.Audio;
using Zenravo.Core.Events;
using Zenravo.Puzzles;
using UnityEngine;

namespace Zenravo.Puzzles
{
    /// <summary>
    /// Plays a fixed note-index sequence; each correct note is one signal to the door, so the
    /// door's required signal count is set to the sequence length in Awake.
    /// </summary>
    public class MusicSequenceManager : SequenceManagerBase
    {
        [Header("Music Configuration")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _melodyAudioConfig;
        /// <summary>
        /// Passed through to the audio channel with the melody config when the hint is requested.
        /// </summary>
        [SerializeField] private int _melodyIndex;
        [SerializeField] private List<int> _correctSequence; // The "Key" to win
        /// <summary>
        /// Seconds allowed between notes once a sequence has started; after it runs out, progress
        /// resets.
        /// </summary>
        [SerializeField] private float _resetTime = 2f; // Input timeout
        [SerializeField] private float _melodyHintCooldown = 2f;
        
        [Header("Auto-Filled")]
        [SerializeField] private List<BellPlatform> _bellPlatforms; // Auto-populated to look up indices

        [Header("Door Integration")]
        [SerializeField] private DoorController _targetDoor;

        public List<int> CorrectSequence => _correctSequence;
        public override int SequenceLength => _correctSequence.Count;

        private float _timer;
        private float _nextHintTimer;

        // Color Mapping: NoteIndex -> Color (derived from the physical bells)
        private Dictionary<int, Color> colorPalette;

        /// <summary>
        /// Runs before Start so the door knows how many signals it needs before any note can be
        /// hit.
        /// </summary>
        private void Awake()
        {
            // Auto-link children if not assigned
            if (_bellPlatforms == null || _bellPlatforms.Count == 0)
                _bellPlatforms = GetComponentsInChildren<BellPlatform>().ToList();
            
            if (!_targetDoor)
                _targetDoor = GetComponentInChildren<DoorController>();
            
            // Configure Door to need X signals where X is sequence length
            if (_targetDoor)
                _targetDoor.SetRequiredSignals(SequenceLength);
        }

        /// <summary>
        /// Colors are read here rather than in Awake because the bells assign them in their own
        /// Awake.
        /// </summary>
        private void Start()
        {
            // We wait for Start to ensure BellPlatforms have initialized their
            // random colors via their own Awake() methods.
            if (_targetDoor && _bellPlatforms.Count > 0 && _correctSequence.Count > 0)
            {
                // 1. Build a lookup table of Index -> Actual Color
                colorPalette = new Dictionary<int, Color>();
                foreach (var bell in _bellPlatforms)
                {
                    // Bells sharing a note index keep the first bell's color; later duplicates are
                    // ignored.
                    if (!colorPalette.ContainsKey(bell.NoteIndex))
                    {
                        colorPalette.Add(bell.NoteIndex, bell.CurrentColor);
                    }
                }

                SetSequenceColors();
            }
        }

        /// <summary>
        /// The door receives one color per sequence entry, so a sequence of 4 notes gives 4 cues
        /// even if notes repeat.
        /// </summary>
        private void SetSequenceColors()
        {
            var colorSequence = new List<Color>();

            // 2. Convert the Index sequence to the actual Color sequence
            foreach (int index in _correctSequence)
            {
                if (colorPalette.TryGetValue(index, out Color c))
                {
                    colorSequence.Add(c);
                }
                else
                {
                    // Fallback if index doesn't exist on any bell (safety net)
                    colorSequence.Add(Color.white);
                }
            }

            _targetDoor.SetupMusicCues(colorSequence);
        }

        /// <summary>
        /// The timeout only counts down after the first correct note; at index 0 there is nothing
        /// to lose.
        /// </summary>
        private void Update()
        {
            if (_isSolved) return;
            
            // Input Timeout Logic
            if (_currentIndex > 0)
            {
                _timer -= Time.deltaTime;
                if (_timer <= 0)
                {
                    ResetPuzzle();
                }
            }
        }

        /// <summary>
        /// The timer is refilled on every hit, right or wrong, so the window is per note, not per
        /// sequence.
        /// </summary>
        public void ReportNoteHit(int noteIndex)
        {
            if (_isSolved) return;

            _timer = _resetTime; // Reset the "stare at each other" timer

            // Relies on _currentIndex staying below the sequence length while unsolved; a hit at
            // full length would index past the list.
            if (noteIndex == _correctSequence[_currentIndex])
            {
                HandleCorrectInput();
            }
            else
            {
                HandleWrongInput();
            }
        }

        protected override bool CheckCompletion()
        {
            return _currentIndex >= _correctSequence.Count;
        }

        /// <summary>
        /// Colors are pushed to the door again after a reset so its cues match the sequence from
        /// the start.
        /// </summary>
        public override void ResetPuzzle()
        {
            base.ResetPuzzle();
            _timer = 0;
            if (colorPalette != null) SetSequenceColors();
        }

        /// <summary>
        /// Hint playback is throttled: with a 2 s cooldown, a second call within 2 s of the last
        /// one does nothing.
        /// </summary>
        public void PlayMelody()
        {
            if (_isSolved)
                return;
            // anti-spam cooldown
            if (Time.time < _nextHintTimer)
                return;
 
            _nextHintTimer = Time.time + _melodyHintCooldown;
            _audioChannel.PuzzleMelodyRaise(_melodyAudioConfig, _melodyIndex, transform.position);
        }
    }
}
