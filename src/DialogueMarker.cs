using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Timeline marker that plays the dialogue of the assigned dialogue zone.
/// </summary>
public class DialogueMarker : Marker, INotification
{
    public ExposedReference<GameObject> dialogueZone;
    /// <summary>
    /// Every access builds a new PropertyName from the same string, so all dialogue markers share
    /// one id.
    /// </summary>
    public PropertyName id => new("DialogueMarker");
}
