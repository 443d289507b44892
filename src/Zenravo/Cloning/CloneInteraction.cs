/*
 * Clone version of interaction. It first uses any interactable in range, and falls back to the
 * base push behaviour only when the clone is allowed to push objects.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.Audio;
using Zenravo.Puzzles;

namespace Zenravo.Cloning
{
    public class CloneInteraction : AgentInteraction
    {
        [Header("Clone Capabilities")]
        [SerializeField] private bool _canPushObjects = false;

        public bool IsHoldingCable => _heldCable != null;

        public override void TryInteract()
        {
            var hits = Physics2D.OverlapCircleAll(transform.position, _buttonRadius, _interactableLayer);
            
            foreach (var hit in hits)
            {
                var interactable = hit.GetComponent<IInteractable>();
                // Only the first hit that has an interactable component and is currently
                // interactable is used, in the order the overlap returns them.
                if (interactable != null && interactable.IsInteractable)
                {
                    interactable.Interact(gameObject);
                    return;
                }
            }

            if (_canPushObjects) base.TryInteract();
        }
    }
}
