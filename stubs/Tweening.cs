// Stand-in for DOTween: Transform tweens and sequences that run over simulated time, advanced by the
// engine once a frame (DOTween.Tick).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        OutBounce
    }

    public static class DOTween
    {
        // Float sums of the frame step may fall a hair short of a duration; this ends them on time.
        internal const float Epsilon = 1e-4f;

        // Tweens not owned by a sequence; the engine advances them.
        static readonly List<Tween> live = new List<Tween>();

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            live.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            live.Remove(tween);
        }

        // Engine hook, once a frame. Callbacks may make or kill tweens, so this walks a copy.
        internal static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (Tween tween in live.ToArray())
            {
                // Skips tweens killed, or appended to a sequence, by an earlier callback.
                if (tween.alive && tween.owner == null)
                {
                    tween.Advance(dt);
                }
            }
        }

        // Engine hook between tests: drops every tween without callbacks.
        internal static void Reset()
        {
            foreach (Tween tween in live)
            {
                tween.alive = false;
            }
            live.Clear();
        }

        // A callback that throws is logged, and the tween system goes on.
        internal static void Fire(TweenCallback callback)
        {
            if (callback != null)
            {
                Engine.Guard(() => callback());
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0)
            {
                return 0;
            }
            if (t >= 1)
            {
                return 1;
            }
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutBounce:
                    return Bounce(t);
                default:
                    return t * (2 - t);
            }
        }

        // The usual bounce-out curve: a fall, then three smaller bounces ending on 1.
        static float Bounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1 / d)
            {
                return n * t * t;
            }
            if (t < 2 / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }

    public abstract class Tween
    {
        public TweenCallback onKill;
        internal TweenCallback onComplete;
        internal Ease ease = Ease.OutQuad;
        internal bool alive = true;
        internal Sequence owner;

        internal Tween()
        {
        }

        internal abstract float Duration { get; }
        internal abstract bool TargetGone { get; }

        // Standalone tweens: one frame of time.
        internal abstract void Advance(float dt);

        // Sets the target(s) to local time t, capturing start values the first time.
        internal abstract void GoTo(float t);

        // Sets the target(s) back to the start values captured on the first run.
        internal abstract void Rewind();

        public void Kill(bool complete = false)
        {
            // Dead tweens, and those a sequence plays, are left alone.
            if (!alive || owner != null)
            {
                return;
            }
            if (TargetGone)
            {
                Die();
                return;
            }
            if (complete)
            {
                GoTo(Duration);
            }
            Finish(complete);
        }

        // Ends the tween: off the live list first, then OnComplete (when completed), then onKill.
        internal void Finish(bool completed)
        {
            alive = false;
            DOTween.Remove(this);
            if (completed)
            {
                DOTween.Fire(onComplete);
            }
            DOTween.Fire(onKill);
        }

        // Quiet end, for tweens whose target was destroyed.
        internal void Die()
        {
            alive = false;
            DOTween.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        readonly Transform target;
        readonly float duration;
        // capture reads the start value; apply sets the value at eased fraction k (0 start, 1 end).
        readonly System.Action capture;
        readonly System.Action<float> apply;
        bool started;
        float elapsed;

        internal Tweener(Transform target, float duration, System.Action capture, System.Action<float> apply)
        {
            this.target = target;
            this.duration = System.MathF.Max(0, duration);
            this.capture = capture;
            this.apply = apply;
        }

        internal override float Duration => duration;
        internal override bool TargetGone => !target;

        internal override void Advance(float dt)
        {
            if (TargetGone)
            {
                Die();
                return;
            }
            elapsed += dt;
            if (elapsed >= duration - DOTween.Epsilon)
            {
                GoTo(duration);
                Finish(true);
            }
            else
            {
                GoTo(elapsed);
            }
        }

        internal override void GoTo(float t)
        {
            if (!started)
            {
                started = true;
                capture();
            }
            apply(t >= duration ? 1 : DOTween.Evaluate(ease, t / duration));
        }

        internal override void Rewind()
        {
            if (started)
            {
                apply(0);
            }
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        int loops = 1;
        int loopsDone;
        float elapsed;

        /// <summary>
        /// A new sequence keeps the OutQuad ease it inherits from Tween, so its whole timeline is
        /// eased until SetEase is called, unlike DOTween, where sequences start with Ease.Linear;
        /// halfway through, the children are placed at 0.75 of the total, since 0.5 * (2 - 0.5) =
        /// 0.75.
        /// </summary>
        internal Sequence()
        {
        }

        public Sequence Append(Tween tween)
        {
            if (tween != null && tween.alive && tween.owner == null && tween != this)
            {
                DOTween.Remove(tween);
                tween.owner = this;
                children.Add(tween);
            }
            return this;
        }

        // -1 loops forever.
        public Sequence SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        internal override float Duration
        {
            get
            {
                float total = 0;
                foreach (Tween child in children)
                {
                    total += child.Duration;
                }
                return total;
            }
        }

        internal override bool TargetGone
        {
            get
            {
                foreach (Tween child in children)
                {
                    if (child.TargetGone)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal override void Advance(float dt)
        {
            if (TargetGone)
            {
                Die();
                return;
            }
            float total = Duration;
            elapsed += dt;
            while (elapsed >= total - DOTween.Epsilon)
            {
                GoTo(total);
                loopsDone++;
                if (loops >= 0 && loopsDone >= System.Math.Max(loops, 1))
                {
                    Finish(true);
                    return;
                }
                float rest = System.MathF.Max(0, elapsed - total);
                Rewind();
                if (total <= 0)
                {
                    // A loop of no length plays once a frame.
                    return;
                }
                elapsed = rest;
            }
            GoTo(elapsed);
        }

        internal override void GoTo(float t)
        {
            float total = Duration;
            float p = t >= total ? total : DOTween.Evaluate(ease, t / total) * total;
            // Children whose turn has come, in order; each clamps at its own end.
            float start = 0;
            foreach (Tween child in children)
            {
                if (p >= start)
                {
                    child.GoTo(System.MathF.Min(p - start, child.Duration));
                }
                start += child.Duration;
            }
        }

        internal override void Rewind()
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                children[i].Rewind();
            }
            elapsed = 0;
        }
    }

    public static class TweenExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return Make(target, duration, () => from = target.localScale,
                k => target.localScale = Lerp(from, endValue, k));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return Make(target, duration, () => from = target.position,
                k => target.position = Lerp(from, endValue, k));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0;
            return Make(target, duration, () => from = target.position.y, k =>
            {
                Vector3 p = target.position;
                p.y = Lerp(from, endValue, k);
                target.position = p;
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0;
            return Make(target, duration, () => from = target.localPosition.y, k =>
            {
                Vector3 p = target.localPosition;
                p.y = Lerp(from, endValue, k);
                target.localPosition = p;
            });
        }

        // Each Euler axis turns its shortest way; the end is exactly Quaternion.Euler(endValue).
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion startRotation = default;
            Vector3 from = default;
            Vector3 delta = default;
            return Make(target, duration, () =>
            {
                startRotation = target.rotation;
                from = startRotation.eulerAngles;
                delta = new Vector3(DeltaAngle(from.x, endValue.x), DeltaAngle(from.y, endValue.y),
                    DeltaAngle(from.z, endValue.z));
            }, k =>
            {
                if (k <= 0)
                {
                    target.rotation = startRotation;
                }
                else
                {
                    target.rotation = Quaternion.Euler(k >= 1 ? endValue : from + delta * k);
                }
            });
        }

        static Tweener Make(Transform target, float duration, System.Action capture, System.Action<float> apply)
        {
            return DOTween.Add(new Tweener(target, duration, capture, apply));
        }

        static float Lerp(float a, float b, float k)
        {
            return k <= 0 ? a : k >= 1 ? b : a + (b - a) * k;
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float k)
        {
            return k <= 0 ? a : k >= 1 ? b : a + (b - a) * k;
        }

        // b - a brought into (-180, 180].
        static float DeltaAngle(float a, float b)
        {
            float d = (b - a) % 360;
            if (d < 0)
            {
                d += 360;
            }
            return d > 180 ? d - 360 : d;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    // Only here so that `using DG.Tweening.Plugins.Options;` resolves.
    public struct VectorOptions
    {
    }
}
