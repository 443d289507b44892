/*
 * Draws a frayed, sparking cable end. Each strand renderer gets a short chain of points moved by
 * Verlet integration and pinned to the last point of the main cable's LineRenderer. Start sizes
 * the per-strand arrays and can spawn one world-space spark system per strand. LateUpdate then
 * runs the physics, moves and fires the sparks, and copies points into the renderers, in that
 * order, so sparks and drawing use this frame's positions. Nothing runs when no main cable is
 * assigned, because Start returns before _mainLR is set.
 */
using UnityEngine;

public class CableSplitEnd : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CableVerlet _mainCable;
    [SerializeField] private LineRenderer[] _strandRenderers; // Drag your 3 child's LineRenderers here
    [SerializeField] private ParticleSystem _sparkPrefab;

    // Internal state for each strand
    private Vector2[][] _strandPoints;
    private Vector2[][] _strandOldPoints;
    private ParticleSystem[] _sparkInstances;
    private float[] _nextSparkTime;
    private Vector3[][] _drawBuffer;

    [Header("Strand Settings")]
    [SerializeField] private float _strandLength = 0.08f;
    [SerializeField] private float _spreadAngle = 30f; // Degrees between each wire

    [Header("Physics Simulation")]
    [SerializeField] private Vector2 _strandGravity = new Vector2(0f, -1.5f); // Weak gravity for loose feel
    [SerializeField] private float _strandDamping = 0.92f; // Higher = looser, 1.0 = infinite bounce

    [Header("Electricity Settings")]
    [SerializeField] private float _jitterStrength = 0.02f; // How much the wires "vibrate"
    [SerializeField] private float _jitterSpeed = 8f;       // How fast they vibrate
    [SerializeField] private Vector2 _sparkIntervalRange = new Vector2(0.5f, 3f); // Random spark delay

    private LineRenderer _mainLR;
    /// <summary>
    /// Private and not serialized, so it is null at Start and every strand gets five points.
    /// </summary>
    private int[] _strandSegmentCounts;

    void Start()
    {
        if (_mainCable == null) return;
        _mainLR = _mainCable.GetComponent<LineRenderer>();

        int count = _strandRenderers.Length;

        // Auto-fill segment counts if not set
        if (_strandSegmentCounts == null || _strandSegmentCounts.Length != count)
        {
            _strandSegmentCounts = new int[count];
            for (int i = 0; i < count; i++) _strandSegmentCounts[i] = 5;
        }

        _strandPoints    = new Vector2[count][];
        _strandOldPoints = new Vector2[count][];
        _sparkInstances  = new ParticleSystem[count];
        _nextSparkTime   = new float[count];
        _drawBuffer      = new Vector3[count][];

        Vector2 startPoint = _mainCable.transform.position;

        for (int i = 0; i < count; i++)
        {
            int segCount = _strandSegmentCounts[i];
            _strandPoints[i]    = new Vector2[segCount];
            _strandOldPoints[i] = new Vector2[segCount];
            _drawBuffer[i]      = new Vector3[segCount];
            _strandRenderers[i].positionCount = segCount;

            for (int j = 0; j < segCount; j++)
            {
                _strandPoints[i][j]    = startPoint;
                _strandOldPoints[i][j] = startPoint;
            }

            if (_sparkPrefab != null)
            {
                _sparkInstances[i] = Instantiate(_sparkPrefab, transform);
                var main = _sparkInstances[i].main;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
            }
            // The first spark time is drawn from zero up to the maximum interval, so the strands
            // fire at staggered moments.
            _nextSparkTime[i] = Time.time + Random.Range(0f, _sparkIntervalRange.y);
        }
    }

    void LateUpdate()
    {
        if (_mainCable == null || _mainLR == null || _strandRenderers.Length == 0) return;

        UpdateStrandPhysics();
        HandleElectricity();
        DrawStrands();
    }

    void UpdateStrandPhysics()
    {
        int count = _mainLR.positionCount;
        if (count < 2) return;

        // Get the main wire's tail end and its direction
        Vector3 tailEnd = _mainLR.GetPosition(count - 1);
        Vector3 neighbor = _mainLR.GetPosition(count - 2);
        Vector2 mainDirection = (tailEnd - neighbor).normalized;

        float time = Time.time * _jitterSpeed;

        for (int i = 0; i < _strandRenderers.Length; i++)
        {
            // First segment always sticks to main cable tail end
            _strandPoints[i][0] = tailEnd;

            // Calculate fan angle for this strand
            float angleOffset = (i - 1) * _spreadAngle;
            Vector2 forwardDir = Quaternion.Euler(0, 0, angleOffset) * mainDirection;

            int segCount = _strandSegmentCounts[i];
            for (int j = 1; j < segCount; j++)
            {
                // Verlet step: velocity is the move since the last frame times damping, so 0.92
                // keeps 92% of it. Gravity is added as a displacement scaled by deltaTime.
                Vector2 velocity = (_strandPoints[i][j] - _strandOldPoints[i][j]) * _strandDamping;
                _strandOldPoints[i][j] = _strandPoints[i][j];

                _strandPoints[i][j] += velocity + _strandGravity * Time.deltaTime;

                // Noise is shifted to roughly -0.5..0.5. The strand and point indices offset the
                // samples so each point wobbles differently, and the +10 separates Y from X.
                float noiseX = Mathf.PerlinNoise(i * 1.5f, time + j) - 0.5f;
                float noiseY = Mathf.PerlinNoise((i * 1.5f) + 10f, time + j) - 0.5f;
                _strandPoints[i][j] += new Vector2(noiseX, noiseY) * _jitterStrength;

                Vector2 diff = _strandPoints[i][j] - _strandPoints[i][j - 1];
                float dist = diff.magnitude;
                // Distance constraint: moves the point along the line to its predecessor until the
                // gap equals _strandLength. The zero check avoids dividing by zero.
                if (dist > 0) _strandPoints[i][j] -= (diff / dist) * (dist - _strandLength);

                // A fixed nudge along the fan direction after the constraint makes strands splay
                // outward rather than only hang.
                _strandPoints[i][j] += forwardDir * 0.015f;
            }
        }
    }

    void HandleElectricity()
    {
        float z = _mainCable.transform.position.z;

        for (int i = 0; i < _strandRenderers.Length; i++)
        {
            if (_sparkInstances[i] == null) continue;

            // Put sparks at the END of this specific strand
            int lastPoint = _strandSegmentCounts[i] - 1;
            Vector2 endPos = _strandPoints[i][lastPoint];
            _sparkInstances[i].transform.position = new Vector3(endPos.x, endPos.y, z);

            if (Time.time >= _nextSparkTime[i])
            {
                // Emits 1 to 3 particles, since the int Range excludes its upper bound, then
                // schedules the next burst.
                _sparkInstances[i].Emit(Random.Range(1, 4));
                _nextSparkTime[i] = Time.time + Random.Range(_sparkIntervalRange.x, _sparkIntervalRange.y);
            }
        }
    }

    void DrawStrands()
    {
        float z = _mainCable.transform.position.z;
        for (int i = 0; i < _strandRenderers.Length; i++)
        {
            int segCount = _strandSegmentCounts[i];
            for (int j = 0; j < segCount; j++)
            {
                // A reused buffer turns the 2D points into 3D at the cable's z, so no array is
                // allocated per frame.
                _drawBuffer[i][j].x = _strandPoints[i][j].x;
                _drawBuffer[i][j].y = _strandPoints[i][j].y;
                _drawBuffer[i][j].z = z;
            }
            _strandRenderers[i].SetPositions(_drawBuffer[i]);
        }
    }
}
