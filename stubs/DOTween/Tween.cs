// Stand-in for DOTween's Tween and Tweener: one running animation (time, loops, ease, callbacks),
// advanced by DOTween.ManualUpdate.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float duration;
        /// <summary>Seconds into the current loop.</summary>
        internal float elapsed;
        /// <summary>Number of loops to play; -1 is infinite.</summary>
        internal int loops = 1;
        internal int completedLoops;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool active = true;
        internal TweenCallback onComplete;
        /// <summary>Called at the end of every loop, the last one included (DOVirtual.DelayedCall).</summary>
        internal TweenCallback onStepComplete;

        internal Tween(float duration)
        {
            this.duration = duration > 0f ? duration : 0f;
        }

        /// <summary>Sets the animated value: easedPosition is 0 at the start value and 1 at the end
        /// value (it may overshoot).</summary>
        internal abstract void Apply(float easedPosition);

        /// <summary>Moves time on and applies the value; true when the last loop has ended (the final
        /// value is then applied, and the callbacks are left to the caller).</summary>
        internal bool Advance(float deltaTime)
        {
            if (deltaTime > 0f) elapsed += deltaTime;
            while (elapsed >= duration)
            {
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    elapsed = duration;
                    ApplyAt(completedLoops - 1, 1f);
                    return true;
                }
                elapsed -= duration;
                DOTween.InvokeSafely(onStepComplete);
                if (!active) return false;
                if (duration <= 0f)
                {
                    // An endless zero-length tween plays one loop per update.
                    elapsed = 0f;
                    ApplyAt(completedLoops - 1, 1f);
                    return false;
                }
            }
            ApplyAt(completedLoops, elapsed / duration);
            return false;
        }

        private void ApplyAt(int loopIndex, float position)
        {
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) position = 1f - position;
            Apply(EaseManager.Evaluate(ease, position));
        }
    }

    /// <summary>A tween that drives a value.</summary>
    public class Tweener : Tween
    {
        private readonly Action<float> _apply;

        internal Tweener(float duration, Action<float> apply) : base(duration)
        {
            _apply = apply;
        }

        internal override void Apply(float easedPosition) => _apply?.Invoke(easedPosition);
    }

    internal static class EaseManager
    {
        private const float BackOvershoot = 1.70158f;
        private const float HalfPi = MathF.PI / 2f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InBack: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f;
                default: return -t * (t - 2f); // OutQuad
            }
        }
    }
}
