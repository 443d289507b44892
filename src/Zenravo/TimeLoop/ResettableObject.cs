/*
 * Lets a 2D physics object go back to a saved pose when its time-loop zone resets. On Awake it
 * registers with the nearest TimeLoopZone on itself or a parent, and it unregisters on destroy.
 * SaveState records position and rotation. ResetToSavedState restores them, wrapping the move in a
 * dematerialize and materialize effect when a MaterializeController is on the same object.
 */
using UnityEngine;
using Zenravo.Effects; // To access MaterializeController

namespace Zenravo.TimeLoop
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class ResettableObject : MonoBehaviour
    {
        private Vector3 _savedPosition;
        private Quaternion _savedRotation;
        private Rigidbody2D _rb;
        private TimeLoopZone _myZone;
        private MaterializeController _materialize;

        void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();
            _myZone = GetComponentInParent<TimeLoopZone>();
            _materialize = GetComponent<MaterializeController>();
            
            if (_myZone)
            {
                _myZone.RegisterObject(this);
            }
            else
            {
                Debug.LogWarning($"[ResettableObject] {name} is not a child of a TimeLoopZone!");
            }
        }

        void OnDestroy()
        {
            if (_myZone)
            {
                _myZone.UnregisterObject(this);
            }
        }

        public void SaveState()
        {
            _savedPosition = transform.position;
            _savedRotation = transform.rotation;
        }

        /// <summary>
        /// With isBox true, the object moves to the given position instead of the saved one,
        /// keeping the saved rotation. That branch only applies when a MaterializeController
        /// exists; without one the saved position is used.
        /// </summary>
        public void ResetToSavedState(Vector3 position = default, bool isBox = false)
        {
            if (_materialize)
            {
                _materialize.Dematerialize(() => 
                {
                    if(isBox) TeleportToSavedState(position);
                    else TeleportToSavedState();
                    
                    // This runs inside the Dematerialize callback, so the object reappears only
                    // after it has moved.
                    _materialize.Materialize(null);
                });
            }
            else
            {
                TeleportToSavedState();
            }
        }

        private void TeleportToSavedState()
        {
            if (_rb)
            {
                // Zeroing velocity and sleeping the body stops leftover motion carrying past the
                // teleport; WakeUp afterwards lets physics resume.
                _rb.linearVelocity = Vector2.zero;
                _rb.angularVelocity = 0f;
                _rb.Sleep();
            }
            transform.position = _savedPosition;
            transform.rotation = _savedRotation;
            if (_rb)
            {
                _rb.WakeUp();
            }
        }

        private void TeleportToSavedState(Vector3 position)
        {
            if (_rb)
            {
                _rb.linearVelocity = Vector2.zero;
                _rb.angularVelocity = 0f;
                _rb.Sleep();
            }
            transform.position = position;
            transform.rotation = _savedRotation;
            if (_rb)
            {
                _rb.WakeUp();
            }
        }
    }
}
