/*
 * A ScriptableObject asset, created from the Zenravo/Movement Data menu, that holds tuning numbers
 * for ground speed and acceleration, jumping, gravity multipliers and jump buffering. The Range
 * attributes only limit values edited in the inspector; values assigned from script are not
 * checked.
 */
using UnityEngine;

namespace Zenravo.Player
{
    [CreateAssetMenu(fileName = "NewAgentMovementData", menuName = "Zenravo/Movement Data")]
    public class AgentMovementConfigSO : ScriptableObject
    {
        [Header("Ground")]
        [Range(1f, 30f)] public float maxMoveSpeed = 6f;
        [Range(0.1f, 50f)] public float groundAcceleration = 15f;
        [Range(0.1f, 50f)] public float deceleration = 15f;

        [Range(1f, 15f)] public float pushPullSpeed = 3f;

        [Header("Air")]
        [Range(1f, 40f)] public float jumpForce = 7f;
        [Range(0.1f, 20f)] public float airAcceleration = 2f;

        [Space(10)]
        [Range(1f, 10f)] public float fallGravityMult = 2.5f;
        [Range(0.5f, 5f)] public float riseGravityMult = 1f;
        [Range(0f, 10f)] public float apexVelThreshold = 0.2f;
        [Range(1f, 10f)] public float apexGravityMult = 5f;

        [Header("Other")]
        [Range(0.01f, 0.5f)] public float jumpBufferTime = 0.15f;
        [Range(1f, 10f)] public float defaultGravityScale = 1f;
    }
}
