using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// Verlet rope. Segment 0 is pinned to the anchor, or to this transform when there is no anchor.
/// While grabbed or attached the last segment follows the Rigidbody2D; otherwise the body follows
/// the last segment.
/// </summary>
public class CableVerlet : MonoBehaviour
{
    [SerializeField] private string _id; // Keep field for serialization

    /// <summary>
    /// A GUID is created on first read if empty. It is the key in ActiveCables, so it must not
    /// change while the cable is enabled.
    /// </summary>
    public string ID
    {
        get
        {
            if (string.IsNullOrEmpty(_id)) _id = System.Guid.NewGuid().ToString();
            return _id;
        }
    }

    [Header("Cable Settings")]
    [SerializeField] private int _numberOfCableSegments = 50;
    [SerializeField] private float _cableSegmentLength = 0.225f;

    [Header("Physics")]
    [SerializeField] private Vector2 _gravity = new Vector2(0, -2f);
    [SerializeField] private float _damping = 0.98f;
    [SerializeField] private float _collisionRadius = 0.1f;
    [SerializeField] private float _bounceFactor = 0.1f;

    [Header("Constraints")]
    [SerializeField] private int _numberOfConstraintIterations = 10;

    [Header("Anchors")]
    [SerializeField] private Transform _anchorTransform;
    [SerializeField] private LayerMask _collisionMask;
    [SerializeField] private LayerMask _ignoreLayers;

    [Header("Optimizations")]
    [SerializeField] private int _collisionSegmentInterval = 2; // Run collision detection every N iterations

    [Header("External Visuals")]
    [SerializeField] private GameObject _cableEndsContainer;

    [Header("Audio")]
    [SerializeField] private EventReference _zapSound;
    private EventInstance _zapInstance;

    private LineRenderer _lineRenderer;
    private Rigidbody2D _rb;
    private Collider2D _col;

    private LayerMask _originalCollisionMask;
    private Vector3 _cableStartPoint;
    private List<CableSegment> _cableSegments = new List<CableSegment>();

    public bool IsGrabbed { get; set; }
    public bool IsAttached { get; set; }
    public bool IsReplaying { get; set; } // Flag to indicate cable is in time-rewind state
    public Vector3 SpawnPosition { get; private set; }

    public Transform AnchorTransform => _anchorTransform;

    private void Awake()
    {
        // Ensure ID is generated if missing (e.g., prefab placed without inspector init)
        if (string.IsNullOrEmpty(_id)) _id = System.Guid.NewGuid().ToString();

        _lineRenderer = GetComponent<LineRenderer>();
        _rb = GetComponent<Rigidbody2D>();
        _col = GetComponent<Collider2D>();

        // DrawCable builds an array of exactly this many points, so the segment list must never
        // grow past _numberOfCableSegments.
        _lineRenderer.positionCount = _numberOfCableSegments;
        _originalCollisionMask = _collisionMask;

        SpawnPosition = transform.position;

        _cableStartPoint = _anchorTransform != null ? _anchorTransform.position : transform.position;

        // The chain starts hanging straight down, one segment length apart. With 50 segments of
        // 0.225 there are 49 gaps, spanning 11.025 units.
        for (int i = 0; i < _numberOfCableSegments; i++)
        {
            _cableSegments.Add(new CableSegment(_cableStartPoint));
            _cableStartPoint.y -= _cableSegmentLength;
        }
    }

    private void OnEnable()
    {
        // The guard stops Add from throwing on a duplicate ID; the cable registered first keeps
        // the entry.
        if (!ActiveCables.ContainsKey(ID))
            ActiveCables.Add(ID, this);
    }

    private void OnDisable()
    {
        if (ActiveCables.TryGetValue(ID, out var registered) && registered == this)
            ActiveCables.Remove(ID);

        // Ensure the cable properly resets state when removed from registry
        // Otherwise resetting it later (on sibling) might fail to find it or leave it stuck
        IsGrabbed = false;
        IsAttached = false;

        StopZapSound();
    }

    private void OnDestroy()
    {
        StopZapSound();
    }

