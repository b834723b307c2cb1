// Stand-in for the PrimeTween library: tweens and sequences that move with the engine stand-in's
// frames, with the members the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PrimeTween
{
    public enum Ease { Default, InOutCubic, InOutBounce }

    public enum CycleMode { Restart, Rewind }

    // One tween, callback or delay, or a sequence of them in steps.
    internal class Runner
    {
        private static readonly List<Runner> Running = new();
        internal object target;
        internal float duration, elapsed;
        internal int cycles = 1;
        internal CycleMode cycleMode;
        internal Ease ease;
        internal Action begin, onComplete;
        internal Action<float> apply;
        internal List<Runner> steps;
        internal bool alive = true;
        private bool _begun;

        internal static Runner Start(Runner runner)
        {
            Running.Add(runner);
            return runner;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (var runner in Running.ToList()) if (runner.alive) runner.Advance(deltaTime);
            Running.RemoveAll(r => !r.alive);
        }

        internal static void CompleteAll(object target)
        {
            foreach (var runner in Running.ToList()) if (runner.alive && runner.Has(target)) runner.Complete();
        }

        internal void Chain(Runner step)
        {
            Running.Remove(step);
            steps.Add(step);
        }

        private bool Has(object onTarget) => target == onTarget || steps != null && steps.Any(s => s.Has(onTarget));

        private void Begin()
        {
            if (_begun) return;
            _begun = true;
            begin?.Invoke();
        }

        // Returns the time left over once it has ended, or -1 while it runs.
        private float Advance(float deltaTime)
        {
            Begin();
            if (steps != null)
            {
                while (steps.Count > 0)
                {
                    deltaTime = steps[0].Advance(deltaTime);
                    if (deltaTime < 0) return -1;
                    steps.RemoveAt(0);
                }
                Complete();
                return deltaTime;
            }

            elapsed += deltaTime;
            if (elapsed < duration * cycles)
            {
                var pass = (int)(elapsed / duration);
                var t = elapsed / duration - pass;
                apply?.Invoke(Evaluate(cycleMode == CycleMode.Rewind && pass % 2 == 1 ? 1 - t : t));
                return -1;
            }
            Complete();
            return elapsed - duration * cycles;
        }

        internal void Complete()
        {
            if (!alive) return;
            Begin();
            if (steps != null) foreach (var step in steps.ToList()) step.Complete();
            apply?.Invoke(cycleMode == CycleMode.Rewind && cycles % 2 == 0 ? 0 : 1);
            alive = false;
            onComplete?.Invoke();
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InOutCubic:
                    return t < 0.5f ? 4 * t * t * t : 1 - MathF.Pow(2 - 2 * t, 3) / 2;
                case Ease.InOutBounce:
                    return t < 0.5f ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
                // Ease.Default is fixed here to the out-quad curve 1 - (1 - t)², whereas
                // PrimeTween uses its configurable default ease, which is out-quad unless it has
                // been changed.
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }

    public struct Tween
    {
        internal Runner _runner;

        public bool isAlive => _runner != null && _runner.alive;

        public void Stop()
        {
            if (_runner != null) _runner.alive = false;
        }

        public Tween OnComplete(Action onComplete)
        {
            _runner.onComplete += onComplete;
            return this;
        }

        public Tween OnComplete<T>(T target, Action<T> onComplete)
        {
            _runner.onComplete += () => onComplete(target);
            return this;
        }

        public static Tween UIAnchoredPosition(RectTransform target, Vector2 startValue, Vector2 endValue, float duration,
            Ease ease = Ease.Default, int cycles = 1, CycleMode cycleMode = CycleMode.Restart) =>
            Create(target, duration, ease, cycles, cycleMode, null, t => target.anchoredPosition = Vector2.LerpUnclamped(startValue, endValue, t));

        public static Tween UIAnchoredPosition(RectTransform target, Vector2 endValue, float duration, Ease ease = Ease.Default)
        {
            var from = target.anchoredPosition;
            return Create(target, duration, ease, 1, CycleMode.Restart, () => from = target.anchoredPosition, t => target.anchoredPosition = Vector2.LerpUnclamped(from, endValue, t));
        }

        public static Tween Alpha(Image target, float endValue, float duration)
        {
            var from = target.color.a;
            return Create(target, duration, Ease.Default, 1, CycleMode.Restart, () => from = target.color.a, t =>
            {
                var color = target.color;
                color.a = from + (endValue - from) * t;
                target.color = color;
            });
        }

        public static Tween AudioVolume(AudioSource target, float endValue, float duration)
        {
            var from = target.volume;
            return Create(target, duration, Ease.Default, 1, CycleMode.Restart, () => from = target.volume, t => target.volume = from + (endValue - from) * t);
        }

        /// <summary>
        /// Returns nothing in this stub, whereas PrimeTween returns the number of tweens completed
        /// and treats a null target as all tweens; here null matches only runners with no target of
        /// their own, such as sequences and delays.
        /// </summary>
        public static void CompleteAll(object onTarget) => Runner.CompleteAll(onTarget);

        private static Tween Create(object target, float duration, Ease ease, int cycles, CycleMode cycleMode, Action begin, Action<float> apply) =>
            new() { _runner = Runner.Start(new() { target = target, duration = duration, ease = ease, cycles = cycles, cycleMode = cycleMode, begin = begin, apply = apply }) };
    }

    public struct Sequence
    {
        private Runner _runner;

        public static Sequence Create() => new() { _runner = Runner.Start(new() { steps = new() }) };

        public Sequence Chain(Tween tween)
        {
            _runner.Chain(tween._runner);
            return this;
        }

        public Sequence ChainCallback(Action callback) => Chain(new() { _runner = new() { onComplete = callback } });

        public Sequence ChainDelay(float duration) => Chain(new() { _runner = new() { duration = duration } });
    }
}
