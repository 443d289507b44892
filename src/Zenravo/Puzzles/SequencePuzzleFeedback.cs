/*
 * Shows a SequenceManagerBase's progress as a row of dots. Only the first SequenceLength dots are
 * active. OnProgress paints the dot at a step index with the completed colour, OnReset restores
 * each dot's saved colour, and OnSolved hides every dot. Starting colours are captured on the
 * first initialization.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenravo.Puzzles
{
    public class SequencePuzzleFeedback : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private SequenceManagerBase _manager;
        
        [Header("Optional")]
        [Tooltip("Only needed if you want auto-coloring for Music Puzzles")]
        [SerializeField] private DrumTheme _theme; 

        [Header("Visuals")]
        [Tooltip("Place dots in order: Top to Bottom")]
        [SerializeField] private List<SpriteRenderer> _dots;
        
        [Header("Settings")]
        [SerializeField] private Color _completedColor = Color.gray;

        private List<Color> _startingColors = new List<Color>();

        private void Start()
        {
           InitializeDots();
        }

        public void InitializeDots()
        {
            // Without a manager the dots keep whatever state they had.
            if (!_manager) return;

            int length = _manager.SequenceLength;

            for (int i = 0; i < _dots.Count; i++)
            {
                // With SequenceLength 3 and 5 dots, dots 0 to 2 are shown and 3 and 4 are hidden.
                if (i < length)
                {
                    // A colour is stored only the first time an index is seen, so a later
                    // InitializeDots after progress doesn't save the completed colour as the
                    // original.
                    _dots[i].gameObject.SetActive(true);
                    
                    // Store Initial Color
                    if (_startingColors.Count <= i)
                        _startingColors.Add(_dots[i].color);
                }
                else
                {
                    // Disable excess dots
                    _dots[i].gameObject.SetActive(false);
                }
            }
        }

        private void ResetDots()
        {
            if (!_manager) return;
            
            int length = _manager.SequenceLength;
            for (int i = 0; i < _dots.Count; i++)
            {
                if (i < length)
                {
                    // An index with no saved colour keeps its current colour.
                    if (i < _startingColors.Count)
                        _dots[i].color = _startingColors[i]; // Restore Initial Color

                    _dots[i].gameObject.SetActive(true);
                }
                else
                {
                    _dots[i].gameObject.SetActive(false);
                }
            }
        }

        public void OnProgress(int index)
        {
            // Indices at or beyond the dot count are ignored.
            if (index < _dots.Count)
            {
                _dots[index].color = _completedColor;
            }
        }

        public void OnReset()
        {
            ResetDots();
        }

        public void OnSolved()
        {
            // Hide all dots
            foreach (var dot in _dots)
            {
                dot.gameObject.SetActive(false);
            }
        }
    }
}
