using UnityEngine;
using Zenravo.Puzzles;
using Zenravo.DialogueSystem;

public class ProgressiveStoryNote : NoteItem
{
    /// <summary>
    /// -1 means no story index captured yet.
    /// </summary>
    private int _lockedIndex = -1;

    public override string NoteContent
    {
        get
        {
            EnsureIndexIsLocked();
            return GameManager.Instance.GetStoryTextByIndex(_lockedIndex);
        }
    }

    /// <summary>
    /// The story index is captured the first time the note is read or marked, so later story
    /// progress does not change this note's text.
    /// </summary>
    private void EnsureIndexIsLocked()
    {
        if (_lockedIndex == -1)
        {
            _lockedIndex = GameManager.Instance.GetCurrentStoryIndex();
        }
    }

    public override void MarkAsRead()
    {
        EnsureIndexIsLocked();
        
        if (!hasBeenRead)
        {
            DialogueSequence dialogueToPlay = GameManager.Instance.GetDialogueByIndex(_lockedIndex);
            
            // If the target index has a dialogue attached, play it!
            if (dialogueToPlay != null && DialogueRunner.Instance != null)
            {
                // Play the dialogue, associated with this note GameObject
                DialogueRunner.Instance.StartSequence(dialogueToPlay, gameObject);
            }
        }
        
        // After this, later calls never replay the dialogue, even if the locked index has other
        // content.
        hasBeenRead = true; // Note: This marks THIS note as read, not the target text.
    }
}
