/*
 * Turns animation-event method calls into C# events for footsteps, jumps and landings; a call with
 * no subscribers does nothing.
 */
using System;
using UnityEngine;

namespace Zenravo.Player
{
    public class AgentAnimationEventDispatcher : MonoBehaviour
    {
        public event Action OnFootstepTriggered;
        public event Action OnJumpTriggered;
        public event Action OnLandTriggered;

        public void Anim_Footstep() { OnFootstepTriggered?.Invoke(); }
        public void Anim_Jump() { OnJumpTriggered?.Invoke(); }
        public void Anim_Land() { OnLandTriggered?.Invoke(); }
    }
}
