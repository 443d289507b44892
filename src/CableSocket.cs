/*
 * Holds at most one CableVerlet cable, which it grabs when that cable's collider enters this
 * socket's trigger. Attaching flags the cable and plays an optional insert sound. It then makes
 * the cable's Rigidbody2D Static at the socket's position, turns off the trigger and shows the
 * socket sprite. DetachCable always restores the sprite and collider state. If a cable is held, it
 * also makes the cable Dynamic with zero velocity and clears the reference. Awake must run before
 * AttachCable, because attaching reads the socket's own Rigidbody2D.
 */
using UnityEngine;
using Zenravo.Core.Events;
using Zenravo.Audio;


public class CableSocket : MonoBehaviour
{
    [Header("State")]
    // we will track the cable that is attached to this socket
    private CableVerlet _attachedCable;
    private Rigidbody2D _socketRb;

    [Header("Audio")]
    [SerializeField] private AudioEventChannel _audioChannel;
    [SerializeField] private AudioConfigSO _insertSound;

    public bool IsAttached => _attachedCable != null;

    private void Awake()
    {
        _socketRb = GetComponent<Rigidbody2D>();
    }

    // won't attach if the cable is 'replaying', this allows only fresh state cables to be attached
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (IsAttached) return;

        CableVerlet cable = other.GetComponent<CableVerlet>();
        
        if (cable != null)
        {
            if (cable.IsReplaying == true) 
            {
                return;
            }
            // A cable already flagged as attached is refused, so one cable can't be held by two
            // sockets at once.
            if (cable.IsAttached == true) 
            {
                return;
            }

            AttachCable(cable);
        }
    }

    public void AttachCable(CableVerlet cable)
    {
        _attachedCable = cable;
        _attachedCable.IsAttached = true;

        if (_audioChannel && _insertSound)
        {
            _audioChannel.PlayOneShotRaise(_insertSound, transform.position);
        }

        Rigidbody2D cableRb = _attachedCable.GetComponent<Rigidbody2D>();
        cableRb.bodyType = RigidbodyType2D.Static;
        cableRb.position = _socketRb.position; // Teleport to socket


        GetComponent<Collider2D>().enabled = false;
        GetComponent<SpriteRenderer>().enabled = true;

    }

    public void DetachCable()
    {

        // The visual and collider reset runs even when nothing is held, so calling this on an
        // empty socket re-arms it.
        GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<Collider2D>().enabled = true;

        if (_attachedCable == null) 
        {
            return;
        }

        _attachedCable.IsAttached = false;

        if (_attachedCable.TryGetComponent(out Rigidbody2D cableRb))
        {
            cableRb.bodyType = RigidbodyType2D.Dynamic;
            cableRb.linearVelocity = Vector2.zero;

        }

        _attachedCable = null;
    }
}
