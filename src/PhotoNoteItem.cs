/*
 * Adds a sprite image to NoteItem, assigned in the Inspector.
 */
using UnityEngine;

public class PhotoNoteItem : NoteItem
{
    [Header("Photo")]
    public Sprite image;
}
