/*
 * An interactable button that reports each press to a ButtonSequenceManager, plays a sound and
 * animates its sprite down and back. SetCorrectState locks the button in the pressed colour.
 * ResetState flashes the wrong colour and then re-enables it.
 */
using UnityEngine;
using Zenravo.Core;
using DG.Tweening;
using Zenravo.Core.Events;
using Zenravo.TimeLoop;
using Random = System.Random;

namespace Zenravo.Puzzles
{
    public class PuzzleButton : BaseInteractable
    {
        [Header("Button Logic")]
        [SerializeField] private ButtonSequenceManager _manager;

        [Header("Visuals")]
        [SerializeField] private SpriteRenderer _visuals;
        
        [Header("Audio")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private Zenravo.Audio.AudioConfigSO _buttonSound;
        [SerializeField] private float _buttonPressLocalYEndValue = 0.245f;
        
        [SerializeField] private Color _normalColor = Color.white;   // Default color
        [SerializeField] private Color _pressedColor = Color.green;  // Color when correct
        [SerializeField] private Color _wrongPressedColor = Color.red; // Color when wrong

        private void Awake()
        {
            // If none is assigned, the first ButtonSequenceManager up the hierarchy is used.
            if (!_manager) _manager = GetComponentInParent<ButtonSequenceManager>();
        }

        protected override void ExecuteInteraction(GameObject agent)
        {
            ActivateButton();
        }

        private void ActivateButton()
        {
            // Tell manager we were pressed
            if (_manager) _manager.ReportButtonPress(this);

            if (_audioChannel && _buttonSound)
            {
                _audioChannel.PlayOneShotRaise(_buttonSound, transform.position);
            }

            float startValue = _visuals.transform.localPosition.y;
            // The sprite draws at sorting order -1 while moving down and at 1 once it starts back
            // up.
            _visuals.sortingOrder = -1;
            // The end value is an absolute local y, not an offset. The sprite takes 0.4 s down,
            // then 0.4 s back to the y captured just before.
            _visuals.transform.DOLocalMoveY(_buttonPressLocalYEndValue, 0.4f).OnComplete(() =>
            {
                _visuals.sortingOrder = 1;
                _visuals.transform.DOLocalMoveY(startValue, 0.4f);
            });
        }

        public void SetCorrectState()
        {
            // Disabling interaction keeps a correctly pressed button from being reported again.
            SetInteractable(false);
            
            // Only manually set color if we are "Pressed"
            if (_visuals) _visuals.color = _pressedColor;
        }

        public void ResetState()
        {
            StartCoroutine(ResetStateCoroutine());
        }
        /// <summary>
        /// Shows the wrong colour for 0.2 s, then restores interaction and the normal colour.
        /// </summary>
        private System.Collections.IEnumerator ResetStateCoroutine()
        {
            if (_visuals) _visuals.color = _wrongPressedColor;
            yield return new WaitForSeconds(0.2f);
            SetInteractable(true);
            if (_visuals) _visuals.color = _normalColor;
        }
    }
}
