/*
 * Drum pad struck by landing on it. The first landing swaps in the pressed sprite and tint, sends
 * a hit sound scaled by landing speed, and reports its note to the parent MusicSequenceManager.
 * Sprites and tint come from the DrumTheme entry for this drum's note, refreshed in Awake and in
 * the editor through OnValidate.
 */
using Zenravo.Audio;
using Zenravo.Core.Events;
using UnityEngine;

namespace Zenravo.Puzzles
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DrumController : BaseInteractable
    {
        [Header("Drum Configuration")]
        [SerializeField] private int _note;
        [SerializeField] private DrumTheme _theme;

        [Header("Audio")]
        [SerializeField]
        AudioEventChannel _audioEventChannel;
        [SerializeField] private AudioConfigSO _hitSoundConfig;
        [SerializeField] private int _noteIndex = 0;

        [Header("Visuals")]
        [SerializeField] private SpriteRenderer _visuals;

        private MusicSequenceManager _manager;


        private Sprite _normalSprite;
        private Sprite _pressedSprite;
        private Color _tintColor;
        private bool _isPressed;

        private void Awake()
        {
            if (!_manager) _manager = GetComponentInParent<MusicSequenceManager>();
            if (!_visuals) _visuals = GetComponent<SpriteRenderer>();

            _triggerOnInteract = false;
            _triggerOnJump = true;

            UpdateDataFromTheme();
        }

        protected override void ExecuteInteraction(GameObject agent)
        {
            // After one hit the drum stays latched until ResetDrum is called.
            if (_isPressed) return;

            float landingSpeed = 0f;

            if (agent.TryGetComponent<Rigidbody2D>(out var rb))
            {
                // The absolute vertical speed at landing becomes the hit velocity.
                landingSpeed = Mathf.Abs(rb.linearVelocity.y);
            }

            HitDrum(landingSpeed);
        }
        private void HitDrum(float velocity)
        {
            _isPressed = true;

            if (_visuals && _pressedSprite)
                _visuals.sprite = _pressedSprite;
            if (_visuals)
                _visuals.color = _tintColor;
            if (_audioEventChannel && _hitSoundConfig)
            {
                _audioEventChannel.DrumHitRaise(_hitSoundConfig, transform.position, velocity, _noteIndex);
            }

            if (_manager)
                _manager.ReportNoteHit(_note);
        }

        private void UpdateDataFromTheme()
        {
            // When the theme has no entry for the note, GetAsset returns a default entry with no
            // sprites, so the current sprite is kept.
            if (!_theme || !_visuals) return;

            var asset = _theme.GetAsset(_note);
            _normalSprite = asset.NormalSprite;
            _pressedSprite = asset.PressedSprite;
            _tintColor = asset.Tint;

            if (!_isPressed && _normalSprite)
                _visuals.sprite = _normalSprite;
        }

        public void ResetDrum()
        {
            _isPressed = false;
            // Sprite and colour are restored only when a normal sprite is known. Otherwise just
            // the latch clears.
            if (_visuals && _normalSprite)
            {
                _visuals.sprite = _normalSprite;
                _visuals.color = Color.white;
            }
        }

        private void OnValidate()
        {
            if (!_visuals) _visuals = GetComponent<SpriteRenderer>();
            UpdateDataFromTheme();
        }
    }
}
