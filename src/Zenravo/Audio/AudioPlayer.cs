/*
 * Subscribes to an audio event channel while enabled and turns each raised request into FMOD
 * playback. One-shots go through RuntimeManager.PlayOneShot. Drum hits, dialogue and cloning cues
 * and puzzle melodies are created, given their parameters, started and released at once.
 * Attenuated loops are kept in _loops until OnDestroy stops them. Music and ambience each hold one
 * instance that a new request fades out and replaces, with CreateAt, Replace and FadeOut as the
 * shared helpers, and every handler ignores a null config.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Zenravo.Core.Events;

namespace Zenravo.Audio
{
    /// <summary>
    /// Plays every request on the audio channel through FMOD while enabled. A null config plays
    /// nothing.
    /// </summary>
    public class AudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned, since OnEnable and OnDisable subscribe to it with no null check.
        /// </summary>
        [Header("Channel")]
        [SerializeField] private AudioEventChannel _audioChannel;

        /// <summary>
        /// Played at the world origin when power-restored or ending-started is raised; left empty,
        /// that event is silent through PlayOneShot's null check.
        /// </summary>
        [Header("Story Sounds")]
        [SerializeField] private AudioConfigSO _powerRestoredSound;
        [SerializeField] private AudioConfigSO _endingStartedSound;

        /// <summary>
        /// Attenuated loops play until this object is destroyed.
        /// </summary>
        private readonly List<EventInstance> _loops = new List<EventInstance>();
        /// <summary>
        /// Default until the first PlayMusic; FadeOut's isValid check skips it until then.
        /// </summary>
        private EventInstance _music;
        /// <summary>
        /// Handled exactly like _music, through PlayAmbience and StopAmbience.
        /// </summary>
        private EventInstance _ambience;

        /// <summary>
        /// Each subscription has a matching removal in OnDisable; adding a handler needs both, or
        /// the channel keeps calling a disabled player.
        /// </summary>
        private void OnEnable()
        {
            _audioChannel.OnPlayOneShotRaised += PlayOneShot;
            _audioChannel.OnPlayAttenuatedLoop += PlayAttenuatedLoop;
            _audioChannel.OnDrumHitRaised += PlayDrumHit;
            // Dialogue and cloning requests share one handler, so it must fit both delegates.
            _audioChannel.OnGlobalDialogueRaise += PlayWithEventType;
            _audioChannel.OnCloningEventRaise += PlayWithEventType;
            _audioChannel.OnPuzzleMelodyRaise += PlayPuzzleMelody;
            _audioChannel.OnPlayMusicRaised += PlayMusic;
            _audioChannel.OnStopMusicRaised += StopMusic;
            _audioChannel.OnPowerRestored += PlayPowerRestored;
            _audioChannel.OnEndingStarted += PlayEndingStarted;
            _audioChannel.OnPlayAmbienceRaised += PlayAmbience;
            _audioChannel.OnStopAmbienceRaised += StopAmbience;
        }

        private void OnDisable()
        {
            _audioChannel.OnPlayOneShotRaised -= PlayOneShot;
            _audioChannel.OnPlayAttenuatedLoop -= PlayAttenuatedLoop;
            _audioChannel.OnDrumHitRaised -= PlayDrumHit;
            _audioChannel.OnGlobalDialogueRaise -= PlayWithEventType;
            _audioChannel.OnCloningEventRaise -= PlayWithEventType;
            _audioChannel.OnPuzzleMelodyRaise -= PlayPuzzleMelody;
            _audioChannel.OnPlayMusicRaised -= PlayMusic;
            _audioChannel.OnStopMusicRaised -= StopMusic;
            _audioChannel.OnPowerRestored -= PlayPowerRestored;
            _audioChannel.OnEndingStarted -= PlayEndingStarted;
            _audioChannel.OnPlayAmbienceRaised -= PlayAmbience;
            _audioChannel.OnStopAmbienceRaised -= StopAmbience;
        }

        /// <summary>
        /// Loops stop only here, not in OnDisable, so a disabled player's loops keep playing;
        /// ALLOWFADEOUT lets each fade before release frees it.
        /// </summary>
        private void OnDestroy()
        {
            foreach (EventInstance loop in _loops)
            {
                loop.stop(STOP_MODE.ALLOWFADEOUT);
                loop.release();
            }
            _loops.Clear();
        }

        private void PlayOneShot(AudioConfigSO config, Vector3 position)
        {
            if (!config) return;
            RuntimeManager.PlayOneShot(config.EventReference, position);
        }

        private void PlayAttenuatedLoop(AudioConfigSO config, Vector3 position)
        {
            if (!config) return;
            // Kept instead of released, so OnDestroy can stop it later.
            EventInstance instance = CreateAt(config, position);
            instance.start();
            _loops.Add(instance);
        }

        private void PlayDrumHit(AudioConfigSO config, Vector3 position, float velocity, int noteIndex)
        {
            if (!config) return;
            EventInstance instance = CreateAt(config, position);
            // These names must match parameters defined on the FMOD event.
            instance.setParameterByName("Velocity", velocity);
            instance.setParameterByName("NoteIndex", noteIndex);
            instance.start();
            // Releasing right after start lets FMOD free the instance when it finishes; no handle
            // is kept, so it cannot be stopped early.
            instance.release();
        }

        /// <summary>
        /// Dialogue and cloning sounds are global; the event type picks the cue inside the event.
        /// </summary>
        private void PlayWithEventType(AudioConfigSO config, int eventType)
        {
            if (!config) return;
            // No 3D attributes are set, unlike CreateAt.
            EventInstance instance = RuntimeManager.CreateInstance(config.EventReference);
            instance.setParameterByName("EventType", eventType);
            instance.start();
            instance.release();
        }

        private void PlayPuzzleMelody(AudioConfigSO config, int index, Vector3 position)
        {
            if (!config) return;
            EventInstance instance = CreateAt(config, position);
            instance.setParameterByName("MelodyIndex", index);
            instance.start();
            instance.release();
        }

        private void PlayMusic(AudioConfigSO config)
        {
            if (!config) return;
            Replace(ref _music, config);
        }

        private void StopMusic()
        {
            // _music is not cleared; once FMOD frees the released instance, isValid turns false
            // and another StopMusic does nothing.
            FadeOut(_music);
        }

        private void PlayAmbience(AudioConfigSO config)
        {
            if (!config) return;
            Replace(ref _ambience, config);
        }

        private void StopAmbience()
        {
            FadeOut(_ambience);
        }

        private void PlayPowerRestored()
        {
            // Passes the serialized field through PlayOneShot, so its null check covers an
            // unassigned sound.
            PlayOneShot(_powerRestoredSound, Vector3.zero);
        }

        private void PlayEndingStarted()
        {
            PlayOneShot(_endingStartedSound, Vector3.zero);
        }

        private EventInstance CreateAt(AudioConfigSO config, Vector3 position)
        {
            EventInstance instance = RuntimeManager.CreateInstance(config.EventReference);
            // Set before the caller starts the instance, so it plays at position from the start.
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            return instance;
        }

        private void Replace(ref EventInstance current, AudioConfigSO config)
        {
            // The old instance fades while the new one starts, so they overlap during the fade;
            // the same config twice still restarts the sound.
            FadeOut(current);
            current = RuntimeManager.CreateInstance(config.EventReference);
            current.start();
        }

        /// <summary>
        /// A released instance stays valid until its fade-out ends, then FMOD frees it.
        /// </summary>
        private void FadeOut(EventInstance instance)
        {
            // Guards the default handle held before any play request.
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
        }
    }
}
