/*
 * Spins this transform about Z every frame at a set speed, counter-clockwise or clockwise, with
 * optional random jitter added to the speed.
 */
using UnityEngine;

public class SpriteRotator : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("The speed of rotation in degrees per second.")]
    [SerializeField] private float rotationSpeed = 100f;
    [Tooltip("Choose the direction of rotation.")]
    [SerializeField] private RotateDirection direction;
    
    [Header("Jitter (Unclean Movement)")]
    [Tooltip("How much 'shaking' or noise to add. Higher numbers = more unstable.")]
    [SerializeField] private float jitterIntensity = 200f;
    [Tooltip("If true, adds random noise to the movement.")]
    [SerializeField] private bool useJitter = false;

    public enum RotateDirection
    {
        CounterClockwise, // The "+" section of the inspector enum
        Clockwise         // The "-" section of the inspector enum
    }
    void Update()
    {
        // Rotate on the Z axis
        float rotationDir = (direction == RotateDirection.CounterClockwise) ? 1f : -1f;
        float currentSpeed = rotationSpeed;

        if (useJitter)
        {
            // Noise is redrawn every frame. With the defaults the speed ranges from -100 to 300
            // degrees per second, so the sprite can briefly reverse.
            float noise = Random.Range(-jitterIntensity, jitterIntensity);
            currentSpeed += noise;
        }

        
        // Scaling by deltaTime keeps the speed per second regardless of frame rate.
        transform.Rotate(0, 0, currentSpeed * rotationDir * Time.deltaTime);
    }
}
