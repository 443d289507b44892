/*
 * Tracks progress across sub-puzzles, drives the final door, starts gameplay ambience, and
 * switches the ending dialogue zones and timelines. Sub-puzzles report through
 * OnSubPuzzleCompleted and OnSubPuzzleReset, which move the base class's progress index. Each
 * report then re-checks whether the required count is met and toggles the incomplete and complete
 * dialogue triggers. DialogueRunner events pick an ending timeline by choice ID, and raise an
 * ending audio event when a dialogue starts from the complete-zone trigger.
 */
using UnityEngine;
using Zenravo.DialogueSystem;
using UnityEngine.Playables;
using Zenravo.Audio;
using Zenravo.Core.Events;

namespace Zenravo.Puzzles
{
    public class GameManager : SequenceManagerBase
    {
        [Header("Config")]
        [SerializeField] private int _requiredPuzzles = 4;
        [SerializeField] private DoorController _finalDoor;
        [Header("Audio")]
        [SerializeField] AudioEventChannel _audioChannel;
        [SerializeField]
        private AudioConfigSO _gameplayAmbience;
        [Header("Story Settings")]
        [TextArea(5, 10)]
        [SerializeField] private string[] _storyProgressTexts;
        [Header("Simple Story Dialogues")]
        [SerializeField] private DialogueSequence[] _storyDialogues;
        [Header("Dialogue Zone Triggers")]
        [SerializeField] private GameObject _incompleteZoneTrigger; // Beggining Trigger
        [SerializeField] private GameObject _completeZoneTrigger; // End Trigger
        [Header("Ending Timelines")]
        [SerializeField] private PlayableDirector _endingFixTimeMachine;
        [SerializeField] private PlayableDirector _endingBreakCycle;

        public static GameManager Instance { get; private set; }
        public override int SequenceLength => _requiredPuzzles;

        private void Awake()
        {
            // The first instance is kept; any later one destroys its own GameObject.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // The final door needs one signal per required puzzle.
            _finalDoor.SetRequiredSignals(_requiredPuzzles);
            UpdateEndingDialogueZones();
            if (_audioChannel && _gameplayAmbience)
            {
                _audioChannel.PlayAmbienceRaise(_gameplayAmbience);
            }
        }

        public void OnSubPuzzleCompleted()
        {
            HandleCorrectInput();
            UpdateEndingDialogueZones();
            Debug.Log($"Progress increased to: {_currentIndex}/{_requiredPuzzles}");
        }

        public void OnSubPuzzleReset()
        {
            // A solved game resets fully. Otherwise progress drops by one and never goes below
            // zero.
            if (_isSolved) 
            {
                ResetPuzzle();
            } 
            else 
            {
                _currentIndex = Mathf.Max(0, _currentIndex - 1);
            }
            UpdateEndingDialogueZones();
            Debug.Log($"Progress dropped to: {_currentIndex}/{_requiredPuzzles}");
        }

        protected override bool CheckCompletion()
        {
            return _currentIndex >= _requiredPuzzles;
        }

        public override void ResetPuzzle()
        {
            base.ResetPuzzle();
            Debug.Log("GameManager Reset: Door Closed.");
        }

        public string GetStoryTextByIndex(int index)
        {
            if (_storyProgressTexts == null || index < 0 || index >= _storyProgressTexts.Length)
            {
                // A missing array or out-of-range index returns a fixed placeholder string instead
                // of throwing.
                return "No story text found.";
            }
            return _storyProgressTexts[index];
        }

        public DialogueSequence GetDialogueByIndex(int index)
        {
            if (_storyDialogues == null || index < 0 || index >= _storyDialogues.Length)
            {
                // Returns null for any index outside the array.
                return null;
            }
            return _storyDialogues[index];
        }

        public int GetCurrentStoryIndex()
        {
            // Index of the most recently completed puzzle: with 3 completed it returns 2, and with
            // none it returns 0.
            return Mathf.Max(0, _currentIndex - 1);
        }

        // Subscribers to DialogueRunner
        private void OnEnable()
        {
            // These are static events, so the matching removal in OnDisable stops a disabled or
            // destroyed manager from still being called.
            DialogueRunner.OnChoicePicked += HandleDialogueChoice;
            DialogueRunner.OnDialogueStarted += HandleDialogueStarted;
        }
        private void OnDisable()
        {
            DialogueRunner.OnChoicePicked -= HandleDialogueChoice;
            DialogueRunner.OnDialogueStarted -= HandleDialogueStarted;
        }

        private void HandleDialogueChoice(string choiceID)
        {
            // Choice IDs must match exactly; any other ID does nothing.
            if (choiceID == "ending_fix_it")
            {
                TriggerEndingFixIt();
            }
            else if (choiceID == "ending_break_cycle")
            {
                TriggerEndingBreakCycle();
            }
        }
        private void HandleDialogueStarted(GameObject npc)
        {
            // Compares the dialogue's source object with the complete-zone trigger, so only the
            // end-of-game dialogue raises the ending event.
            if (npc == _completeZoneTrigger && _audioChannel != null)
            {
                _audioChannel.EndingStartedRaise();
            }
        }
        private void TriggerEndingFixIt()
        {
            Debug.Log("Playing Ending: fix the time machine...");
            if (_endingFixTimeMachine != null)
            {
                _endingFixTimeMachine.Play();
            }
        }

        private void TriggerEndingBreakCycle()
        {
            Debug.Log("Playing Ending: end the cycle");
            if (_endingBreakCycle != null)
            {
                _endingBreakCycle.Play();
            }
        }
        
        // Turns off and on dialogue zones based on puzzle completion
        private void UpdateEndingDialogueZones()
        {
            // Exactly one zone is active: the opening one before the required puzzles are done,
            // the ending one after.
            bool isComplete = CheckCompletion();

            if (_incompleteZoneTrigger != null)
            {
                _incompleteZoneTrigger.SetActive(!isComplete);
            }
            
            if (_completeZoneTrigger != null)
            {
                _completeZoneTrigger.SetActive(isComplete);
            }
        }
    }
}
