/*
 * Base class for objects that loop an FMOD event while moving. Awake caches the rigidbody, and
 * Start creates the event instance and attaches it to this transform. Update asks the subclass's
 * ShouldPlay each frame and starts or stops the loop only when the answer changes. OnDestroy stops
 * and releases the instance. Subclasses that override Awake or Start must call the base versions.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

namespace Zenravo.Audio
{
    public abstract class MovingSoundSource : MonoBehaviour
    {
        [Header("Base Settings")]
        [SerializeField] protected AudioConfigSO _loopAudio;
        protected EventInstance _loopInstance;
        protected bool _isPlaying = false;
        protected Rigidbody2D _rb;

        protected abstract bool ShouldPlay();

        protected virtual void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();
        }

        protected virtual void Start()
        {
            // Without a valid config no instance is created, so StartAudio and StopAudio return
            // early and the object stays silent.
            if (_loopAudio != null && !_loopAudio.EventReference.IsNull)
            {
                _loopInstance = RuntimeManager.CreateInstance(_loopAudio.EventReference);
                RuntimeManager.AttachInstanceToGameObject(_loopInstance, transform, _rb);
            }
        }

        protected virtual void Update()
        {
            if (ShouldPlay())
            {
                // The _isPlaying flag keeps the event from being restarted every frame while
                // ShouldPlay stays true.
                if (!_isPlaying) StartAudio();
            }
            else
            {
                if (_isPlaying) StopAudio();
            }
        }

        protected void StartAudio()
        {
            if (!_loopInstance.isValid()) return;
            _loopInstance.start();
            _isPlaying = true;
        }

        protected void StopAudio()
        {
            if (!_loopInstance.isValid()) return;
            _loopInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _isPlaying = false;
        }

        protected virtual void OnDestroy()
        {
            if (_loopInstance.isValid())
            {
                // Stops at once, unlike the fading stop in StopAudio, before releasing the
                // instance.
                _loopInstance.stop(STOP_MODE.IMMEDIATE);
                _loopInstance.release();
            }
        }
    }
}
