/*
 * When an object with AgentMovement enters this trigger, broadcasts that object and its zone's
 * Cinemachine camera on the camera channel. If no zone is assigned, one is looked up on the
 * parents.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Core.Events;

namespace Zenravo.Camera
{
    public class CameraTrigger : MonoBehaviour
    {
        [Header("Broadcasting")]
        [SerializeField] private CameraEventChannel _cameraChannel;
        [SerializeField] private CameraZone _cameraZone;

        private void Awake()
        {
            ResolveCameraZone();
        }

        private void ResolveCameraZone()
        {
            if (_cameraZone == null)
            {
                _cameraZone = GetComponentInParent<CameraZone>();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_cameraChannel == null || _cameraZone == null) return;

            // The check is on the entering collider's own object, so other colliders, and any
            // collider whose object lacks AgentMovement, are ignored.
            if (!other.TryGetComponent<AgentMovement>(out var _))
            {
                return;
            }

            _cameraChannel.Raise(_cameraZone.Camera, other.gameObject);
        }
    }
}
