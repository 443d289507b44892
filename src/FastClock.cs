using UnityEngine;

public class FastClock : MonoBehaviour
{
    [Header("Assign Hands")]
    public Transform secondHand;
    public Transform minuteHand;
    public Transform hourHand;

    [Header("Time Settings")]
    [Tooltip("1 = Real Time. 60 = 1 Minute per second. 3600 = 1 Hour per second.")]
    public float timeSpeed = 1f;
    
    [Tooltip("The starting hour of the clock (0-23).")]
    public int startHour = 12;

    [Header("Audio Settings")]
    [SerializeField] private Zenravo.Core.Events.AudioEventChannel _audioChannel;
    [SerializeField] private Zenravo.Audio.AudioConfigSO _tickingSoundConfig;

    // Internal values to track the 12-hour format
    private bool _ticking = false;
    /// <summary>
    /// Double keeps precision as seconds accumulate at high timeSpeed over long sessions.
    /// </summary>
    private double _currentSeconds;

    void Start()
    {
        // Convert the starting hour into total seconds so we can track it
        _currentSeconds = startHour * 3600;
    }

    void Update()
    {
        // The ticking sound is requested once, on the first Update.
        if (!_ticking)
        {
            _ticking = true;
            if (_audioChannel != null && _tickingSoundConfig != null)
            {
                _audioChannel.PlayOneShotRaise(_tickingSoundConfig, transform.position);
            }
        }

        // 1. Add time based on our speed multiplier
        _currentSeconds += Time.deltaTime * timeSpeed;

        // 2. Calculate clock values
        int sec = (int)(_currentSeconds % 60);
        // Minutes and hours are truncated to whole units, so those hands step instead of sweeping
        // smoothly.
        int min = (int)((_currentSeconds / 60) % 60);
        int hr  = (int)((_currentSeconds / 3600) % 12); // %12 keeps it in 12-hour format

        // 3. Apply rotations
        UpdateRotation(sec, min, hr);
    }

    void UpdateRotation(int sec, int min, int hr)
    {
        // Seconds: 360 / 60 = 6 degrees per second
        if (secondHand != null)
            secondHand.localRotation = Quaternion.Euler(0, 0, -(sec * 6f));

        // Minutes: 360 / 60 = 6 degrees per minute
        if (minuteHand != null)
            minuteHand.localRotation = Quaternion.Euler(0, 0, -(min * 6f));

        // Hours: 360 / 12 = 30 degrees per hour
        // We add "min * 0.5" because the hour hand should move WITH the minute hand
        if (hourHand != null)
        {
            // Half a degree per minute moves the hour hand 30 degrees per 60 minutes; at 3:30 it
            // sits at 105 degrees.
            float totalHourAngle = (hr * 30f) + (min * 0.5f);
            // Angles are negated because positive Z rotation in Unity is counterclockwise and
            // clock hands turn clockwise.
            hourHand.localRotation = Quaternion.Euler(0, 0, -totalHourAngle);
        }
    }
}