    private bool _isResetting; // Flag to prevent multiple triggers during reset

    private void Update()
    {
        DrawCable();
    }

    private void FixedUpdate()
    {
        // Runs once while the reset flag is still set, so the body starts from rest with its
        // collider back on.
        if (_isResetting)
        {
            // Re-enable physics after reset frame
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
            _isResetting = false;
            _col.enabled = true;
            // Only become dynamic if we're not actually being held or attached right now
            if (!IsGrabbed && !IsAttached)
                _rb.bodyType = RigidbodyType2D.Dynamic;
        }

        if (IsGrabbed || IsAttached)
        {
            // Clear the ignore bits from the mask while grabbed or attached
            _collisionMask = _originalCollisionMask & ~_ignoreLayers;
            // A new segment has oldPosition equal to currentPosition, so the snapped tip carries
            // no Verlet velocity.
            _cableSegments[_numberOfCableSegments - 1] = new CableSegment(_rb.position);
        }
        else
        {
            _collisionMask = _originalCollisionMask;
        }

        UpdateVisualsState();
        UpdateAudioState();

        SimulateCable();

        // Core Verlet Loop: Constraints -> Collisions -> Constraints
        for (int i = 0; i < _numberOfConstraintIterations; i++)
        {
            ApplyConstraints();

            // Skip collision detection during replay since segments are repositioned to dummy points anyway
            if (!(IsReplaying && IsAttached) && (i % _collisionSegmentInterval == 0))
            {
                HandleCollisions();
            }
        }
    }

    private void LateUpdate()
    {
        if (_cableSegments == null || _cableSegments.Count == 0) return;

        // This runs after the physics step, so a free-hanging body is placed on the solved tip.
        if (!IsAttached && !IsGrabbed)
        {
            // Drive RB to follow the cable tip after constraints/collisions are processed
            Vector2 tipPos = _cableSegments[_numberOfCableSegments - 1].currentPosition;
            // Ensure we are actually free hanging before moving
            transform.position = tipPos;
        }

        // Ensure the visual quad (CircleCollider2D) matches the cable tip
        // The cable tip might have moved due to constraints even if RB didn't sync yet,
        // or we just want the quad to mask the rendered tip closely.
        if (_col is CircleCollider2D circleCol)
        {
            circleCol.offset = Vector2.zero;
            circleCol.radius = _collisionRadius;
        }
    }

    private void DrawCable()
    {
        Vector3[] drawCablePositions = new Vector3[_numberOfCableSegments];

        // Assuming we always have exactly _numberOfCableSegments in the list now.
        for (int i = 0; i < _cableSegments.Count; i++)
            drawCablePositions[i] = _cableSegments[i].currentPosition;
        _lineRenderer.SetPositions(drawCablePositions);
    }

    private void SimulateCable()
    {
        for (int i = 0; i < _cableSegments.Count; i++)
        {
            CableSegment segment = _cableSegments[i];
            // Velocity is implicit: current minus old position. Damping 0.98 removes 2% per step,
            // and the clamp caps movement at 0.5 units per step.
            Vector2 velocity = segment.currentPosition - segment.oldPosition;

            velocity *= _damping;
            velocity = Vector3.ClampMagnitude(velocity, 0.5f);

            segment.oldPosition = segment.currentPosition;
            segment.currentPosition += velocity;
            // Gravity is added as g·dt per step. For example, (0, -2) at dt 0.02 adds -0.04 on y
            // every step.
            segment.currentPosition += _gravity * Time.fixedDeltaTime;

            _cableSegments[i] = segment;
        }
    }

