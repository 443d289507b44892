/*
 * Extends the shared agent interaction with notes and carried items for the player. Each frame it
 * highlights the nearest note on the interactable layer. An interact press closes an open note, or
 * scans nearby colliders and acts on the first that fits: opening a note, picking up or using an
 * item, or pressing an interactable. When nothing fits, it falls back to the base interaction. One
 * item is carried at a time; it is hidden while carried and dropped in front of the player when
 * replaced.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Items;
using UnityEngine.Timeline;

namespace Zenravo.Player
{
    public class PlayerInteraction : AgentInteraction
    {
        [Header("Player Specifics")]
        [SerializeField] private float _pickupRadius = 1f;

        // Áî®Êñº HUD Êà™ÂúñÁöÑÊö´Â≠òÂ±ÄÈÉ®ËÆäÊï∏
        private CollectibleItem _collectedItem;
        public CollectibleItem CollectedItem => _collectedItem;
        public bool IsReadingNote => _isReadingNote;

        private NoteItem _currentNote;
        private NoteItem _openNote;
        /// <summary>
        /// Set by OpenNote and cleared by CloseNote; PlayerInputHandler reads it to lock movement,
        /// jump and cloning.
        /// </summary>
        private bool _isReadingNote = false;

        /// <summary>
        /// Reads the inherited _heldCable field.
        /// </summary>
        public bool IsHoldingCable => _heldCable != null;

        protected override void Awake()
        {
            base.Awake();
            if (ReferenceManager.Instance) ReferenceManager.Instance.RegisterPlayer(this);
        }

        /// <summary>
        /// The note scan runs every frame, even while a note is open.
        /// </summary>
        private void Update() => ScanForNoteHighlight();

        public override void TryInteract()
        {
            // While a note is open, interact only closes it and starts no new scan.
            if (_isReadingNote)
            {
                CloseNote(_openNote);
            }
            else
            {
                // 1. Ë®àÁÆóÊÄªÊéÉÊèèÂçäÂæëÂõ∫ÂÆöÁÇ∫ÂÖ©ËÄÖ‰∏≠ÈÅ†ÁöÑÁØÑÂúç
                float maxScanRadius = Mathf.Max(_pickupRadius, _buttonRadius);
                // The scan uses the larger radius, and each candidate then checks its own limit
                // against the distance to its transform. Example: pickup radius 1 and button
                // radius 1.5 give a scan of 1.5, so a note at 1.2 is found but skipped.
                Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, maxScanRadius, _interactableLayer);

                // ËøΩËπ§Ê¥ªÂãïÊ©üÈóúÊòØÂê¶Ëß∏ÁôºÊàêÂäü
                bool hasInteractedSomething = false;

                // Colliders are handled in the order OverlapCircleAll returns them, not by
                // distance, and the first match ends the loop.
                foreach (Collider2D col in hitColliders)
                {
                    float dist = Vector2.Distance(transform.position, col.transform.position);
                    // A. ËôïÁêÜÁ≠ÜË®òÈõÜÊà∞ÁØÑÂúç
                    NoteItem note = col.GetComponent<NoteItem>();
                    if (note)
                    {
                        if (dist <= _pickupRadius)
                        {
                            OpenNote(note);
                            hasInteractedSomething = true;
                            break;
                        }
                    }
                    else
                    {
                        // B. ËôïÁêÜÂØ¶È´îÈÅìÂÖ∑ÈõÜÊà∞ÁØÑÂúç
                        CollectibleItem item = col.GetComponent<CollectibleItem>();
                        if (item)
                        {
                            if (dist <= _pickupRadius)
                            {
                                // An item that also implements IInteractable and reports itself
                                // interactable is used in place rather than picked up.
                                IInteractable barrier = item.GetComponent<IInteractable>();
                                if (barrier != null && barrier.IsInteractable)
                                {
                                    barrier.Interact(this.gameObject);
                                    hasInteractedSomething = true;
                                    break;
                                }

                                // Á¥îÁ≤πÁöÑÈÅìÂÖ∑ÊãæÂèñÈÇèËºØ
                                PickupItem(item);
                                hasInteractedSomething = true;
                                break;
                            }
                        }
                        else
                        {
                            // C. ËôïÁêÜÁî±Á´ôÁ´ãÊåâÈàïÈ°ûÈõÜÊà∞ÁØÑÂúç
                            IInteractable interactable = col.GetComponent<IInteractable>();
                            if (interactable != null && interactable.IsInteractable)
                            {
                                if (dist <= _buttonRadius)
                                {
                                    interactable.Interact(this.gameObject);
                                    hasInteractedSomething = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // 2. Â¶ÇÊûú‰ª•‰∏äÂ•ΩÊÉ≥ÈÉΩÊ≤íÊäìÂà∞ÔºåÊâçÂõûÈÄÄÂ∞ãÊâæÊúâÊ≤íÊúâ‰∫∫Âú®ÊâãÂÆàÊñπÂ∫ß
                if (!hasInteractedSomething)
                {
                    // Reached only when no note, item or interactable in range was acted on.
                    base.TryInteract();
                }
            }
        }

        // --- ÈÅìÂÖ∑ÊãæÂèñÈÇèËºØ ---
        public void PickupItem(CollectibleItem newItem)
        {
            // Only one item is carried; taking a new one first drops the old one.
            if (_collectedItem) DropCurrentItem(); // ‰∏ÄÊ¨°Âè™ËÉΩÊèÄÂ∏∂‰∏ÄÂÄãÈÅìÂÖ∑ÔºåÊèÄÊñ∞ÁöÑÊúÉÂÖàÊääËàäÁöÑÂêêÂá∫‰æÜ

            _collectedItem = newItem;
            UIManager.Instance.UpdateCollectedItemText(newItem.itemName);
            // The carried item stays in the scene but inactive until DropCurrentItem reactivates
            // it.
            newItem.gameObject.SetActive(false);
        }

        private void DropCurrentItem()
        {
            if (!_collectedItem) return;

            // Drops one unit ahead along the facing given by the sign of x scale; for example, x
            // scale -1 places it at the player's position minus (1, 0, 0).
            float direction = Mathf.Sign(transform.localScale.x);
            Vector3 dropPos = transform.position + Vector3.right * (direction * 1f);

            _collectedItem.transform.position = dropPos;
            _collectedItem.gameObject.SetActive(true);
            _collectedItem = null;
            UIManager.Instance.UpdateCollectedItemText("");
        }

        // --- Á≠ÜË®òÈÇèËºØ ---

        public void OpenNote(NoteItem note)
        {
            _isReadingNote = true;
            _openNote = note;

            // ÁÖßÁâáÁ≠ÜË®ò
            if (note.GetType() == typeof(PhotoNoteItem))
            {
                // A photo note calls ShowNotePanel with its image, and the text call below follows
                // it.
                PhotoNoteItem photoNote = (PhotoNoteItem)note;
                UIManager.Instance.ShowNotePanel(photoNote.image);
            }

            UIManager.Instance.ShowNotePanel(note.NoteContent);
        }

        private void CloseNote(NoteItem note)
        {
            _isReadingNote = false;
            UIManager.Instance.HideNotePanel();

            // A note counts as read only once it is closed.
            if (note) note.MarkAsRead();
        }

        // --- ÊúÄÈÇäÁ∑£Á©∫Êé°Ëá™ÂãïÂÅµÊ∏¨Ê®ôÁ±§ ---

        private void ScanForNoteHighlight()
        {
            // A. ÊéÉÊèèÂçÄÂüüÂÖ§ÂÆπÂüü
            float maxScanRadius = Mathf.Max(_pickupRadius, _buttonRadius);
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, maxScanRadius, _interactableLayer);

            NoteItem closestNote = null;
            float minDistance = float.MaxValue;

            foreach (var col in hitColliders)
            {
                NoteItem note = col.GetComponent<NoteItem>();
                if (note)
                {
                    float dist = Vector2.Distance(transform.position, col.transform.position);
                    // The strict comparison keeps the first of two equally near notes.
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        closestNote = note;
                    }
                }
            }

            // B. ÁãÄÊÖãÂàáÊèõ
            if (closestNote != _currentNote)
            {
                // ÈóúÈñâËàäÁöÑ
                if (_currentNote != null)
                {
                    _currentNote.SetHighlight(false);
                }

                // Highlights change only when the nearest note changes, so SetHighlight is not
                // called every frame.
                _currentNote = closestNote;

                if (_currentNote != null)
                {
                    _currentNote.SetHighlight(true);
                }
            }
        }

    }
}
