// Stand-in for the Input System's InputAction: only the CallbackContext that action callbacks
// receive, with static factories so hosts can hand scripts a performed or canceled input.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Performed,
        Canceled,
    }

    public class InputAction
    {
        /// <summary>What an action callback receives: the phase and the control's value.</summary>
        public struct CallbackContext
        {
            private readonly InputActionPhase _phase;
            private readonly object _value;

            private CallbackContext(InputActionPhase phase, object value)
            {
                _phase = phase;
                _value = value;
            }

            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;

            /// <summary>The value as T; default(T) when there is none (as on cancel).</summary>
            public T ReadValue<T>() where T : struct => _value is T value ? value : default;

            public static CallbackContext Performed(object value = null) => new CallbackContext(InputActionPhase.Performed, value);
            public static CallbackContext Canceled() => new CallbackContext(InputActionPhase.Canceled, null);
        }
    }
}