    private void ApplyConstraints()
    {
        // 1. Enforce Start Point (Anchor)
        _cableSegments[0] = new CableSegment(_anchorTransform ? _anchorTransform.position : transform.position);

        // 2. Enforce End Point (Grabbed/Attached)
        if (IsAttached || IsGrabbed || _isResetting)
        {
            _cableSegments[_numberOfCableSegments - 1] = new CableSegment(_rb.position);
        }
        else if (_rb.bodyType == RigidbodyType2D.Dynamic)
        {
            // When physics (gravity) takes it over, force the RB to start the move
            _rb.MovePosition(_cableSegments[_numberOfCableSegments - 1].currentPosition);
        }

        // 3. Segment Distance Constraints
        for (int i = 0; i < _numberOfCableSegments - 1; i++)
        {
            CableSegment first = _cableSegments[i];
            CableSegment second = _cableSegments[i + 1];

            float currentDist = (first.currentPosition - second.currentPosition).magnitude;
            // Delta is positive when stretched, so the correction pulls the points together. For
            // example, distance 0.3 with length 0.225 gives delta 0.075, so each point moves
            // 0.0375. Coincident points normalize to zero and are left unchanged.
            float delta = currentDist - _cableSegmentLength;
            Vector2 direction = (first.currentPosition - second.currentPosition).normalized;
            Vector2 correction = direction * delta;

            // If this is the first segment connected to an anchor (index 0), the anchor end is locked
            // so the second point must eat the full correction. Otherwise, split the correction evenly.
            if (i == 0)
            {
                // Point 0 is pinned, so the neighbour takes the whole correction.
                second.currentPosition += correction;
            }
            else
            {
                first.currentPosition -= correction * 0.5f;
                second.currentPosition += correction * 0.5f;
            }

            _cableSegments[i] = first;
            _cableSegments[i + 1] = second;
        }
    }

    private void HandleCollisions()
    {
        // Index 0 is skipped because the anchor overrides it anyway.
        for (int i = 1; i < _cableSegments.Count; i++) // SKIP the first segment (index 0)
        {
            CableSegment cableSegment = _cableSegments[i];

            // Velocity is read before the push-out, so the push-out itself does not add speed.
            Vector2 velocity = cableSegment.currentPosition - cableSegment.oldPosition;

            Collider2D[] overlaps = Physics2D.OverlapCircleAll(cableSegment.currentPosition, _collisionRadius, _collisionMask);
            foreach (var overlap in overlaps)
            {
                // Get closest point on the collider to the segment
                Vector2 closestPoint = overlap.ClosestPoint(cableSegment.currentPosition);
                float dist = Vector2.Distance(cableSegment.currentPosition, closestPoint);

                if (dist < _collisionRadius)
                {
                    Vector2 normal = (cableSegment.currentPosition - closestPoint).normalized;
                    // A centre inside the collider gives a closest point of itself, which makes
                    // the normal zero. In that case it pushes away from the collider's transform
                    // instead.
                    if (normal == Vector2.zero) normal = (cableSegment.currentPosition - (Vector2)overlap.transform.position).normalized; // Fallback

                    // Position Correction: Push out to the surface
                    float depth = _collisionRadius - dist;
                    cableSegment.currentPosition += normal * depth;

                    // Reflect in world space
                    velocity = Vector2.Reflect(velocity, normal) * _bounceFactor;
                }
            }

            // Re-apply reflected velocity to oldPosition
            cableSegment.oldPosition = cableSegment.currentPosition - velocity;
            _cableSegments[i] = cableSegment;
        }
    }

    private void OnDrawGizmos()
    {
        if (_cableSegments == null || _cableSegments.Count == 0) return;

        // Draw collision spheres for debugging
        for (int i = 0; i < _cableSegments.Count; i++)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(_cableSegments[i].currentPosition, _collisionRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(_cableSegments[i].currentPosition, _cableSegments[i].oldPosition);
        }
    }

    // Resets the cable segments to match a new start position (e.g., return to sender)
    public void ResetCable(Vector2 targetPos)
    {
        // All points collapse onto targetPos with zero velocity. Physics is left Dynamic and the
        // reset flag is cleared before returning, unless the cable is grabbed or attached: then the
        // flag stays, and the next FixedUpdate hands the body back only if it was let go.
        _isResetting = true;

        // Always reset physics state regardless of grabbed/attached status
        _col.enabled = false;
        // Kinematic during placement so the solver cannot move the body mid-reset.
        _rb.bodyType = RigidbodyType2D.Kinematic; // Stop physics to ensure exact placement
        transform.position = targetPos; // Move main RB
        _rb.linearVelocity = Vector2.zero;
        _rb.angularVelocity = 0f;

        // Reset Verlet segments
        if (_cableSegments != null && _cableSegments.Count > 0)
        {
            for (int i = 0; i < _cableSegments.Count; i++)
            {
                // All points at target
                _cableSegments[i] = new CableSegment(targetPos);
            }
        }

        // Re-enable collider and hand the body back to physics
        _col.enabled = true;
        if (IsGrabbed || IsAttached) return;
        _rb.bodyType = RigidbodyType2D.Dynamic;

        _isResetting = false;
    }

