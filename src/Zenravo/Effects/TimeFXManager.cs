using UnityEngine;

namespace Zenravo.Effects
{
    /// <summary>
    /// Sets the world clock for each clone phase and shows the screen effect of that phase.
    /// </summary>
    public class TimeFXManager : MonoBehaviour
    {
        [Header("Screen Effects")]
        [SerializeField] private GameObject _timeStopEffect;
        [SerializeField] private GameObject _recordingEffect;

        public static TimeFXManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Freezes scaled time; the hologram keeps moving on unscaled time.
        /// </summary>
        public void EnterTimeStop()
        {
            Time.timeScale = 0f;
            SetEffects(true, false);
        }

        /// <summary>
        /// Time runs again for the recording copy; TimeManager keeps the rest of the world frozen.
        /// </summary>
        public void EnterRecording()
        {
            Time.timeScale = 1f;
            SetEffects(false, true);
        }

        public void ReturnToNormal()
        {
            Time.timeScale = 1f;
            SetEffects(false, false);
        }

        private void SetEffects(bool timeStop, bool recording)
        {
            if (_timeStopEffect) _timeStopEffect.SetActive(timeStop);
            if (_recordingEffect) _recordingEffect.SetActive(recording);
        }
    }
}
