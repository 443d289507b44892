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
        public event UnityAction<Vector2> NavigateEvent;
        public event UnityAction SubmitEvent;

        private bool _gameplayEnabled = true;
        private bool _dialogueEnabled;

        public void EnableGameplayInput()
        {
            _gameplayEnabled = true;
            _dialogueEnabled = false;
        }

        public void EnableDialogueInput()
        {
            _gameplayEnabled = false;
            _dialogueEnabled = true;
        }

        public void DisableAllInput()
        {
            _gameplayEnabled = false;
            _dialogueEnabled = false;
        }

        // --- Gameplay actions ---

        /// <summary>
        /// A cancelled move sends a zero vector so the stick release stops the agent.
        /// </summary>
        public void OnMove(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            if (context.performed) MoveEvent?.Invoke(context.ReadValue<Vector2>());
            else if (context.canceled) MoveEvent?.Invoke(Vector2.zero);
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            if (context.performed) JumpEvent?.Invoke();
            else if (context.canceled) JumpCancelledEvent?.Invoke();
        }

        public void OnInteract(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            if (context.performed) InteractEvent?.Invoke();
            else if (context.canceled) InteractCancelledEvent?.Invoke();
        }

        public void OnClone(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            if (context.performed) CloneEvent?.Invoke();
            else if (context.canceled) CloneCancelledEvent?.Invoke();
        }

        public void OnWatch(InputAction.CallbackContext context)
        {
            if (!_gameplayEnabled) return;
            if (context.performed) WatchEvent?.Invoke();
            else if (context.canceled) WatchCancelledEvent?.Invoke();
        }

        // --- Dialogue actions ---

        public void OnNext(InputAction.CallbackContext context)
        {
            if (!_dialogueEnabled) return;
            if (context.performed) NextEvent?.Invoke();
        }

        public void OnNavigate(InputAction.CallbackContext context)
        {
            if (!_dialogueEnabled) return;
            if (context.performed) NavigateEvent?.Invoke(context.ReadValue<Vector2>());
        }

        public void OnSubmit(InputAction.CallbackContext context)
        {
            if (!_dialogueEnabled) return;
            if (context.performed) SubmitEvent?.Invoke();
        }
    }
}
