/*
 * A readable note in the world. It holds the note text, swaps between idle and highlight sprites,
 * and can hide or show its GameObject. MarkAsRead plays an optional room-completion sequence and
 * starts an optional dialogue only on the first read, then sets hasBeenRead. NoteContent is
 * virtual, so subclasses can supply different text.
 */
using UnityEngine;
using Zenravo.Puzzles;
using Zenravo.DialogueSystem;

public class NoteItem : MonoBehaviour
{
    [Header("Note Data")]
    [TextArea(5, 10)] // Makes the text box large in the Inspector
    public string noteContent;

    [Header("Visuals")]
    [SerializeField] private Sprite _idleSprite;
    [SerializeField] private Sprite _activeSprite;

    [Header("Sequence")]
    [SerializeField] private RoomCompletionSequence _firstTimeSequence;

    [SerializeField] private DialogueSequence _dialogueOnClose;

    private SpriteRenderer _spriteRenderer;
    public bool hasBeenRead { get; protected set; } = false;

    // Object can open every time by default
    public virtual string NoteContent => noteContent;

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();

        if (_idleSprite != null)
        {
            _spriteRenderer.sprite = _idleSprite;
        }
    }
    
    // changes sprite to highlight if its in actice state
    public void SetHighlight(bool isHighlighted)
    {
        // Either sprite may be unassigned. A missing one leaves the renderer blank instead of
        // falling back to the other.
        _spriteRenderer.sprite = isHighlighted ? _activeSprite : _idleSprite;
    }

    public void HideNoteObject()
    {
        gameObject.SetActive(false);
    }

    public void ShowNoteObject()
    {
        gameObject.SetActive(true);
    }

        public virtual void MarkAsRead()
    {
        // Optional one-time puzzle/complete sequence
        if (!hasBeenRead && _firstTimeSequence != null)
        {
            _firstTimeSequence.PlaySequence();
        }

        // Optional one-time dialogue
        if (!hasBeenRead && _dialogueOnClose != null)
        {
            // DialogueRunner.Instance must exist whenever _dialogueOnClose is assigned, because it
            // is not null-checked here.
            DialogueRunner.Instance.StartSequence(_dialogueOnClose);
        }

        hasBeenRead = true;
    }
}
