/*
 * Runs a single countdown timer shown as text, and separately tells registered IPauseable objects
 * when the world freezes or resumes. StartTimer loads startingSeconds and sets isRunning; each
 * Update then subtracts scaled frame time and refreshes the text until EndTimer clamps the time to
 * zero and hides the timer object. SetTimeStop only flips IsWorldFrozen and notifies listeners, so
 * it does not halt the countdown itself.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

namespace Zenravo.Core
{
    public class TimeManager : MonoBehaviour
    {
        [Header("Timer UI Settings")]
        [SerializeField] private GameObject _timer;
        [SerializeField] private int startingSeconds = 10;
        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private float timeScale = 1f;
        
        private float currentTime;

        public static TimeManager Instance { get; private set; }
        public float MaxTime => startingSeconds;
        public bool isRunning { get; private set; }
        
        // State flag for paused state
        public bool IsWorldFrozen { get; private set; }
        
        private List<IPauseable> _pauseables = new List<IPauseable>();

        private void Awake()
        {
            // A second instance destroys its own GameObject and returns before touching Instance,
            // so the first one to wake keeps the static reference.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
        }

        private void Update()
        {
            if (!isRunning)
                return;

            HandleTimerCountdown();
            UpdateTimerUI();
        }
        
        public void Register(IPauseable obj)
        {
            // The Contains check keeps each object in the list at most once, so a broadcast calls
            // it only once.
            if (!_pauseables.Contains(obj))
                _pauseables.Add(obj);
        }

        public void Unregister(IPauseable obj)
        {
            if (_pauseables.Contains(obj))
                _pauseables.Remove(obj);
        }
        
        /// <summary>
        /// Sets the flag first, so listeners reading IsWorldFrozen during the callback see the new
        /// state.
        /// </summary>
        public void SetTimeStop(bool shouldFreeze)
        {
            IsWorldFrozen = shouldFreeze;
            
            // Iterate backwards to allow for safe removal of destroyed objects
            for (int i = _pauseables.Count - 1; i >= 0; i--)
            {
                var p = _pauseables[i];
                // Unity overloads == so a destroyed Object compares equal to null while its C#
                // reference is not null; the cast catches those, and the backward loop keeps
                // indices valid after RemoveAt.
                if (p == null || (p is Object unityObject && unityObject == null))
                {
                    _pauseables.RemoveAt(i);
                    continue;
                }

                if (IsWorldFrozen)
                {
                    p.OnGamePaused();
                }
                else
                {
                    p.OnGameResumed();
                }
            }
        }

        private void UpdateTimerUI()
        {
            if (timerText)
                timerText.text = currentTime.ToString("F1") + "s";
        }

        private void HandleTimerCountdown()
        {
            // With timeScale 1 at 60 fps about 0.0167 is removed per frame, so 10 seconds lasts
            // about 10 real seconds; timeScale 2 halves that.
            currentTime -= timeScale * Time.deltaTime;

            // The last frame usually overshoots below zero, and EndTimer resets the value to 0 so
            // the text reads "0.0s".
            if (currentTime <= 0f)
                EndTimer();
        }

        private void EndTimer()
        {
            currentTime = 0f;
            isRunning = false;
            
            UpdateTimerUI();
            
            DeactivateTimer();
        }

        public void StartTimer()
        {
            currentTime = startingSeconds;
            isRunning = true;
            
            ActivateTimer();
            
            UpdateTimerUI();
        }

        public void StopTimer()
        {
            isRunning = false;
            currentTime = 0;
            
            DeactivateTimer();
        }

        private void DeactivateTimer()
        {
            if (_timer)
                _timer.SetActive(false);
        }

        private void ActivateTimer()
        {
            if (_timer)
                _timer.SetActive(true);
        }
    }
}
