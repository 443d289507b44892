/*
 * Plays player sounds through a shared audio event channel. On Awake it registers with the
 * ReferenceManager when one exists and looks up an animation event dispatcher among its children.
 * OnEnable and OnDisable subscribe and unsubscribe the footstep, jump and land handlers. Each
 * handler picks the matching clip config from _config and raises a one-shot at this object's
 * position. Dialogue and cloning calls go to their own channel methods along with an integer event
 * type.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.Audio;

namespace Zenravo.Player
{
    public class AgentSoundSource : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AgentAudioConfigSO _config;

        private AgentAnimationEventDispatcher _animationEventDispatcher;

        private void Awake()
        {
            if (ReferenceManager.Instance)
                ReferenceManager.Instance.RegisterPlayerAudio(this);

            _animationEventDispatcher = GetComponentInChildren<AgentAnimationEventDispatcher>();
            if (_animationEventDispatcher == null)
                Debug.LogError($"AgentSoundSource on {gameObject.name} cannot find an AnimationEventDispatcher in children!");
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so the dispatcher has already been looked up. When
        /// it is missing, subscription is skipped and the error logged in Awake is the only sign.
        /// </summary>
        private void OnEnable()
        {
            // Subscribe to animation event(s)
            if (_animationEventDispatcher == null)
                return;

            _animationEventDispatcher.OnFootstepTriggered += HandleFootstep;
            _animationEventDispatcher.OnJumpTriggered += HandleJump;
            _animationEventDispatcher.OnLandTriggered += HandleLand;
        }
        
        private void OnDisable()
        {
            // Unsubscribe from animation event(s)
            if (_animationEventDispatcher == null)
                return;
            
            _animationEventDispatcher.OnFootstepTriggered -= HandleFootstep;
            _animationEventDispatcher.OnJumpTriggered -= HandleJump;
            _animationEventDispatcher.OnLandTriggered -= HandleLand;
        }

        /// <summary>
        /// Returns without playing if either the config asset or the chosen clip config is missing.
        /// _audioChannel is not checked here.
        /// </summary>
        private void PlayOneShot(AudioConfigSO audioConfig)
        {
            // Play sound at this exact position
            if (_config == null || audioConfig == null) return;
            _audioChannel.PlayOneShotRaise(audioConfig, transform.position);
        }

        public void HandleFootstep()
        {
            PlayOneShot(_config != null ? _config.footsteps : null);
        }

        public void HandleJump()
        {
            PlayOneShot(_config != null ? _config.jump : null);
        }

        public void HandleLand()
        {
            PlayOneShot(_config != null ? _config.land : null);
        }

        /// <summary>
        /// Passes eventType to the channel unchanged, and does nothing when no config or dialogue
        /// entry is assigned.
        /// </summary>
        public void DialogueEvent(int eventType)
        {
            if (_config == null || _config.dialogue == null)
                return;
            _audioChannel.GlobalDialogueRaise(_config.dialogue, eventType);
        }

        /// <summary>
        /// Same pattern as DialogueEvent, using the cloneAbility entry and the cloning channel
        /// method.
        /// </summary>
        public void CloningEvent(int eventType)
        {
            if (_config == null || _config.cloneAbility == null)
                return;
            _audioChannel.CloningEventRaise(_config.cloneAbility, eventType);
        }
    }
}
