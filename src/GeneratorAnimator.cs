/*
 * Animates a generator node's transform and smoke according to a two-value state. Start records
 * the resting position, syncs the smoke, then starts the animation for the current state; SetState
 * repeats those last two steps whenever the state changes. Each switch first kills running tweens
 * and snaps position and scale back to rest. Running plays two endless loops, while Broken plays
 * one random pulse and then schedules itself again after a random pause.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Controls visual effects for generator nodes.
/// Running: smooth subtle pulsing.
/// Broken: erratic, unpredictable jitter/surges.
/// </summary>
public class GeneratorAnimator : MonoBehaviour
{
    public enum GeneratorState { Broken, Running }

    [Header("State")]
    [SerializeField] private GeneratorState state = GeneratorState.Broken;

    [Header("Base Settings")]
    [SerializeField] private float baseScale = 1f;

    [Header("Running (Smooth)")]
    [SerializeField] private float runScaleOffset = 0.02f;
    [SerializeField] private float runCycleTime = 0.15f;
    [SerializeField] private float runJitterAmount = 0.005f;

    [Header("Broken (Inconsistent)")]
    [SerializeField] private Vector2 pulseScaleRange = new Vector2(1.02f, 1.05f);
    [SerializeField] private Vector2 pulseSpeedRange = new Vector2(0.05f, 0.15f);
    [SerializeField] private Vector2 waitRange = new Vector2(0.2f, 1.5f);
    
    [Header("Effects")]
    [SerializeField] private ParticleSystem smokeParticles;

    /// <summary>
    /// Resting local position; each state switch snaps back to it, so shake offsets never
    /// accumulate.
    /// </summary>
    private Vector3 initialPosition;

    private void Start()
    {
        // Must be captured before PlayCurrentState, which resets localPosition to this value.
        initialPosition = transform.localPosition;
        
        // Setup particle state
        UpdateParticles();
        
        PlayCurrentState();
    }

    private void PlayCurrentState()
    {
        // Kill previous
        transform.DOKill();
        // DOKill stops only the transform's tweens; the delayed call that restarts the broken
        // cycle carries this component as its id, so without this line a pending pulse would
        // resume after switching to Running.
        DOTween.Kill(this);

        // Reset to base
        transform.localPosition = initialPosition;
        transform.localScale = Vector3.one * baseScale;

        if (state == GeneratorState.Running)
        {
            PlayRunning();
        }
        else
        {
            PlayBroken();
        }
    }

    /// <summary>
    /// Both tweens loop forever (-1) until killed; with the defaults, scale goes from 1 to 1.02 in
    /// 0.15 s and back, a 0.3 s full pulse.
    /// </summary>
    private void PlayRunning()
    {
        // Smooth, strong power loop
        // "Fill then empty", not aggressive "stutter"

        // 1. High freq, low amp shake (Engine vibration)
        transform.DOShakePosition(1f, runJitterAmount, 30, 90, false, false)
            .SetLoops(-1, LoopType.Restart)
            .SetEase(Ease.Linear); // Linear shake is smoother visually

        // 2. Smooth Pulse Up
        transform.DOScale(baseScale + runScaleOffset, runCycleTime)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine); // Guaranteed smooth flow
    }

    private void PlayBroken()
    {
        // Stops a pending delayed call from starting another pulse if the state is Running.
        if (state == GeneratorState.Running) return;

        // Random pulse scale and speed
        float pulseScale = Random.Range(pulseScaleRange.x, pulseScaleRange.y);
        // Also sets the return time at 1.5x, so a 0.1 s rise gives a 0.15 s fall.
        float pulseDuration = Random.Range(pulseSpeedRange.x, pulseSpeedRange.y);

        // Scale pulse
        transform.DOScale(pulseScale, pulseDuration)
            .SetEase(Ease.OutBack) // Energetic discharge
            .OnComplete(() =>
            {
                 // Quick return
                transform.DOScale(baseScale, pulseDuration * 1.5f)
                    .SetEase(Ease.InSine)
                    .OnComplete(() =>
                    {
                        // Pause (How broken is it?)
                        float wait = Random.Range(waitRange.x, waitRange.y);
                        if (Random.value < 0.15f) wait = 0.05f; // Occasional double-tap
                        
                        // Tagged with this component so that DOTween.Kill(this) can cancel the
                        // loop.
                        DOVirtual.DelayedCall(wait, PlayBroken).SetId(this);
                    });
            });
            
        // Slight shake
        transform.DOShakePosition(pulseDuration, 0.02f, 20, 90, false, true);
    }

    public void SetState(GeneratorState newState)
    {
        // Repeating the current state returns early, so its animation is not restarted.
        if (state == newState) return;
        state = newState;
        UpdateParticles();
        PlayCurrentState();
    }

    private void UpdateParticles()
    {
        if (smokeParticles == null) return;
        var emission = smokeParticles.emission;
        if (state == GeneratorState.Running)
        {
            smokeParticles.Play();
            emission.enabled = true;
        }
        else
        {
            // Only emission stops; the system keeps running, so smoke already emitted finishes its
            // lifetime.
            emission.enabled = false;
        }
    }

    private void OnDestroy()
    {
        // Kills both groups, so no tween or pending call runs against the destroyed object.
        transform.DOKill();
        DOTween.Kill(this);
    }
}
