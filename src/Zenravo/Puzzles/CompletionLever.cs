/*
 * Single-use lever that reacts to the interact input. It plays a sound, tweens its handle to the
 * pull angle, starts the linked RoomCompletionSequence and reveals the linked story note. The
 * _isPulled flag blocks every later interaction, and each linked piece is skipped when unassigned.
 */
using UnityEngine;
using DG.Tweening;
using Zenravo.Audio;
using Zenravo.Core.Events;

namespace Zenravo.Puzzles
{
    public class CompletionLever : BaseInteractable
    {
        [Header("Connection")]
        [SerializeField] private RoomCompletionSequence _targetSequence;
        [Header("Animation")]
        [SerializeField] private Transform _handleTransform;
        [SerializeField] private float _pullAngle = 40f;
        [SerializeField] private float _duration = 0.5f;
        [Header("StoryNote")]
        [SerializeField] private NoteItem _noteItem;
        [Header("Audio")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _leverSound;

        [Header("Editor Testing")]
        [SerializeField] private bool _debugPulled = false;

        private bool _isPulled = false;

        private void Awake()
        {
            // The lever uses the interact input rather than a landing.
            _triggerOnInteract = true;
            _triggerOnJump = false;
        }

        protected override void ExecuteInteraction(GameObject agent)
        {
            if (_isPulled)
                return;

            PullLever();
        }

        private void PullLever()
        {
            _isPulled = true;

            if (_audioChannel && _leverSound)
            {
                _audioChannel.PlayOneShotRaise(_leverSound, transform.position);
            }

            if (_handleTransform)
            {
                // Rotates to an absolute Z angle over _duration. OutBack briefly overshoots before
                // settling.
                _handleTransform.DOLocalRotate(new Vector3(0, 0, _pullAngle), _duration, RotateMode.Fast)
                                .SetEase(Ease.OutBack);
            }

            if (_targetSequence)
            {
                _targetSequence.PlaySequence();
            }
            
            if (_noteItem)
            {
                _noteItem.ShowNoteObject();
            }
        }
    }
}
