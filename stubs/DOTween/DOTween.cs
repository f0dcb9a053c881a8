// Working replacement of DOTween (DG.Tweening): the tween engine (tweens, sequences, eases, loops), run on the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these nine eases exist here, where DOTween's Ease has many more.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, OutCubic, InQuint, OutQuint, OutSine, InBack, OutBack }

    /// <summary>
    /// DOTween also has Incremental loops, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// DOTween also has WorldAxisAdd and LocalAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    /// <summary>
    /// Only straight segments here, where DOTween's PathType also has curved paths such as
    /// CatmullRom.
    /// </summary>
    public enum PathType { Linear }

    /// <summary>
    /// DOTween's PathMode also has Ignore, TopDown2D and Sidescroller2D, which this stub lacks.
    /// </summary>
    public enum PathMode { Full3D }

    public static class DOTween
    {
        static readonly List<Tween> live = new List<Tween>();
        static DOTweenRunner runner;

        public static Sequence Sequence()
        {
            return new global::DG.Tweening.Sequence();
        }

        internal static void Add(Tween t)
        {
            lock (live)
            {
                live.Add(t);
            }
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
        }

        // One frame: every live root tween (not one driven by a sequence) moves on by dt.
        internal static void Tick(float dt)
        {
            Tween[] now;
            lock (live)
            {
                now = live.ToArray();
            }
            foreach (Tween t in now)
            {
                if (!t.active || t.owner != null)
                {
                    continue;
                }
                if (t.Dead)
                {
                    t.active = false;
                    continue;
                }
                try
                {
                    t.elapsed += dt;
                    t.Goto(t.elapsed);
                }
                catch (Exception e)
                {
                    t.active = false;
                    Debug.LogError("DOTween: " + e);
                }
                if (t.done)
                {
                    t.active = false;
                }
            }
            lock (live)
            {
                live.RemoveAll(t => !t.active || t.owner != null);
            }
        }

        internal static float Eval(Ease e, float f)
        {
            if (f <= 0)
            {
                return 0;
            }
            if (f >= 1)
            {
                return 1;
            }
            const float s = 1.70158f;
            float g = f - 1;
            switch (e)
            {
                case Ease.InQuad: return f * f;
                case Ease.OutQuad: return f * (2 - f);
                case Ease.OutCubic: return g * g * g + 1;
                case Ease.InQuint: return f * f * f * f * f;
                case Ease.OutQuint: return g * g * g * g * g + 1;
                case Ease.OutSine: return (float)Math.Sin(f * Math.PI / 2);
                case Ease.InBack: return f * f * ((s + 1) * f - s);
                case Ease.OutBack: return g * g * ((s + 1) * g + s) + 1;
                default: return f;
            }
        }

        internal static void Call(TweenCallback cb)
        {
            if (cb == null)
            {
                return;
            }
            try
            {
                cb();
            }
            catch (Exception e)
            {
                Debug.LogError("DOTween callback: " + e);
            }
        }
    }

    // Hidden object whose Update drives all tweens.
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback onStart, onStepComplete;
        internal UnityEngine.Object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, started, done;
        internal Sequence owner;

        protected Tween()
        {
            DOTween.Add(this);
        }

        internal float Length
        {
            get { return delay + (loops < 0 ? float.PositiveInfinity : duration * loops); }
        }

        internal bool Dead
        {
            get { return (object)target != null && target == null; }
        }

        internal virtual void Startup()
        {
        }

        // Sets the value for time lt (0..duration) of loop number loop.
        internal abstract void Apply(int loop, float lt);

        // Moves to local time t (delay included), firing the callbacks passed on the way.
        internal void Goto(float t)
        {
            if (done || t < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                DOTween.Call(onStart);
                if (!active)
                {
                    return;
                }
            }
            float p = t - delay;
            bool end = loops > 0 && p >= duration * loops;
            int loop = end ? loops - 1 : duration > 0 ? (int)(p / duration) : 0;
            while (completedLoops < loop)
            {
                Apply(completedLoops, duration);
                completedLoops++;
                DOTween.Call(onStepComplete);
                if (!active)
                {
                    return;
                }
            }
            Apply(loop, end ? duration : p - loop * duration);
            if (end)
            {
                done = true;
                completedLoops++;
                DOTween.Call(onStepComplete);
                DOTween.Call(onComplete);
            }
        }

        internal void Rewind()
        {
            done = false;
            completedLoops = 0;
        }
    }

    // A value tween: a Vector3 (single values in x) from a start to an end.
    public class Tweener : Tween
    {
        internal Func<Vector3> get;
        internal Action<Vector3> set;
        internal Vector3 a, b;
        internal bool isFrom, nearAngles;

        internal override void Startup()
        {
            if (!isFrom)
            {
                a = get();
            }
            if (nearAngles)
            {
                b = new Vector3(Near(a.x, b.x), Near(a.y, b.y), Near(a.z, b.z));
            }
        }

        internal override void Apply(int loop, float lt)
        {
            float f = duration > 0 ? lt / duration : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                f = 1 - f;
            }
            if (!Dead)
            {
                Step(DOTween.Eval(ease, f));
            }
        }

        internal virtual void Step(float e)
        {
            set(Lerp(a, b, e));
        }

        internal static Vector3 Lerp(Vector3 p, Vector3 q, float f)
        {
            return new Vector3(p.x + (q.x - p.x) * f, p.y + (q.y - p.y) * f, p.z + (q.z - p.z) * f);
        }

        // The end angle the shortest way round from the start angle.
        static float Near(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180)
            {
                d -= 360;
            }
            else if (d < -180)
            {
                d += 360;
            }
            return from + d;
        }
    }

    // Types the end text over the old one, character by character.
    internal sealed class TextTweener : Tweener
    {
        internal UnityEngine.UI.Text text;
        internal string from, to;

        internal override void Startup()
        {
            from = text.text ?? "";
        }

        internal override void Step(float e)
        {
            int n = Math.Min(to.Length, (int)Math.Round(to.Length * e));
            text.text = to.Substring(0, n) + (from.Length > n ? from.Substring(n, Math.Min(from.Length, to.Length) - n) : "");
        }
    }

    // Moves from the start position through the waypoints at constant speed.
    internal sealed class PathTweener : Tweener
    {
        internal Vector3[] path;
        Vector3[] pts;
        float[] at;

        internal override void Startup()
        {
            pts = new Vector3[path.Length + 1];
            at = new float[pts.Length];
            pts[0] = get();
            for (int i = 1; i < pts.Length; i++)
            {
                pts[i] = path[i - 1];
                Vector3 d = new Vector3(pts[i].x - pts[i - 1].x, pts[i].y - pts[i - 1].y, pts[i].z - pts[i - 1].z);
                at[i] = at[i - 1] + (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            }
        }

        internal override void Step(float e)
        {
            float s = e * at[at.Length - 1];
            int i = 1;
            while (i < at.Length - 1 && at[i] < s)
            {
                i++;
            }
            if (pts.Length == 1)
            {
                set(pts[0]);
                return;
            }
            float seg = at[i] - at[i - 1];
            set(Lerp(pts[i - 1], pts[i], seg > 0 ? Math.Min(1, (s - at[i - 1]) / seg) : 1));
        }
    }

    // Jitters around the start value (strength per axis), fading out, and ends on it.
    internal sealed class ShakeTweener : Tweener
    {
        static readonly System.Random rng = new System.Random();
        internal int vibrato;
        internal bool fadeOut;
        Vector3[] offs;

        internal override void Startup()
        {
            a = get();
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            offs = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                offs[i] = new Vector3(b.x * R(), b.y * R(), b.z * R());
            }
        }

        static float R()
        {
            return (float)(rng.NextDouble() * 2 - 1);
        }

        internal override void Step(float e)
        {
            int n = offs.Length - 1;
            int i = Math.Min(n - 1, (int)(e * n));
            Vector3 o = Lerp(offs[i], offs[i + 1], e * n - i);
            float k = fadeOut ? 1 - e : 1;
            set(new Vector3(a.x + o.x * k, a.y + o.y * k, a.z + o.z * k));
        }
    }

    internal sealed class CallbackTween : Tween
    {
        internal override void Apply(int loop, float lt)
        {
        }
    }

    // Parts placed on a time line; the sequence drives them and completes when all are done.
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> parts = new List<KeyValuePair<float, Tween>>();
        int curLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        /// <summary>
        /// Only Append, Insert, AppendInterval and AppendCallback place parts here; DOTween's
        /// Sequence also has Join, Prepend, InsertCallback and similar calls.
        /// </summary>
        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        // A sequence that has begun takes no more parts: such a tween plays on its own.
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.owner != null || Locked)
            {
                return this;
            }
            t.owner = this;
            parts.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.Length);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (!Locked)
            {
                duration += interval;
            }
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            CallbackTween c = new CallbackTween();
            c.onComplete = callback;
            return Append(c);
        }

        bool Locked
        {
            get { return started || elapsed > 0 || !active; }
        }

        internal override void Apply(int loop, float lt)
        {
            if (loop != curLoop)
            {
                curLoop = loop;
                foreach (KeyValuePair<float, Tween> p in parts)
                {
                    p.Value.Rewind();
                }
            }
            for (int i = 0; i < parts.Count; i++)
            {
                Tween t = parts[i].Value;
                if (lt >= parts[i].Key && t.active && !t.Dead)
                {
                    t.Goto(lt >= duration ? float.MaxValue : lt - parts[i].Key);
                }
                if (!active)
                {
                    return;
                }
            }
        }
    }
}
