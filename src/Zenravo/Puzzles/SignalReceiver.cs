/*
 * Relays Activate and Deactivate calls to inspector-wired UnityEvents and optionally tints a
 * sprite to show the state. The event fires before the colour changes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zenravo.Puzzles
{
    public class SignalReceiver : MonoBehaviour
    {
        [Header("Events")]
        public UnityEvent OnActivate;
        public UnityEvent OnDeactivate;

        [Header("Debug Visuals")]
        [SerializeField] private SpriteRenderer _visuals;
        [SerializeField] private Color _activeColor = Color.green;
        [SerializeField] private Color _inactiveColor = Color.red;

        public void Activate()
        {
            OnActivate?.Invoke();
            if (_visuals) _visuals.color = _activeColor;
        }

        public void Deactivate()
        {
            OnDeactivate?.Invoke();
            if (_visuals) _visuals.color = _inactiveColor;
        }
    }
}
