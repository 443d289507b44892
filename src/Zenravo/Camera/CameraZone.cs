/*
 * Holds a zone's Cinemachine camera in the inspector and exposes it read-only through Camera for
 * triggers to broadcast.
 */
using Unity.Cinemachine;
using UnityEngine;
using Zenravo.Core;

namespace Zenravo.Camera
{
    public class CameraZone : MonoBehaviour
    {
        [Header("Camera & Bounds")]
        [SerializeField] private CinemachineCamera _camera;
        [SerializeField] private Collider2D _confinerShape;

        public CinemachineCamera Camera => _camera;
    }
}
