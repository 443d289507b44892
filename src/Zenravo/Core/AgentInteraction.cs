/*
 * Lets an agent drag boxes, carry cables and use interactables. TryInteract picks a target by
 * priority: a forward raycast first, then the nearest cable in a radius, then the first usable
 * interactable nearby. A box is held through the FixedJoint2D while the agent's mass is raised,
 * and it is dropped in FixedUpdate once either the agent or the box leaves the ground. A cable has
 * its physics switched off and is moved to the grab point every LateUpdate. StopInteract releases
 * whichever kind is held, and replay code uses ForceGrabCable and ForceRelease with cable IDs.
 */
using UnityEngine;

namespace Zenravo.Core
{

    [RequireComponent(typeof(FixedJoint2D))]
    public abstract class AgentInteraction : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] protected Rigidbody2D _rb;

        [Header("Base Interaction Settings")]
        [SerializeField] protected Transform _grabPoint;

        [Header("Layers")]
        [SerializeField] protected LayerMask _pushableLayer;
        [SerializeField] protected LayerMask _groundLayer;
        [SerializeField] protected LayerMask _interactableLayer;
        
        private LayerMask _cableLayer;

        [Header("Strict Settings (Boxes)")]
        [SerializeField] protected float _grabDistance = 0.5f; 

        [Header("Forgiving Settings (Cables)")]
        [SerializeField] protected float _cableGrabRadius = 1.2f; 
        [SerializeField] protected float _buttonRadius = 0.8f; 

        // --- STATE ---
        protected FixedJoint2D _joint;
        protected Rigidbody2D _attachedObject;
        protected Collider2D _attachedCollider;
        protected AgentMovement _movement;
        protected bool _isDragging = false;
        protected CableVerlet _heldCable = null;
        public bool IsReplayAgent { get; set; } = false;
        public string CurrentHeldID { get; private set; }

        protected virtual void Awake()
        {
            _joint = GetComponent<FixedJoint2D>();
            _joint.enabled = false;
            _movement = GetComponent<AgentMovement>();
            
            if (!_rb) _rb = GetComponent<Rigidbody2D>();
            
            // Bit for the layer named "Cable". It is added to the pushable mask for the raycast
            // and used alone for the cable overlap.
            _cableLayer = 1 << LayerMask.NameToLayer("Cable");
        }

        /// <summary>
        /// Releasing here means a destroyed agent does not leave a cable unsimulated.
        /// </summary>
        protected virtual void OnDestroy()
        {
            StopInteract();
        }

        /// <summary>
        /// Returns early if that cable is already held, and otherwise releases whatever is held. If
        /// the ID is not in ActiveCables or has no Rigidbody2D, the agent ends up holding nothing.
        /// </summary>
        public void ForceGrabCable(string cableID)
        {
            if (string.IsNullOrEmpty(cableID)) return;
    
            if (_heldCable != null && _heldCable.ID == cableID) return;
            
            StopInteract();

            if (CableVerlet.ActiveCables.TryGetValue(cableID, out var cable))
            {
                if (cable.TryGetComponent<Rigidbody2D>(out var rb))
                {
                    rb.transform.position = _grabPoint.position;
                    GrabCable(rb);
                }
            }
        }
        
        public void ForceRelease() => StopInteract();

        protected virtual void FixedUpdate()
        {
            if (!_isDragging || !_attachedObject) return;

            // A held cable only gets light damping. The ground checks below apply to boxes alone.
            if (_heldCable != null)
            {
                _attachedObject.linearDamping = 2f; 
                return; 
            }

            // The box drops as soon as the agent is airborne or the box has nothing beneath it, so
            // it cannot be carried through the air.
            if (_movement && !_movement.IsGrounded) 
            { 
                StopInteract(); 
                return; 
            }
            
            if (!IsBoxGrounded()) 
            { 
                StopInteract(); 
                return; 
            }
            
            _attachedObject.linearDamping = 10f;
        }
        protected virtual void LateUpdate()
        {
            if (_isDragging && _heldCable != null)
            {
                // The cable's body is unsimulated, so this runs after Update and sets where it
                // sits for the frame.
                _heldCable.transform.position = _grabPoint.position;
            }
        }

        /// <summary>
        /// Does nothing while the agent is airborne, and a press while dragging releases. Facing
        /// comes from localScale.x, which AgentMovement sets to +1 or -1.
        /// </summary>
        public virtual void TryInteract()
        {
            if (_movement && !_movement.IsGrounded) return;
            if (_isDragging) { StopInteract(); return; }

            Vector2 dir = Vector2.right * transform.localScale.x;
            RaycastHit2D hit = Physics2D.Raycast(_grabPoint.position, dir, _grabDistance, _pushableLayer | _cableLayer);
            
            if (hit && hit.collider.attachedRigidbody)
            {
                // A hit counts as a cable if a CableVerlet sits on it or a parent. Any other hit
                // with a rigidbody is grabbed as a box.
                if (hit.collider.GetComponentInParent<CableVerlet>()) GrabCable(hit.collider.attachedRigidbody);
                else GrabBox(hit.collider.attachedRigidbody);
                return;
            }

            Collider2D[] hits = Physics2D.OverlapCircleAll(_grabPoint.position, _cableGrabRadius, _cableLayer);
            CableVerlet bestCable = null;
            Rigidbody2D bestRb = null;
            float minDist = float.MaxValue;

            foreach (var col in hits)
            {
                var cable = col.GetComponentInParent<CableVerlet>();
                if (cable && col.attachedRigidbody)
                {
                    float dist = Vector2.Distance(_grabPoint.position, col.transform.position);
                    // The collider whose transform is closest to the grab point wins.
                    if (dist < minDist) { minDist = dist; bestCable = cable; bestRb = col.attachedRigidbody; }
                }
            }

            if (bestCable && bestRb)
            {
                GrabCable(bestRb);
                return;
            }
            
            Collider2D[] actHits = Physics2D.OverlapCircleAll(transform.position, _buttonRadius, _interactableLayer);
            foreach (var col in actHits)
            {
                IInteractable act = col.GetComponent<IInteractable>();
                // Only the first interactable that reports IsInteractable is used.
                if (act != null && act.IsInteractable)
                {
                    act.Interact(gameObject);
                    return;
                }
            }
        }

        public virtual void StopInteract()
        {
            if (!_isDragging) return;
            if (_heldCable != null) ReleaseCable(); else ReleaseBox();
        }
        
        protected void GrabCable(Rigidbody2D targetRb)
        {
            _heldCable = targetRb.GetComponentInParent<CableVerlet>();
            // Does nothing if the body has no CableVerlet above it.
            if (!_heldCable) return;

            CurrentHeldID = _heldCable.ID;

            _isDragging = true;
            _attachedObject = targetRb;
            _attachedCollider = _attachedObject.GetComponent<Collider2D>();
            _heldCable.IsGrabbed = true;
            _attachedObject.simulated = false;
            
            // The movement drag flag stays off, so carrying a cable keeps normal speed and lets
            // the agent turn.
            if (_movement) _movement.SetIsDragging(false); 
        }

        protected void ReleaseCable()
        {
            if (_heldCable != null) _heldCable.IsGrabbed = false;
            CurrentHeldID = null;
            if (_attachedObject != null)
            {
                _attachedObject.simulated = true;
                // The released cable takes the agent's velocity and keeps its motion.
                _attachedObject.linearVelocity = _rb.linearVelocity; 
            }
            _isDragging = false; 
            _attachedObject = null;
            _attachedCollider = null;
            _heldCable = null;
        }

        protected void GrabBox(Rigidbody2D targetRb)
        {
            _isDragging = true;
            _attachedObject = targetRb;
            _attachedCollider = _attachedObject.GetComponent<Collider2D>();

            // Mass rises to 50 while dragging and ReleaseBox sets it back to 1. AgentMovement
            // scales its impulse by mass, so the agent's own speed change holds.
            if (_movement) { _movement.SetIsDragging(true); _rb.mass = 50f; }
            _joint.connectedBody = _attachedObject;
            _joint.enabled = true;
        }

        protected void ReleaseBox()
        {
            _joint.enabled = false;
            _joint.connectedBody = null;
            if (_attachedObject != null) 
            { 
                // Clears the damping that FixedUpdate set while dragging.
                _attachedObject.linearDamping = 0f; 
                _attachedObject = null; 
                _attachedCollider = null; 
            }

            if (_movement) { _movement.SetIsDragging(false); _rb.mass = 1f; }
            _isDragging = false;
        }

        /// <summary>
        /// Casts a thin box, 90% of the held box's width and 0.1 tall, down from its centre over
        /// half its height plus 0.1. For a 1 by 1 box this reaches 0.1 below its bottom. Hits on
        /// the box itself and on triggers are ignored.
        /// </summary>
        private bool IsBoxGrounded()
        {
            if (!_attachedCollider) return false;

            Vector2 center = _attachedCollider.bounds.center;
            Vector2 size = _attachedCollider.bounds.size;
            Vector2 box = new Vector2(size.x * 0.9f, 0.1f);
            float dist = (size.y * 0.5f) + 0.1f;

            RaycastHit2D[] hits = Physics2D.BoxCastAll(center, box, 0f, Vector2.down, dist, _groundLayer);
            foreach (var h in hits) 
            {
                if (h.collider.gameObject != _attachedObject.gameObject && !h.collider.isTrigger) return true;
            }
            return false;
        }
        private void OnDrawGizmos()
        {
            if (_grabPoint != null)
            {
                Gizmos.color = Color.yellow; 
                Gizmos.DrawLine(_grabPoint.position, _grabPoint.position + Vector3.right * transform.localScale.x * _grabDistance);
                
                Gizmos.color = new Color(0,1,1,0.3f); 
                Gizmos.DrawWireSphere(_grabPoint.position, _cableGrabRadius);
            }
        }
    }
}
