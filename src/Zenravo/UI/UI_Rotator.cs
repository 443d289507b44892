using UnityEngine;
using UnityEngine.UI;

namespace Zenravo.UI
{
    /// <summary>
    /// Update still checks the RectTransform before using it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UI_Rotator : MonoBehaviour
    {
        public enum RotateDirection { CounterClockwise, Clockwise }

        [Tooltip("Choose the direction of rotation.")]
        [SerializeField] private RotateDirection direction;

        [Header("Settings")]
        [Tooltip("The speed of rotation in degrees per second.")]
        [SerializeField] private float rotationSpeed = 100f;

        [Header("Jitter (Unclean Movement)")]
        [Tooltip("If true, adds random noise to the movement.")]
        [SerializeField] private bool useJitter;

        [Tooltip("How much 'shaking' or noise to add. Higher numbers = more unstable.")]
        [SerializeField] private float jitterIntensity = 200f;

        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            // Determine the sign: -1 for Clockwise, 1 for Counter-Clockwise
            float directionSign = (direction == RotateDirection.Clockwise) ? -1f : 1f;

            // With speed 100 and intensity 200, each frame's speed falls between -100 and 300
            // deg/s, so the spin can briefly reverse.
            float currentSpeed = rotationSpeed;

            // Apply Jitter
            if (useJitter)
            {
                // Get a random value between -intensity and +intensity
                float randomNoise = Random.Range(-jitterIntensity, jitterIntensity);

                // Add it to the base speed. 
                // Negative noise cancels out rotation (jerky start/stop).
                // Large noise makes it spin chaotically.
                currentSpeed += randomNoise;
            }

            // Perform Rotation
            if (_rectTransform)
            {
                // Multiplying by deltaTime keeps speed per second at any frame rate. At 100 deg/s
                // and 60 fps this is about 1.67 degrees per frame about local z.
                _rectTransform.Rotate(0, 0, currentSpeed * directionSign * Time.deltaTime);
            }
        }
    }
}
