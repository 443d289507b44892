/*
 * Singleton that draws a two-point LineRenderer tether from the current spawner to the current
 * hologram each frame while a hologram is set, and hides the line otherwise. Both objects come
 * from the inspector or the public properties.
 */
using UnityEngine;

public class CloneSpawner : MonoBehaviour
{
    [Header("Clone Settings")]
    [SerializeField] private GameObject _currentHologram;

    [SerializeField] private GameObject _currentSpawner;

    public static CloneSpawner Instance { get; private set; }

    public GameObject CurrentHologram { get => _currentHologram; set => _currentHologram = value; }
    public GameObject CurrentSpawner { get => _currentSpawner; set => _currentSpawner = value; }

    private LineRenderer lineRenderer;

    private void Awake()
    {
        // A second instance destroys its own GameObject and leaves Instance on the first.
        // Returning early skips setting up its line.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 2;
        }
    }

    private void Update()
    {
        if (_currentHologram)
        {
            DrawTether();
        }
        else
        {
            StopDrawing();
        }
    }

    public void DrawTether()
    {
        // If the spawner is missing while a hologram exists, the line keeps whatever state it last
        // had.
        if (lineRenderer && _currentSpawner && _currentHologram)
        {
            lineRenderer.enabled = true;
            lineRenderer.SetPosition(0, _currentSpawner.transform.position);
            lineRenderer.SetPosition(1, _currentHologram.transform.position);
        }
    }

    public void StopDrawing()
    {
        if (lineRenderer)
        {
            lineRenderer.enabled = false;
        }
    }
}
