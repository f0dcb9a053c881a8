/*
 * Moves three assigned cloud transforms across the view without end. On Awake each one gets a
 * random height. Each then starts a 20-second linear DOTween move along local X that jumps back to
 * its starting x at the end of every loop. Two clouds head towards +4000 and one towards -4000. At
 * the end of each loop the cloud's height is picked again, so the clouds do not retrace the same
 * line.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Shearing
{
    public class Random_cloud : MonoBehaviour
    {

        [SerializeField]
        private Transform cloudTrans1;

        [SerializeField]
        private Transform cloudTrans2;

        [SerializeField]
        private Transform cloudTrans3;

        // Use this for initialization
        void Awake()
        {
            // The integer overload of Random.Range returns a whole number from -360 to 359; x and
            // z are left unchanged.
            cloudTrans1.transform.localPosition = new Vector3(cloudTrans1.transform.localPosition.x, Random.Range(-360, 360), cloudTrans1.transform.localPosition.z);
            cloudTrans2.transform.localPosition = new Vector3(cloudTrans2.transform.localPosition.x, Random.Range(-360, 360), cloudTrans2.transform.localPosition.z);
            cloudTrans3.transform.localPosition = new Vector3(cloudTrans3.transform.localPosition.x, Random.Range(-360, 360), cloudTrans3.transform.localPosition.z);

            // SetLoops(-1) repeats without end, and OnStepComplete runs at the end of each loop to
            // pick a new height for the next pass.
            cloudTrans1.DOLocalMoveX(4000, 20).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnStepComplete(() =>
            {
                cloudTrans1.transform.localPosition = new Vector3(cloudTrans1.transform.localPosition.x, Random.Range(-360, 360), cloudTrans1.transform.localPosition.z);
            });

            // This cloud travels the other way, towards local x -4000.
            cloudTrans2.DOLocalMoveX(-4000, 20).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnStepComplete(() =>
            {
                cloudTrans2.transform.localPosition = new Vector3(cloudTrans2.transform.localPosition.x, Random.Range(-360, 360), cloudTrans2.transform.localPosition.z);

            });

            cloudTrans3.DOLocalMoveX(4000, 20).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnStepComplete(() =>
            {
                cloudTrans3.transform.localPosition = new Vector3(cloudTrans3.transform.localPosition.x, Random.Range(-360, 360), cloudTrans3.transform.localPosition.z);
            });
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
