/*
 * Groups the resettable objects beneath it so they can be saved or reset together. A Player-tagged
 * collider entering its trigger makes it the static ActiveZone, which stays set until another zone
 * is entered.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenravo.TimeLoop
{
    [RequireComponent(typeof(Collider2D))]
    public class TimeLoopZone : MonoBehaviour
    {
        private List<ResettableObject> _myObjects = new List<ResettableObject>();

        public static TimeLoopZone ActiveZone { get; private set; }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                ActiveZone = this;
            }
        }

        public void RegisterObject(ResettableObject obj)
        {
            // The Contains check keeps a repeated registration from adding the object twice.
            if (!_myObjects.Contains(obj)) _myObjects.Add(obj);
        }

        public void UnregisterObject(ResettableObject obj)
        {
            if (_myObjects.Contains(obj)) _myObjects.Remove(obj);
        }

        public void SaveZoneState()
        {
            foreach (var obj in _myObjects)
            {
                obj.SaveState();
            }
        }

        public void ResetZoneState()
        {
            // Each reset uses default arguments, so every object returns to its own saved
            // position.
            foreach (var obj in _myObjects)
            {
                obj.ResetToSavedState();
            }
        }
    }
}
