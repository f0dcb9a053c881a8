// Working replacement of DOTween (DG.Tweening): the chained settings and controls the game calls on tweens.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Plays from the given value to the current one, which the target takes at once.
        public static T From<T>(this T t) where T : Tweener
        {
            t.isFrom = true;
            t.a = t.b;
            t.b = t.get();
            t.set(t.a);
            return t;
        }

        // Stops without completing; complete true first jumps to the end. Null or dead tweens are ignored.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete && !t.done)
            {
                if (t.loops < 0)
                {
                    t.loops = t.completedLoops + 1;
                }
                t.Goto(float.MaxValue);
            }
            t.active = false;
        }
    }
}
