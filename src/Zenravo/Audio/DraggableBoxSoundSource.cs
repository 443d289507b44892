/*
 * Plays the inherited drag loop while the box slides sideways with almost no vertical motion. It
 * also sends a one-shot slam sound through the audio channel when it hits something on the slam
 * layers fast enough.
 */
using UnityEngine;
using FMOD.Studio;
using Zenravo.Core.Events;

namespace Zenravo.Audio
{
    public class DraggableBoxSoundSource : MovingSoundSource
    {
        [Header("Drag Tuning")]
        [SerializeField] private float _minHorizontalSpeed = 0.1f;
        [SerializeField] private float _maxVerticalSpeed = 0.01f;

        [Header("Impact (Slam)")]
        [SerializeField] private AudioEventChannel _audioChannel;
        [SerializeField] private AudioConfigSO _slamAudio;
        [SerializeField] private LayerMask _slamLayers;
        [SerializeField] private float _minSlamVelocity = 2.0f;

        protected override bool ShouldPlay()
        {
            if (!_rb) return false;

            float absX = Mathf.Abs(_rb.linearVelocity.x);
            float absY = Mathf.Abs(_rb.linearVelocity.y);

            // Both limits must hold. For example, x speed 0.5 with y speed 0.005 plays, but a fall
            // at y speed 3 stays silent even while sliding.
            return absX > _minHorizontalSpeed && absY < _maxVerticalSpeed;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Shifting 1 by the layer index tests that layer's bit in the mask; collisions on
            // other layers are ignored.
            if (((1 << collision.gameObject.layer) & _slamLayers) == 0) return;

            if (collision.relativeVelocity.magnitude > _minSlamVelocity)
            {
                // Nothing is raised unless both the channel and the slam config are assigned.
                if (_audioChannel && _slamAudio)
                {
                    _audioChannel.PlayOneShotRaise(_slamAudio, transform.position);
                }
            }
        }
    }
}
