/*
 * An interactable that hands its assigned dialogue sequence, together with its own GameObject, to
 * the shared DialogueRunner when the player interacts. It shows a talk prompt only when the
 * sequence holds lines.
 */
using UnityEngine;
using Zenravo.DialogueSystem;
using Zenravo.Core;

namespace NPC_Interactions {
    public class DialogueTrigger_Old : MonoBehaviour, IInteractable {

        [SerializeField] private DialogueSequence dialogue;

        [Tooltip("Optional: A specific transform to position the interaction prompt. If null, the prompt will appear above the object's root.")]
        [SerializeField] private Transform customPromptPosition;
        /// <summary>
        /// Returns the assigned transform as is, so this is null when none is set.
        /// </summary>
        public Transform PromptTransform => customPromptPosition;

        // This is how the player "talks" to them
        public void OnInteract() {
            // We tell the central "stage manager" to start the scene
            DialogueRunner.Instance.StartSequence(dialogue, gameObject);
        }

        public string GetInteractionPrompt() {
            // An unassigned sequence, a null line list or zero lines gives an empty prompt;
            // otherwise the prompt uses a rich-text tag to colour E yellow.
            if (!dialogue || dialogue.lines == null || dialogue.lines.Count == 0) {
                return "";
            }
            return "Press <color=yellow>E</color> to talk";
        }

        public Transform GetTransform() {
            return this.transform;
        }

        public void Interact(GameObject agent)
        {
        }

        public bool IsInteractable { get; }
    }
}
