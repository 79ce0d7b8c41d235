// Stand-in for DOTween (DG.Tweening): scale tweens that run over the engine's frames, with their ease.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only OutQuad and OutBounce exist here. OutQuad is the first value, so it is also the default
    /// ease, as in DOTween, whose Ease enum offers many more curves.
    /// </summary>
    public enum Ease { OutQuad, OutBounce }

    public class Tween
    {
        private static readonly List<Tween> running = new List<Tween>();

        internal Transform target;
        internal Vector3 from;
        internal Vector3 to;
        internal float duration;
        internal float elapsed;
        internal Ease ease;

        static Tween() => Engine.Frame += () =>
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.target == null || t.Advance(Time.deltaTime)) running.Remove(t);
            }
        };

        internal static T Start<T>(T tween) where T : Tween
        {
            running.Add(tween);
            return tween;
        }

        private bool Advance(float dt)
        {
            elapsed = Math.Min(elapsed + dt, duration);
            float t = duration > 0 ? elapsed / duration : 1;
            target.localScale = from + (to - from) * Evaluate(t);
            return elapsed >= duration;
        }

        private float Evaluate(float t)
        {
            if (ease == Ease.OutQuad) return t * (2 - t);
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }

    public class Tweener : Tween
    {
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            Tween.Start(new Tweener { target = target, from = target.localScale, to = new Vector3(endValue, endValue, endValue), duration = duration });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }
    }
}
