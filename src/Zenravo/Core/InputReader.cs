/*
 * A ScriptableObject that turns Input System action callbacks into C# events for gameplay and
 * dialogue code. Two flags gate the callbacks: gameplay ones run only while _gameplayEnabled,
 * dialogue ones only while _dialogueEnabled. The three Enable and Disable methods leave at most
 * one flag true. Gameplay callbacks also record which actions are held, so leaving gameplay can
 * send the matching release events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Zenravo.Core
{
    /// <summary>
    /// Turns Input System callbacks into C# events. Only one action set is live at a time:
    /// gameplay from the start, dialogue while a conversation runs, or none.
    /// </summary>
    [CreateAssetMenu(fileName = "InputReader", menuName = "Zenravo/Input/Input Reader")]
    public class InputReader : ScriptableObject
    {
        // Gameplay
        public event UnityAction<Vector2> MoveEvent;
        /// <summary>
        /// Each pressed event has a cancelled partner, raised on release or when gameplay input is
        /// turned off.
        /// </summary>
        public event UnityAction JumpEvent;
        public event UnityAction JumpCancelledEvent;
        public event UnityAction InteractEvent;
        public event UnityAction InteractCancelledEvent;
        public event UnityAction CloneEvent;
        public event UnityAction CloneCancelledEvent;
        public event UnityAction WatchEvent;
        public event UnityAction WatchCancelledEvent;

        // Dialogue
        public event UnityAction NextEvent;
        /// <summary>
        /// Raised only on performed, with no matching cancel event.
        /// </summary>
        public event UnityAction<Vector2> NavigateEvent;
        public event UnityAction SubmitEvent;

        /// <summary>
        /// Starts true, so gameplay callbacks work before any Enable call.
        /// </summary>
        private bool _gameplayEnabled = true;
        private bool _dialogueEnabled;
        /// <summary>
        /// Written only by the gameplay callbacks and read only by CancelHeldGameplayActions.
        /// </summary>
        private bool _moveHeld, _jumpHeld, _interactHeld, _cloneHeld, _watchHeld;

        /// <summary>
        /// Cancels nothing, since dialogue callbacks track no held state.
        /// </summary>
        public void EnableGameplayInput()
        {
            _gameplayEnabled = true;
            _dialogueEnabled = false;
        }

        public void EnableDialogueInput()
        {
            // Called again while already in dialogue, this sends nothing, because the held flags
            // were cleared on the first switch and gameplay callbacks no longer set them.
            CancelHeldGameplayActions();
            _gameplayEnabled = false;
            _dialogueEnabled = true;
        }

        public void DisableAllInput()
        {
            CancelHeldGameplayActions();
            _gameplayEnabled = false;
            _dialogueEnabled = false;
        }

        /// <summary>
        /// Turning gameplay off cancels each of its actions still in progress, as disabling an
        /// action map does, so a held move or button does not keep running.
        /// </summary>
        private void CancelHeldGameplayActions()
        {
            // Copies then clears every flag before raising any event, so a handler that switches
            // input again finds nothing held and no release is sent twice.
            bool move = _moveHeld, jump = _jumpHeld, interact = _interactHeld, clone = _cloneHeld, watch = _watchHeld;
            _moveHeld = _jumpHeld = _interactHeld = _cloneHeld = _watchHeld = false;
            // Move is released with a zero vector, as OnMove does on cancel.
            if (move) MoveEvent?.Invoke(Vector2.zero);
            if (jump) JumpCancelledEvent?.Invoke();
            if (interact) InteractCancelledEvent?.Invoke();
            if (clone) CloneCancelledEvent?.Invoke();
            if (watch) WatchCancelledEvent?.Invoke();
        }

        // --- Gameplay actions ---

        /// <summary>
        /// A cancelled move sends a zero vector so the stick release stops the agent.
        /// </summary>
        public void OnMove(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            // Held only for a non-zero performed value: performed with (0.5, 0) sets it, while a
            // canceled callback or performed (0, 0) clears it.
            _moveHeld = context.performed && context.ReadValue<Vector2>() != Vector2.zero;
            if (context.performed) MoveEvent?.Invoke(context.ReadValue<Vector2>());
            else if (context.canceled) MoveEvent?.Invoke(Vector2.zero);
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            // Follows performed, so a started callback clears the flag and raises nothing.
            _jumpHeld = context.performed;
            if (context.performed) JumpEvent?.Invoke();
            else if (context.canceled) JumpCancelledEvent?.Invoke();
        }

        public void OnInteract(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            // Same held pattern as OnJump.
            _interactHeld = context.performed;
            if (context.performed) InteractEvent?.Invoke();
            else if (context.canceled) InteractCancelledEvent?.Invoke();
        }

        public void OnClone(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            // Same held pattern as OnJump.
            _cloneHeld = context.performed;
            if (context.performed) CloneEvent?.Invoke();
            else if (context.canceled) CloneCancelledEvent?.Invoke();
        }

        public void OnWatch(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            // Same held pattern as OnJump.
            _watchHeld = context.performed;
            if (context.performed) WatchEvent?.Invoke();
            else if (context.canceled) WatchCancelledEvent?.Invoke();
        }

        // --- Dialogue actions ---

        public void OnNext(InputAction.CallbackContext context)
        {
            // Only performed raises NextEvent; dialogue callbacks track no held state.
            if (!_dialogueEnabled) return;
            if (context.performed) NextEvent?.Invoke();
        }

        public void OnNavigate(InputAction.CallbackContext context)
        {
            if (!_dialogueEnabled) return;
            // Sends the vector read on each performed callback.
            if (context.performed) NavigateEvent?.Invoke(context.ReadValue<Vector2>());
        }

        public void OnSubmit(InputAction.CallbackContext context)
        {
            if (!_dialogueEnabled) return;
            if (context.performed) SubmitEvent?.Invoke();
        }
    }
}
