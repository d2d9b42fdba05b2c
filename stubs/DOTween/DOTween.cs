// Stand-in for DOTween (DG.Tweening): the transform tweens the game makes, run on game time by
// TweenRunner.Step, which the engine calls each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        /// <summary>
        /// Only six eases exist in this stub, a small part of DOTween's full list.
        /// </summary>
        Linear, InOutSine, OutQuad, InCubic, OutQuart, OutBack
    }

    public enum LoopType
    {
        Restart, Yoyo
    }

    public delegate void TweenCallback();

    public class Tween
    {
        internal Transform target;
        internal Func<Vector3> get;
        internal Action<Vector3> set;
        internal Vector3 from, to;
        internal bool punch, started, done;
        internal float duration, delay, elapsed, elasticity;
        internal int loops = 1, vibrato;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        Vector3 At(float t)
        {
            float e = TweenRunner.Evaluate(ease, t);
            if (!punch)
            {
                return Vector3.LerpUnclamped(from, to, e);
            }
            // Damped oscillation around the start; the swing back past it is scaled by elasticity.
            float s = MathF.Sin(e * MathF.PI * 2 * vibrato) * (1 - e);
            return from + to * (s < 0 ? s * elasticity : s);
        }

        internal void Step(float dt)
        {
            if (target == null)
            {
                done = true;
                return;
            }
            if (duration > 0)
            {
                if (delay > 0)
                {
                    delay -= dt;
                    if (delay > 0)
                    {
                        return;
                    }
                    dt = -delay;
                    delay = 0;
                }
                if (!started)
                {
                    started = true;
                    from = get();
                }
                elapsed += dt;
                if (elapsed < duration * loops)
                {
                    int loop = (int)(elapsed / duration);
                    float t = elapsed / duration - loop;
                    set(At(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - t : t));
                    return;
                }
                set(punch || (loopType == LoopType.Yoyo && loops % 2 == 0) ? from : to);
            }
            done = true;
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
    }

    internal static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Add(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float duration)
        {
            Tweener t = new Tweener { target = target, get = get, set = set, to = to, duration = duration };
            if (duration <= 0)
            {
                // Applied at once; OnComplete runs on the next step so a chained one is attached.
                set(to);
            }
            tweens.Add(t);
            return t;
        }

        internal static void Step(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.done)
                {
                    t.Step(dt);
                }
            }
            tweens.RemoveAll(t => t.done);
        }

        internal static int Kill(Component target)
        {
            int n = 0;
            foreach (Tween t in tweens)
            {
                if (!t.done && (object)t.target == target)
                {
                    t.done = true;
                    n++;
                }
            }
            tweens.RemoveAll(t => t.done);
            return n;
        }

        internal static void Clear()
        {
            foreach (Tween t in tweens)
            {
                t.done = true;
            }
            tweens.Clear();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            float u = 1 - t;
            return ease switch
            {
                Ease.Linear => t,
                Ease.InOutSine => (1 - MathF.Cos(t * MathF.PI)) / 2,
                Ease.InCubic => t * t * t,
                Ease.OutQuart => 1 - u * u * u * u,
                Ease.OutBack => 1 - 2.70158f * u * u * u + 1.70158f * u * u,
                _ => 1 - u * u
            };
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform t, float end, float duration)
        {
            return DOScale(t, new Vector3(end, end, end), duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
        {
            return TweenRunner.Add(t, () => t.localScale, v => t.localScale = v, end, duration);
        }

        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
        {
            return TweenRunner.Add(t, () => t.position, v => t.position = v, end, duration);
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
        {
            return TweenRunner.Add(t, () => t.localPosition, v =>
            {
                Vector3 p = t.localPosition;
                p.y = v.y;
                t.localPosition = p;
            }, new Vector3(0, end, 0), duration);
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Tweener tw = TweenRunner.Add(t, () => t.localScale, v => t.localScale = v, t.localScale, duration);
            tw.to = punch;
            tw.punch = true;
            tw.vibrato = vibrato;
            tw.elasticity = elasticity;
            return tw;
        }

        public static int DOKill(this Component target)
        {
            return TweenRunner.Kill(target);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            // A loop count of -1 plays once in this stub, unlike DOTween, where -1 loops
            // endlessly.
            t.loops = Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
