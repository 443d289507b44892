using Zenravo.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;

public class DialogueReceiver : MonoBehaviour, INotificationReceiver
{
    /// <summary>
    /// Runs for markers on tracks bound to this object; each notification matches at most one
    /// branch.
    /// </summary>
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        // 1. Dialogue marker: hide the tutorial text and play the zone's dialogue
        if (notification is DialogueMarker marker)
        {
            var graph = origin.GetGraph();
            // Resolves through the director's exposed references and gives null when nothing is
            // bound.
            var zone = marker.dialogueZone.Resolve(graph.GetResolver());
            if (zone != null)
            {
                // Hide tutorial so the story dialogue has space
                if (DialogueUIController.Instance != null)
                    DialogueUIController.Instance.SetTutorialVisibility(false);

                // The tutorial stays hidden even if the zone has no DialogueTrigger.
                var trigger = zone.GetComponent<DialogueTrigger>();
                if (trigger != null) trigger.PlayDialogue();
            }
            else
            {
                Debug.LogWarning("DialogueMarker hit, but no Dialogue Zone was assigned in the Timeline!");
            }
        }

        // 2. Hide marker: close the dialogue
        if (notification is HideDialogueMarker hideMarker)
            if (DialogueUIController.Instance != null)
                DialogueUIController.Instance.Hide();
    }
}
