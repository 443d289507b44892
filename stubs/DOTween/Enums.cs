// Stand-in for DOTween's enums and callback delegate: Ease, LoopType, RotateMode, TweenCallback.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>Easing curves. OutQuad is what a tween uses when SetEase is never called, as in DOTween.</summary>
    public enum Ease
    {
        Linear,
        InSine,
        InOutSine,
        OutQuad,
        InBack,
        OutBack,
    }

    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Every other loop plays backwards.</summary>
        Yoyo,
    }

    public enum RotateMode
    {
        /// <summary>Euler angles, each axis the short way round (never more than 180°).</summary>
        Fast,
    }
}
