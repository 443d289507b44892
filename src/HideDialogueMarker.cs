/*
 * Data-free Timeline marker; when received, the dialogue receiver closes the open dialogue.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Hides Dialogue
/// </summary>
public class HideDialogueMarker : Marker, INotification
{
    public PropertyName id => new("HideDialogue");
}
