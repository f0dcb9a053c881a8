/*
 * Plays an endless bounce on a loading image: it rises, spins and grows, then falls back, spins
 * and shrinks, then switches to the next color. The static Instance points at the most recently
 * awakened LoadAnim, and BeginLoad starts the animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class LoadAnim : MonoBehaviour
    {
        private static LoadAnim _instance;
        public static LoadAnim Instance
        {
            get
            {
                return _instance;
            }
        }


        public Image image;

        public Color[] colors;

        private int colorIndex;

        public float durationTime = 3;

        private void Awake()
        {
            _instance = this;
        }

        public void BeginLoad()
        {
            image.color = colors[colorIndex];
            // With durationTime 3, the first 1.5 s moves to local y 300 while making a full turn
            // and scaling to 1.1, all easing out; inserting at 0 runs these alongside the first
            // Append.
            Sequence mySeq = DOTween.Sequence();
            mySeq.Append(image.transform.DOLocalMoveY(300, durationTime / 2).SetEase(Ease.OutQuad));
            mySeq.Insert(0, image.transform.DOLocalRotate(new Vector3(0, 0, 360), durationTime / 2, RotateMode.FastBeyond360).SetEase(Ease.OutQuad));
            mySeq.Insert(0, image.transform.DOScale(Vector3.one * 1.1f, durationTime / 2).SetEase(Ease.OutQuad));


            mySeq.Append(image.transform.DOLocalMoveY(0, durationTime / 2).SetEase(Ease.InQuad));
            // Inserted at durationTime / 2, where the first Append ends, so the second turn and
            // the shrink to 0.9 run alongside the fall back to y 0.
            mySeq.Insert(durationTime / 2, image.transform.DOLocalRotate(new Vector3(0, 0, 360), durationTime / 2, RotateMode.FastBeyond360).SetEase(Ease.InQuad));
            mySeq.Insert(durationTime / 2, image.transform.DOScale(Vector3.one * (0.9f), durationTime / 2).SetEase(Ease.InQuad));

            mySeq.AppendCallback(() =>
            {
                // Cycles 0, 1, 2, 0, so colors needs at least three entries, and entries past
                // index 2 are never used.
                colorIndex = colorIndex == 2 ? 0 : ++colorIndex;
                image.color = colors[colorIndex];
            });

            // -1 repeats forever; each BeginLoad call starts another such sequence on the same
            // transform.
            mySeq.SetLoops(-1);
        }
    }

}
