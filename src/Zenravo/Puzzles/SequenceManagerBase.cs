/*
 * Shared progress-and-solve logic for puzzles. Subclasses report correct or wrong inputs; this
 * base counts progress, checks completion, then fires the output signal, the events and an
 * optional dialogue. Once solved, further inputs are ignored until ResetPuzzle clears the state.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenravo.DialogueSystem;

namespace Zenravo.Puzzles
{
    public abstract class SequenceManagerBase : MonoBehaviour
    {
        [Header("Base Output")]
        [SerializeField] protected SignalReceiver _targetOutput;
        [SerializeField] protected DialogueSequence _solvedDialogue;

        [Header("Base Events")]
        public UnityEvent<int> OnProgressMade;
        public UnityEvent OnPuzzleReset;
        public UnityEvent OnPuzzleSolved;

        protected int _currentIndex;
        protected bool _isSolved;

        public abstract int SequenceLength { get; }

        protected abstract bool CheckCompletion();

        protected void HandleCorrectInput()
        {
            if (_isSolved) return;

            // OnProgressMade gets the index before it increments, so the first correct input
            // reports 0.
            OnProgressMade?.Invoke(_currentIndex);
            _currentIndex++;

            // The subclass decides completion, and it is checked after every correct input.
            if (CheckCompletion()) SolvePuzzle();
        }

        protected void HandleWrongInput()
        {
            if (_isSolved) return;

            ResetPuzzle();
        }

        protected virtual void SolvePuzzle()
        {
            _isSolved = true;

            if (_targetOutput) _targetOutput.Activate();

            OnPuzzleSolved?.Invoke();

            if (_solvedDialogue != null && DialogueRunner.Instance != null)
            {
                // The solved dialogue uses this puzzle's GameObject as its NPC.
                DialogueRunner.Instance.StartSequence(_solvedDialogue, gameObject);
            }

            Debug.Log("Puzzle " + name + " Solved!");
        }

        public virtual void ResetPuzzle()
        {
            _currentIndex = 0;
            // Also re-arms a solved puzzle, since the call can come from outside as well as from
            // HandleWrongInput.
            _isSolved = false;

            if (_targetOutput != null) _targetOutput.Deactivate();

            OnPuzzleReset?.Invoke();
            Debug.Log("Puzzle " + name + " Reset!");
        }
    }
}
