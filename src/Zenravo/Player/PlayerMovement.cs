/*
 * Extends the shared agent movement so that each executed jump also plays the player's jump-up
 * animation state when an animator is present.
 */
using Zenravo.Core;
using UnityEngine;

namespace Zenravo.Player
{
    public class PlayerMovement : AgentMovement
    {
        protected static readonly int PlayerJumpUpAnim = Animator.StringToHash("Player_JumpUp");

        protected override void ExecuteJump()
        {
            base.ExecuteJump();
            if (_animator)
            {
                _animator.Play(PlayerJumpUpAnim);
            }
        }
    }
}
