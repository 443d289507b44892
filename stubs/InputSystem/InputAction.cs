// Stand-in for the Input System's InputAction: only the CallbackContext that action callbacks
// receive, with static factories so hosts can hand scripts a started, performed or canceled input.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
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

            public InputActionPhase phase => _phase;
            public bool started => _phase == InputActionPhase.Started;
            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;

            /// <summary>The value as T; default(T) when there is none (as on cancel). Like the real
            /// package, asking for another type than the value's throws.</summary>
            public T ReadValue<T>() where T : struct
            {
                if (_value == null) return default;
                if (_value is T value) return value;
                throw new System.InvalidOperationException(
                    $"Cannot read value of type '{typeof(T).Name}' from an input of value type '{_value.GetType().Name}'");
            }

            public static CallbackContext Started(object value = null) => new CallbackContext(InputActionPhase.Started, value);
            public static CallbackContext Performed(object value = null) => new CallbackContext(InputActionPhase.Performed, value);
            public static CallbackContext Canceled() => new CallbackContext(InputActionPhase.Canceled, null);
        }
    }
}
