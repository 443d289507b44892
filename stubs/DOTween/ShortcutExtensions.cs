// Stand-in for DOTween's ShortcutExtensions: tweens on a Transform (scale, local move Y, local
// rotate, shake) and DOKill. Each reads its start value when created and targets the transform.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Tweens localScale to (endValue, endValue, endValue).</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            Vector3 change = endValue - from;
            return Add(target, duration, e => target.localScale = from + change * e);
        }

        /// <summary>Tweens localPosition.y only; x and z stay free for others to change.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float from = target.localPosition.y;
            float change = endValue - from;
            return Add(target, duration, e =>
            {
                Vector3 position = target.localPosition;
                position.y = from + change * e;
                target.localPosition = position;
            });
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 from = target.localEulerAngles;
            Vector3 change = endValue - from;
            change = new Vector3(ShortWay(change.x), ShortWay(change.y), ShortWay(change.z));
            return Add(target, duration, e => target.localRotation = Quaternion.Euler(from + change * e));
        }

        /// <summary>Shakes localPosition in the XY plane around where it was at creation (random
        /// directions from UnityEngine.Random, as DOTween does): about
        /// vibrato moves a second, each turned roughly 180° ± randomness degrees from the last, of
        /// size strength (shrinking to nothing, with later moves slower, if fadeOut), ending back at
        /// the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = target.localPosition;
            int count = (int)(vibrato * duration);
            if (count < 2) count = 2;

            // Where each move ends (as a fraction of the whole tween) and the offset it reaches.
            float[] ends = new float[count];
            Vector3[] offsets = new Vector3[count];
            float total = 0f;
            for (int i = 0; i < count; i++)
            {
                total += fadeOut ? (i + 1f) / count : 1f / count;
                ends[i] = total;
            }
            for (int i = 0; i < count; i++) ends[i] /= total;
            ends[count - 1] = 1f;

            float magnitude = strength;
            float decay = strength / count;
            float angle = Random.Range(0f, 360f);
            for (int i = 0; i < count - 1; i++)
            {
                if (i > 0) angle = angle - 180f + Random.Range(-randomness, randomness);
                float radians = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3(Mathf.Cos(radians) * magnitude, Mathf.Sin(radians) * magnitude, 0f);
                if (fadeOut) magnitude -= decay;
            }
            offsets[count - 1] = Vector3.zero;

            return Add(target, duration, e =>
            {
                float p = Mathf.Clamp01(e);
                int i = 0;
                while (i < count - 1 && p > ends[i]) i++;
                float segmentStart = i == 0 ? 0f : ends[i - 1];
                float segmentLength = ends[i] - segmentStart;
                float u = segmentLength > 0f ? (p - segmentStart) / segmentLength : 1f;
                Vector3 previous = i == 0 ? Vector3.zero : offsets[i - 1];
                Vector3 position = start + Vector3.LerpUnclamped(previous, offsets[i], u);
                target.localPosition = position;
            });
        }

        /// <summary>Kills, without completing, the tweens whose target (or id) is this component;
        /// gives how many.</summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);

        private static Tweener Add(Transform target, float duration, System.Action<float> apply) =>
            DOTween.Add(new Tweener(duration, apply) { target = target });

        private static float ShortWay(float degrees)
        {
            while (degrees > 180f) degrees -= 360f;
            while (degrees < -180f) degrees += 360f;
            return degrees;
        }
    }
}
