/*
 * Passes audio requests from any script that holds this asset to whatever has subscribed to the
 * matching public delegate. Each raise method forwards its arguments unchanged to one delegate,
 * and with no subscribers the call does nothing. The delegates are public fields, so subscribers
 * attach with += and detach with -=. A plain assignment replaces all existing subscribers.
 */
using System;
using UnityEngine;
using Zenravo.Audio;

namespace Zenravo.Core.Events
{
    [CreateAssetMenu(fileName = "AudioEventChannel", menuName = "Scriptable Objects/AudioEventChannel")]
    public class AudioEventChannel : ScriptableObject
    {
        /// <summary>
        /// The Vector3 is the world position given by the caller.
        /// </summary>
        public Action<AudioConfigSO, Vector3> OnPlayOneShotRaised;
        public Action<AudioConfigSO, Vector3> OnPlayAttenuatedLoop;
        /// <summary>
        /// Velocity and note index are passed through without checks, and the subscriber decides
        /// what they mean.
        /// </summary>
        public Action<AudioConfigSO, Vector3, float, int> OnDrumHitRaised;
        public Action<AudioConfigSO, int> OnGlobalDialogueRaise;
        public Action<AudioConfigSO, int> OnCloningEventRaise;
        public Action<AudioConfigSO, int, Vector3> OnPuzzleMelodyRaise;
        public Action<AudioConfigSO> OnPlayMusicRaised;
        /// <summary>
        /// The stop events carry no config, so each subscriber decides what to stop.
        /// </summary>
        public Action OnStopMusicRaised;
        public Action OnPowerRestored;
        public Action OnEndingStarted;
        public Action<AudioConfigSO> OnPlayAmbienceRaised;
        public Action OnStopAmbienceRaised;


        public void PlayOneShotRaise(AudioConfigSO audioConfig, Vector3 position)
        {
            OnPlayOneShotRaised?.Invoke(audioConfig, position);
        }

        public void PlayAttenuatedLoop(AudioConfigSO audioConfig, Vector3 position)
        {
            OnPlayAttenuatedLoop?.Invoke(audioConfig, position);
        }

        public void DrumHitRaise(AudioConfigSO audioConfig, Vector3 position, float velocity, int noteIndex)
        {
            OnDrumHitRaised?.Invoke(audioConfig, position, velocity, noteIndex);
        }

        public void GlobalDialogueRaise(AudioConfigSO audioConfig, int eventType)
        {
            OnGlobalDialogueRaise?.Invoke(audioConfig, eventType);
        }

        public void CloningEventRaise(AudioConfigSO audioConfig, int eventType)
        {
            OnCloningEventRaise?.Invoke(audioConfig, eventType);
        }

        public void PuzzleMelodyRaise(AudioConfigSO audioConfig, int index, Vector3 position)
        {
            OnPuzzleMelodyRaise?.Invoke(audioConfig, index, position);
        }

        public void PlayMusicRaise(AudioConfigSO audioConfig)
        {
            OnPlayMusicRaised?.Invoke(audioConfig);
        }

        public void StopMusicRaise()
        {
            OnStopMusicRaised?.Invoke();
        }

        public void PowerRestoredRaise()
        {
            OnPowerRestored?.Invoke();
        }

        public void EndingStartedRaise()
        {
            OnEndingStarted?.Invoke();
        }

        public void PlayAmbienceRaise(AudioConfigSO audioConfig)
        {
            OnPlayAmbienceRaised?.Invoke(audioConfig);
        }

        public void StopAmbienceRaise()
        {
            OnStopAmbienceRaised?.Invoke();
        }
        
    }
}
