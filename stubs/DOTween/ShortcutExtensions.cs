// Working replacement of DOTween (DG.Tweening): the DO... shortcuts on transforms, UI parts and scroll rects that the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener To(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Tweener t = new Tweener();
            t.target = target;
            t.get = get;
            t.set = set;
            t.b = end;
            t.duration = duration;
            return t;
        }

        // A single value, carried in x.
        static Tweener To(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return To(target, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0), duration);
        }

        static Vector3 X(Vector3 v, float x)
        {
            return new Vector3(x, v.y, v.z);
        }

        static Vector3 Y(Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration)
        {
            return To(tr, () => tr.localScale, v => tr.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform tr, float endValue, float duration)
        {
            return tr.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform tr, float endValue, float duration)
        {
            return To(tr, () => tr.localScale.x, x => tr.localScale = X(tr.localScale, x), endValue, duration);
        }

        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration)
        {
            return To(tr, () => tr.position, v => tr.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform tr, float endValue, float duration)
        {
            return To(tr, () => tr.position.x, x => tr.position = X(tr.position, x), endValue, duration);
        }

        public static Tweener DOMoveY(this Transform tr, float endValue, float duration)
        {
            return To(tr, () => tr.position.y, y => tr.position = Y(tr.position, y), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration)
        {
            return To(tr, () => tr.localPosition, v => tr.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform tr, float endValue, float duration)
        {
            return To(tr, () => tr.localPosition.x, x => tr.localPosition = X(tr.localPosition, x), endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform tr, float endValue, float duration)
        {
            return To(tr, () => tr.localPosition.y, y => tr.localPosition = Y(tr.localPosition, y), endValue, duration);
        }

        // Fast turns the shortest way to the end angles; FastBeyond360 tweens the angles as given.
        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Tweener t = To(tr, () => tr.eulerAngles, v => tr.eulerAngles = v, endValue, duration);
            t.nearAngles = mode == RotateMode.Fast;
            return t;
        }

        public static Tweener DOLocalRotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Tweener t = To(tr, () => tr.localEulerAngles, v => tr.localEulerAngles = v, endValue, duration);
            t.nearAngles = mode == RotateMode.Fast;
            return t;
        }

        /// <summary>
        /// pathType and pathMode are not read, so every path is straight segments in 3D from the
        /// current position.
        /// </summary>
        public static Tweener DOPath(this Transform tr, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            PathTweener t = new PathTweener();
            t.target = tr;
            t.get = () => tr.position;
            t.set = v => tr.position = v;
            t.path = path;
            t.duration = duration;
            return t;
        }

        static Tweener Shake(Transform tr, Func<Vector3> get, Action<Vector3> set, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            ShakeTweener t = new ShakeTweener();
            t.target = tr;
            t.get = get;
            t.set = set;
            t.b = strength;
            t.duration = duration;
            t.vibrato = vibrato;
            t.fadeOut = fadeOut;
            t.ease = Ease.Linear;
            return t;
        }

        // Jitters the local position; randomness and snapping are taken but not used.
        public static Tweener DOShakePosition(this Transform tr, float duration, float strength, int vibrato, float randomness, bool snapping = false, bool fadeOut = true)
        {
            return Shake(tr, () => tr.localPosition, v => tr.localPosition = v, duration, new Vector3(strength, strength, strength), vibrato, fadeOut);
        }

        public static Tweener DOShakeRotation(this Transform tr, float duration, Vector3 strength)
        {
            // DOTween's DOShakeRotation takes optional vibrato, randomness and fadeOut. Here
            // vibrato is fixed at 10 and fade-out is always on, and no randomness is taken.
            return Shake(tr, () => tr.localEulerAngles, v => tr.localEulerAngles = v, duration, strength, 10, true);
        }

        public static Tweener DOAnchorPos(this RectTransform rt, Vector2 endValue, float duration)
        {
            return To(rt, () => new Vector3(rt.anchoredPosition.x, rt.anchoredPosition.y, 0), v => rt.anchoredPosition = new Vector2(v.x, v.y), new Vector3(endValue.x, endValue.y, 0), duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform rt, float endValue, float duration)
        {
            return To(rt, () => rt.anchoredPosition.x, x => rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform rt, float endValue, float duration)
        {
            return To(rt, () => rt.anchoredPosition.y, y => rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y), endValue, duration);
        }

        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return To(g, () => g.color.a, x =>
            {
                Color c = g.color;
                c.a = x;
                g.color = c;
            }, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup cg, float endValue, float duration)
        {
            return To(cg, () => cg.alpha, x => cg.alpha = x, endValue, duration);
        }

        public static Tweener DOValue(this Slider s, float endValue, float duration)
        {
            return To(s, () => s.value, x => s.value = x, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image img, float endValue, float duration)
        {
            return To(img, () => img.fillAmount, x => img.fillAmount = x, endValue, duration);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect sr, float endValue, float duration)
        {
            return To(sr, () => sr.horizontalNormalizedPosition, x => sr.horizontalNormalizedPosition = x, endValue, duration);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect sr, float endValue, float duration)
        {
            return To(sr, () => sr.verticalNormalizedPosition, x => sr.verticalNormalizedPosition = x, endValue, duration);
        }

        public static Tweener DOText(this Text text, string endValue, float duration)
        {
            // There are no rich-text or scramble options here, unlike DOTween's DOText, so any
            // tags in the end text are typed out one character at a time.
            TextTweener t = new TextTweener();
            t.target = text;
            t.text = text;
            t.to = endValue ?? "";
            t.duration = duration;
            return t;
        }
    }
}
