/*
 * Checks that PuzzleButtons are pressed in a set order. Each press is compared with the entry at
 * the current progress index: a correct press lights the button and goes through the base
 * correct-input handling, while a wrong one goes through the wrong-input handling. A countdown
 * clears all progress if the player pauses too long mid-sequence.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenravo.Puzzles
{
    public class ButtonSequenceManager : SequenceManagerBase
    {
        [Header("Button Settings")]
        [Tooltip("Drag buttons here in the order they must be pressed")]
        [SerializeField] private List<PuzzleButton> _correctOrder;
        [SerializeField] private float _resetTime = 2f;

        private float _timer;


        public override int SequenceLength => _correctOrder.Count;

        private void Update()
        {
            if (_isSolved) return;

            // The countdown only runs once progress is above zero. With _resetTime 2, two seconds
            // without a press resets the puzzle.
            if (_currentIndex > 0)
            {
                _timer -= Time.deltaTime;
                if (_timer <= 0)
                {
                    ResetPuzzle();
                }
            }
        }
        public void ReportButtonPress(PuzzleButton btn)
        {
            if (_isSolved) return;
            // Every press refreshes the countdown, whether it is right or wrong.
            _timer = _resetTime;

            if (btn == _correctOrder[_currentIndex])
            {
                btn.SetCorrectState();
                HandleCorrectInput();
            }
            else
            {
                HandleWrongInput();
            }
        }

        protected override bool CheckCompletion()
        {
            return _currentIndex >= _correctOrder.Count;
        }
        public override void ResetPuzzle()
        {
            base.ResetPuzzle();
            _timer = 0;
            foreach (var b in _correctOrder) b.ResetState();
        }
    }
}
