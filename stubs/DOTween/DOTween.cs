// Stand-in for DOTween's DOTween and DOVirtual static classes: the list of live tweens, the
// per-frame update the engine loop calls, killing, DOTween.To and DOVirtual.DelayedCall.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        /// <summary>Tweens value from getter() (read now) to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = getter();
            float change = endValue - from;
            return Add(new Tweener(duration, e => setter(from + change * e)));
        }

        /// <summary>Kills, without completing, the tweens whose id or target is targetOrId; gives how many.</summary>
        public static int Kill(object targetOrId)
        {
            if (targetOrId == null) return 0;
            int killed = 0;
            foreach (Tween tween in _tweens)
            {
                if (!tween.active) continue;
                if (ReferenceEquals(tween.id, targetOrId) || ReferenceEquals(tween.target, targetOrId))
                {
                    tween.active = false;
                    killed++;
                }
            }
            return killed;
        }

        /// <summary>Kills every tween, without completing.</summary>
        public static void KillAll()
        {
            foreach (Tween tween in _tweens) tween.active = false;
            _tweens.Clear();
        }

        /// <summary>Called by the engine loop once per frame, after LateUpdate. Advances every live
        /// tween (delayed calls on unscaledDeltaTime), applies its value, and fires OnComplete
        /// after the final value of a finished tween. Tweens whose target was destroyed are killed
        /// silently. Tweens created during this call start on the next one.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween.active) continue;
                if (tween.target is UnityEngine.Object targetObject && targetObject == null)
                {
                    tween.active = false;
                    continue;
                }

                bool finished;
                try
                {
                    finished = tween.Advance(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    tween.active = false;
                    UnityEngine.Debug.LogWarning("DOTween: a tween was killed after an error while updating it: " + e);
                    continue;
                }

                if (finished && tween.active)
                {
                    tween.active = false;
                    InvokeSafely(tween.onStepComplete);
                    InvokeSafely(tween.onComplete);
                }
            }
            _tweens.RemoveAll(t => !t.active);
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _tweens.Add(tween);
            return tween;
        }

        /// <summary>As DOTween's safe mode: an error in a callback is logged, not thrown.</summary>
        internal static void InvokeSafely(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds; like DOTween, on unscaled time unless
        /// ignoreTimeScale is false. Kill it through SetId.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var tween = new Tweener(delay, null)
            {
                onStepComplete = callback,
                isIndependentUpdate = ignoreTimeScale,
                ease = Ease.Linear,
            };
            return DOTween.Add(tween);
        }
    }
}
