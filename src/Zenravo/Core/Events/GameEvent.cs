using System.Collections.Generic;
using UnityEngine;

namespace Zenravo.Core.Events
{
    /// <summary>
    /// Asset that calls every registered GameEventListener when raised.
    /// </summary>
    [CreateAssetMenu(fileName = "GameEvent", menuName = "Zenravo/Events/Game Event")]
    public class GameEvent : ScriptableObject
    {
        private readonly List<GameEventListener> _listeners = new List<GameEventListener>();

        /// <summary>
        /// Walks a copy, so a listener that unregisters while responding does not make another
        /// one miss this raise.
        /// </summary>
        public void Raise()
        {
            foreach (GameEventListener listener in _listeners.ToArray())
            {
                listener.OnEventRaised();
            }
        }

        public void RegisterListener(GameEventListener listener)
        {
            _listeners.Add(listener);
        }

        public void UnregisterListener(GameEventListener listener)
        {
            _listeners.Remove(listener);
        }
    }
}
