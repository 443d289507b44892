using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Zenravo.Audio
{
    public class SimpleSpatialAudioSource : MonoBehaviour
    {
        [SerializeField] private AudioConfigSO _audioConfig;
        [SerializeField] private bool _playOnStart = true;
        [SerializeField] private bool _loop = true;
        private EventInstance _instance;

        private void Start()
        {
            if (_playOnStart)
            {
                Play();
            }
        }

        public void Play()
        {
            // With no config or no assigned event, nothing plays and _instance keeps its previous
            // handle.
            if (_audioConfig == null || _audioConfig.EventReference.IsNull)
            {
                return;
            }

            // A loop from an earlier call is stopped and released before its handle is replaced.
            if (_loop) Stop();
            _instance = RuntimeManager.CreateInstance(_audioConfig.EventReference);
            // Position is set once here, so the sound stays where the object was when Play ran.
            _instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
            _instance.start();

            // If not looping, we can release immediately after starting,
            // FMOD handles usage until it finishes.
            if (!_loop)
            {
                _instance.release();
            }
        }

        public void Stop()
        {
            if (_instance.isValid())
            {
                _instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _instance.release();
            }
        }
        
        private void OnDestroy()
        {
            // A looping instance would otherwise keep playing after removal.
            Stop();
        }
    }
}
