// Stand-in for Cinemachine's CinemachineCamera: a plain holder of priority and tracking target.
using UnityEngine;

namespace Unity.Cinemachine
{
    /// <summary>What a camera tracks. A struct: copy it, edit it, and assign it back.</summary>
    public struct CameraTarget
    {
        public Transform TrackingTarget;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        /// <summary>The live camera is the enabled one with the highest priority.</summary>
        public int Priority;

        public CameraTarget Target;

        /// <summary>Shortcut for Target.TrackingTarget, as in the real package.</summary>
        public Transform Follow
        {
            get => Target.TrackingTarget;
            set => Target.TrackingTarget = value;
        }
    }
}
