/*
 * Links a GameEvent asset to a UnityEvent set in the inspector. It registers while enabled and
 * unregisters on disable, so a disabled object gets no calls, and each raise invokes the response.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zenravo.Core.Events
{
    public class GameEventListener : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private GameEvent _event;
        
        [SerializeField] private UnityEvent _response;

        private void OnEnable()
        {
            if (_event) _event.RegisterListener(this);
        }

        private void OnDisable()
        {
            if (_event) _event.UnregisterListener(this);
        }

        public void OnEventRaised()
        {
            _response?.Invoke();
        }
    }
}
