/*
 * Contract for objects an agent GameObject can interact with, plus an availability flag.
 */
using UnityEngine;

namespace Zenravo.Core
{
    public interface IInteractable
    {
        void Interact(GameObject agent);
        bool IsInteractable { get; }
    }
}
