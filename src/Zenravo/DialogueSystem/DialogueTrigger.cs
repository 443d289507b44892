/*
 * Starts a dialogue sequence from the world, either when the player interacts or when an agent
 * enters the trigger collider, after an optional delay. The chosen TriggerType is mapped onto the
 * base class's two trigger flags. A play-once trigger disables its interactability and prompt icon
 * as soon as playback is scheduled, and ResetTrigger re-arms it.
 */
using DialogueSystem;
using System.Collections;
using Zenravo.Puzzles;
using UnityEngine;

namespace Zenravo.DialogueSystem
{
    [RequireComponent(typeof(Collider2D))]
    public class DialogueTrigger : BaseInteractable
    {

        [Header("Dialogue Data")]
        [SerializeField] private DialogueSequence _sequence;

        [Header("Trigger Settings")]
        [SerializeField] private TriggerType _type = TriggerType.OnInteract; 
        [SerializeField] private float _delay = 0f;
        [SerializeField] private bool _playOnce = true;

        [Header("Visuals (Optional)")]
        [SerializeField] private SpriteRenderer _promptIcon; // The little box that shows when player can interact

        private bool _hasPlayed;

        private enum TriggerType { OnInteract, OnEnterZone }

        private void OnValidate()
        {
            // Mirrors the enum into the base flags in the editor so the inspector values stay in
            // step; Awake repeats this at runtime.
            _triggerOnInteract = (_type == TriggerType.OnInteract);
            _triggerOnJump = (_type == TriggerType.OnEnterZone);
        }

        private void Awake()
        {
            _triggerOnInteract = (_type == TriggerType.OnInteract);
            _triggerOnJump = (_type == TriggerType.OnEnterZone);
            UpdateInteractableState();
        }

        protected override void ExecuteInteraction(GameObject agent)
        {
            // With no sequence assigned, interacting does nothing and the trigger stays armed.
            if (!_sequence) return;
            PlayDialogue();
        }
        /// <summary>
        /// No interactable check happens here, so a call from outside can replay even a play-once
        /// trigger that has already played.
        /// </summary>
        public void PlayDialogue()
        {
            // This method is meant for Timeline Signals mostly
            StartCoroutine(PlayDialogueSequence());
        }

        private IEnumerator PlayDialogueSequence()
        {
            // _hasPlayed is set before the delay, so a play-once trigger cannot start twice.
            _hasPlayed = true;
            UpdateInteractableState();
            // Deactivating this GameObject during the delay stops the coroutine, and _hasPlayed
            // stays true.
            yield return new WaitForSeconds(_delay);
            // The trigger's own GameObject is passed as the NPC, so effects and the start and end
            // events target it.
            DialogueRunner.Instance.StartSequence(_sequence, gameObject);
        }

        private void UpdateInteractableState()
        {
            // Interactable unless it is play-once and has already played: with _playOnce false
            // this is always true, and with it true after a play it is false.
            bool state = !_playOnce || !_hasPlayed;
            SetInteractable(state);

            if (_promptIcon) _promptIcon.enabled = state;
        }
        public void ResetTrigger()
        {
            _hasPlayed = false;
            UpdateInteractableState();
        }

        public void HideDialogTrigger()
        {
            // Deactivating also stops any delay coroutine still pending.
            gameObject.SetActive(false);
        }
        
        public void ShowDialogTrigger()
        {
            gameObject.SetActive(true);
        }
    }
}
