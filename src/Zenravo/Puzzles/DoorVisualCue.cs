/*
 * Lamp for one door signal. It switches its sprite renderer between an off and an on colour, and
 * swaps between two sprites when both are assigned.
 */
using UnityEngine;

namespace Zenravo.Puzzles
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DoorVisualCue : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private Color _offColor = Color.black;
        [SerializeField] private Color _onColor = new Color(1f, 1f, 1f);
        [SerializeField] private SpriteRenderer _baseSpriteRenderer;
        [SerializeField] private Sprite _offSprite;
        [SerializeField] private Sprite _onSprite;

        private SpriteRenderer _sr;

        private void Awake()
        {
            _sr = GetComponent<SpriteRenderer>();
        }

        public void SetState(bool isOn)
        {
            // Calls made before Awake has found the renderer do nothing.
            if (!_sr) return;

            _sr.color = isOn ? _onColor : _offColor;

            if (_offSprite && _onSprite)
            {
                _sr.sprite = isOn ? _onSprite : _offSprite;
            }
        }
        public void SetCustomOnColor(Color color)
        {
            // The colour goes to a separate base renderer and also becomes the off colour that
            // later SetState(false) calls apply.
            _baseSpriteRenderer.color = color;
            _offColor = color;
        }
    }
}
