/*
 * Base for world objects that respond to an interact call or to an agent entering their trigger.
 * Each path is gated by the world freeze and by per-object flags before the subclass's
 * ExecuteInteraction runs.
 */
using UnityEngine;
using Zenravo.Core; 

namespace Zenravo.Puzzles
{
    public abstract class BaseInteractable : MonoBehaviour, IInteractable
    {
        [Header("Interaction Settings")]
        [SerializeField] protected bool _triggerOnInteract = true;
        [SerializeField] protected bool _triggerOnJump;
        [SerializeField] protected bool _isInteractable = true; 

        protected abstract void ExecuteInteraction(GameObject agent);

        public bool IsInteractable => _isInteractable;

        public void Interact(GameObject agent)
        {
            // Nothing responds while TimeManager reports the world frozen; without a TimeManager
            // this check is skipped.
            if (TimeManager.Instance && TimeManager.Instance.IsWorldFrozen) return;
            if (!_isInteractable || !_triggerOnInteract) return;

            ExecuteInteraction(agent);
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (TimeManager.Instance && TimeManager.Instance.IsWorldFrozen) return;
            if (!_isInteractable || !_triggerOnJump) return;
            // A jump trigger fires only for colliders that carry an AgentMovement component.
            if (!other.GetComponent<AgentMovement>()) return;

            ExecuteInteraction(other.gameObject);
        }

        protected void SetInteractable(bool state)
        {
            _isInteractable = state;
        }
    }
}
