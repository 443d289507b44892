using UnityEngine;
using Zenravo.TimeLoop;
using Zenravo.Core;

namespace Zenravo.Puzzles
{
    /// <summary>
    /// Sits on a box and resets it when it lands on anything other than another pushable box,
    /// ignoring players, clones, camera volumes and other box-puzzle colliders.
    /// </summary>
    public class StackableBoxSensor : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The ResettableObject component on the main box parent.")]
        [SerializeField] private ResettableObject _parentResettable;
        
        // Tag that denotes "Safe" ground for the box stack.
        // If the sensor touches an object with this tag, we consider the box "Landed" and do nothing.
        // If it touches anything not ignored (Floor, etc.), we reset the box.
        private static readonly string BoxTag = "Pushable";

        private void Awake()
        {
            if (!_parentResettable)
                _parentResettable = GetComponentInParent<ResettableObject>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Contacts while the world is frozen never trigger a reset.
            if (TimeManager.Instance.IsWorldFrozen) return;
            
            if (other.CompareTag("BoxPuzzle") || other.CompareTag("CameraZone") || other.CompareTag("Player") 
                || other.CompareTag("Clone") || other.CompareTag("CameraTrigger"))
            {
                return;
            }

            if (other.CompareTag(BoxTag))
            {
                Debug.Log("[StackableBox] Successfully landed on target!");
                return;
            }
            
            // Touched something else -> RESET
            Debug.Log($"[StackableBox] Sensor touched {other.name}. Resetting parent box.");
            // Requires both _parentResettable and _resetPositionTransform to be set; the box
            // returns to that transform's position.
            _parentResettable.ResetToSavedState(_resetPositionTransform.position, true);
        }
        
        [SerializeField] private Transform _resetPositionTransform;
    }
}
