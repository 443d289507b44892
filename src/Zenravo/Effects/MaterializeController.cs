/*
 * Fades the alpha of every child SpriteRenderer together through a DOTween tween identified by
 * this component. The renderers are cached in Awake, so sprites added later or inactive then are
 * not faded. _alpha is each tween's start value, so an interrupted fade continues from where it
 * stopped. A new fade or SetInvisible kills the previous tween, whose onComplete then never runs.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Zenravo.Effects
{
    /// <summary>
    /// Fades every sprite under this object in or out together. A new fade replaces a running one
    /// without calling its callback.
    /// </summary>
    public class MaterializeController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private float _duration = 0.5f;

        private SpriteRenderer[] _renderers;
        private float _alpha = 1f;

        private void Awake()
        {
            _renderers = GetComponentsInChildren<SpriteRenderer>();
        }

        private void OnDestroy()
        {
            DOTween.Kill(this);
        }

        public void SetInvisible()
        {
            DOTween.Kill(this);
            SetAlpha(0f);
        }

        public void Materialize(Action onComplete)
        {
            FadeTo(1f, onComplete);
        }

        public void Dematerialize(Action onComplete)
        {
            FadeTo(0f, onComplete);
        }

        private void FadeTo(float target, Action onComplete)
        {
            DOTween.Kill(this);
            // A fade to the current alpha still waits _duration before onComplete runs.
            DOTween.To(() => _alpha, SetAlpha, target, _duration).SetId(this).OnComplete(() => onComplete?.Invoke());
        }

        private void SetAlpha(float alpha)
        {
            _alpha = alpha;
            foreach (SpriteRenderer spriteRenderer in _renderers)
            {
                Color color = spriteRenderer.color;
                color.a = alpha;
                spriteRenderer.color = color;
            }
        }
    }
}
