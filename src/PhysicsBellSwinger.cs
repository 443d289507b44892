using UnityEngine;

[RequireComponent(typeof(HingeJoint2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class PhysicsBellSwinger : MonoBehaviour
{
    [Header("Swing Settings")]
    [Tooltip("How fast it swings back and forth.")]
    [SerializeField] private float speed = 3f; 
    [Tooltip("The strength/velocity of the swing.")]
    [SerializeField] private float maxMotorSpeed = 50f;

    [Header("Randomization")]
    [Tooltip("If true, each bell starts at a different point in the swing so they don't look robotic.")]
    [SerializeField] private bool randomizeStart = true;
    [Tooltip("Adds slight variety to the speed of each bell.")]
    [SerializeField] private float speedVariance = 0.5f;

    // Internal State
    private HingeJoint2D joint;
    /// <summary>
    /// JointMotor2D is a struct, so this is a copy; it only takes effect when written back to
    /// joint.motor each physics step.
    /// </summary>
    private JointMotor2D motor;
    private float timeOffset;
    private float actualSpeed;

    void Start()
    {
        joint = GetComponent<HingeJoint2D>();
        
        // Cache the motor struct
        motor = joint.motor;
        joint.useMotor = true; // Ensure the motor is active

        // Initialize randomization
        actualSpeed = speed;
        if (randomizeStart)
        {
            // A random phase in one full sine period so bells sharing a scene do not swing in
            // lockstep.
            timeOffset = Random.Range(0f, Mathf.PI * 2);
            actualSpeed += Random.Range(-speedVariance, speedVariance);
        }
    }

    /// <summary>
    /// Motor speed follows a sine of time, so the bell is driven back and forth rather than pushed
    /// to a fixed angle.
    /// </summary>
    void FixedUpdate()
    {
        // Calculate a sine wave (-1 to 1)
        float sineWave = Mathf.Sin((Time.time + timeOffset) * actualSpeed);

        // Scale it by our max speed to get the desired angular velocity
        float targetAngularVelocity = sineWave * maxMotorSpeed;

        // Apply to the joint
        motor.motorSpeed = targetAngularVelocity;
        joint.motor = motor;
    }
}
