// Stand-in for the DOTween tweening package (DG.Tweening): DOTween.To tweens moved each frame by EngineHost.Updated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    /// <summary>
    /// Only three of the package's many eases exist here; OutQuad is the default, as it is in
    /// DOTween.
    /// </summary>
    public enum Ease { OutQuad, InCubic, OutCubic }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target, id;
        internal float delay, duration, position;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal bool started, killed;

        protected abstract void Begin();
        protected abstract void Apply(float t);

        // Advances by dt seconds; returns true once the tween has finished.
        internal bool Advance(float dt)
        {
            if (!started)
            {
                if (delay > dt) { delay -= dt; return false; }
                dt -= delay;
                delay = 0;
                Begin();
                started = true;
            }
            position += dt;
            while (position >= duration - 1e-5f)
            {
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) { Finish(); return true; }
                position = Math.Max(0, position - duration);
                if (duration <= 0) break;
            }
            Apply(Forward(completedLoops) ? Eval(position / duration) : Eval(1 - position / duration));
            return false;
        }

        bool Forward(int loop) { return loopType == LoopType.Restart || loop % 2 == 0; }

        internal void Finish()
        {
            if (!started) { Begin(); started = true; }
            int last = loops < 0 ? completedLoops : loops - 1;
            Apply(Forward(last) ? Eval(1) : Eval(0));
            killed = true;
            if (onComplete != null) onComplete();
        }

        float Eval(float t)
        {
            float u = 1 - t;
            switch (ease)
            {
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - u * u * u;
                default: return t * (2 - t);
            }
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T startValue;
        readonly T endValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        protected override void Begin() { startValue = getter(); }
        protected override void Apply(float t) { setter(lerp(startValue, endValue, t)); }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            EngineHost.Updated += Update;
            EngineHost.WorldReset += () => { foreach (Tween t in tweens) t.killed = true; tweens.Clear(); };
        }

        static Tweener Add<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var t = new TweenerCore<T>(getter, setter, endValue, duration, lerp);
            tweens.Add(t);
            return t;
        }

        /// <summary>
        /// The package has To overloads for more value types, such as Vector4 and Rect; only these
        /// five exist here.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        // Kills the tweens whose target or id is targetOrId; with complete they first jump to their end and fire OnComplete.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !(Equals(t.target, targetOrId) || Equals(t.id, targetOrId))) continue;
                n++;
                if (complete) t.Finish();
                t.killed = true;
            }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        /// <summary>
        /// Every tween moves by Time.deltaTime; the package's global DOTween.timeScale and its
        /// per-tween time scale have no counterpart here.
        /// </summary>
        static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                // As the package's safe mode does, a tween that throws is killed and the others go on.
                try { if (t.Advance(Time.deltaTime)) t.killed = true; }
                catch (Exception e) { t.killed = true; Debug.LogException(e); }
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    /// <summary>
    /// SetEase here takes only an Ease value, while the package also has overloads taking an
    /// AnimationCurve or a custom ease function; settings such as SetAutoKill and SetUpdate are
    /// absent.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