    /// <summary>
    /// Gets the position of the loose tip of the cable (the end being dragged/grabbed).
    /// </summary>
    /// <returns>World position of the cable tip.</returns>
    public Vector2 GetTipPosition()
    {
        return _cableSegments[_numberOfCableSegments - 1].currentPosition;
    }

    /// <summary>
    /// Gets the direction the cable tip is pointing (from second-to-last to last segment).
    /// </summary>
    /// <returns>Normalized direction vector of the cable tip.</returns>
    public Vector2 GetTipDirection()
    {
        // Last segment position minus second-to-last segment position = direction of tip
        return (_cableSegments[_numberOfCableSegments - 1].currentPosition - _cableSegments[_numberOfCableSegments - 2].currentPosition).normalized;
    }

    /// <summary>
    /// Shows/Hides the cable end visuals (panels/sockets) based on attachment state.
    /// </summary>
    private void UpdateVisualsState()
    {
        if (_cableEndsContainer == null) return;

        // Show visuals (panels) ONLY when NOT attached
        bool shouldShowPanels = !IsAttached;

        _cableEndsContainer.SetActive(shouldShowPanels);

        // Enable/Disable the actual script logic (Socket/Panel scripts)
        // We do this to prevent logic running when panel is hidden (e.g. "Two panel" bug)
        var components = GetComponentsInChildren<CableSplitEnd>(true);
        foreach (var comp in components)
        {
            if (comp != null)
                comp.enabled = shouldShowPanels;
        }
    }

    private void UpdateAudioState()
    {
        // With no event assigned there is no audio at all.
        if (_zapSound.IsNull) return;

        if (!IsAttached)
        {
            // One instance is reused while the cable is loose, and its position follows the body
            // every step.
            if (!_zapInstance.isValid())
            {
                _zapInstance = RuntimeManager.CreateInstance(_zapSound);
                _zapInstance.start();
            }
            _zapInstance.set3DAttributes(RuntimeUtils.To3DAttributes(_rb.position));
        }
        else
        {
            StopZapSound();
        }
    }

    private void StopZapSound()
    {
        if (_zapInstance.isValid())
        {
            _zapInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _zapInstance.release();
            // Clearing the handle makes isValid false, so the next loose period creates a fresh
            // instance.
            _zapInstance.clearHandle();
        }
    }

    /// <summary>
    /// Explicitly control whether the cable is active in local physics simulation.
    /// Also toggles the visual split-end panels.
    /// </summary>
    /// <param name="active">True to enable physics, False for visual-only replay.</param>
    public void SetPhysicsActive(bool active)
    {
        // Disabling runs OnDisable: it unregisters the cable, clears grabbed and attached, and
        // stops the sound.
        enabled = active;
        if (_cableEndsContainer != null)
            _cableEndsContainer.SetActive(active);

        if (_rb != null)
        {
            // Ensure kinematic state doesn't fight external mover logic
            _rb.bodyType = active ? RigidbodyType2D.Dynamic : RigidbodyType2D.Kinematic;
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
        }
    }

    // inner struct to represent a cable segment which has a current and an old position
    public struct CableSegment
    {
        public Vector2 currentPosition;
        public Vector2 oldPosition;

        public CableSegment(Vector2 pos)
        {
            currentPosition = pos;
            oldPosition = pos;
        }
    }

    /// <summary>
    /// Static registry shared by every cable, keyed by ID.
    /// </summary>
    public static Dictionary<string, CableVerlet> ActiveCables = new Dictionary<string, CableVerlet>();
}
