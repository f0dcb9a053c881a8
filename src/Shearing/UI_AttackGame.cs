/*
 * Runs the aiming mini-game for an item. ShowAim opens the panel with a scale-in and a heartbeat
 * sound. ShowPoint then picks one of three target arcs and starts the red point sweeping.
 * OnBtnAimClick stops the sweep and checks whether the point's angle lies in the chosen arc. A hit
 * hands the item to the parent UI_ItemPanel through GetDestroyMsg; a miss consumes the item's
 * property, hides the panel and plays a short failure animation, while cancel shrinks the panel
 * away instead.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

namespace Shearing
{
    /// <summary>
    /// A closed arc in degrees, in the signed range the angle has after the wrap in OnBtnAimClick,
    /// for example -34 to -4.
    /// </summary>
    public class AimRange
    {
        public float minAngle;
        public float maxAngle;

        public AimRange(float min, float max)
        {
            this.minAngle = min;
            this.maxAngle = max;
        }
    }
    public class UI_AttackGame : UIBase
    {
        private GameObject aimBg;
        public GameObject point;
        private GameObject btn_cancel;
        private Image[] rangeImg;
        private AimRange[] rangeAngle;

        /// <summary>
        /// Bounds of the point's sweep; maxAngle is also the threshold for wrapping the rotation
        /// that is read back when the player fires.
        /// </summary>
        private float minAngle = -45;
        private float maxAngle = 45;
        /// <summary>
        /// Index of the arc picked in ShowPoint; it indexes both rangeAngle and rangeImg.
        /// </summary>
        private int curRangeIndex;
        private Tweener aimTween;

        private UI_Item item;
        private Button btn_aim;
        public UI_AttackGame()
        {

        }

        /// <summary>
        /// Reuses an existing root if one is set, otherwise loads the prefab under the shared
        /// canvas; the panel stays hidden until ShowAim.
        /// </summary>
        protected override void OnInitial()
        {
            if (_root == null)
            {
                _root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_AttackGame"), UITool.CanvasGo.transform).transform;
            }
            aimBg = _root.Find("AimBg").gameObject;
            point = _root.Find("point").gameObject;
            btn_cancel = _root.Find("Btn_cancel").gameObject;
            rangeImg = _root.Find("Range").GetComponentsInChildren<Image>();
            btn_aim = aimBg.GetComponent<Button>();
            btn_aim.onClick.AddListener(OnBtnAimClick);
            btn_cancel.GetComponent<Button>().onClick.AddListener(OnCancelBtnClick);

            // The three arcs match the Image children under "Range" by index, so those children
            // must come in the same order and number at least three.
            rangeAngle = new AimRange[]
            {
                new AimRange(-6,24), new AimRange(-34,-4), new AimRange(2,32)
            };

            _root.gameObject.SetActive(false);
        }

        public void OnBtnAimClick()
        {
            // Stopping the sweep first makes the angle read below the one where the player
            // clicked; disabling cancel and aim blocks a second shot.
            aimTween.Kill();
            btn_cancel.SetActive(false);
            btn_aim.enabled = false;


            AudioManager.PlayEffect("发射", false);
            AudioManager.PlayBg("战斗配乐");
            //检查是否射中
            var curAim = point.transform.localEulerAngles.z;
            // localEulerAngles reports z in 0 to 360, so a point at -20 degrees reads 340;
            // anything over 45 is shifted down by 360, giving -20, which lies inside arc 1 (-34 to
            // -4) and counts as a hit.
            if (curAim > maxAngle) curAim -= 360;
            if (curAim >= rangeAngle[curRangeIndex].minAngle && curAim <= rangeAngle[curRangeIndex].maxAngle)
            {
                (GetParent() as UI_ItemPanel).GetDestroyMsg(item);
            }
            else
            {
                item.ConsumeProperty();
                // A miss hides the panel at once, without the scale-out used by cancel.
                _root.gameObject.SetActive(false);
                GetParent().FindChild<UI_ItemPanel>().animShaderObj.SetActive(false);
                GameObject failedAnim = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_AimFailed"), UITool.CanvasGo.transform);
                AudioManager.PlayEffect("失败", false);
                // The failure animation object removes itself after 1.5 seconds.
                GameObject.Destroy(failedAnim, 1.5f);
            }
        }

        private void OnCancelBtnClick()
        {
            aimTween.Kill();
            btn_cancel.SetActive(false);
            // Shrinks to zero before hiding; ShowAim scales back to one, so the panel reopens at
            // full size.
            _root.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
            {
                _root.gameObject.SetActive(false);
                GetParent().FindChild<UI_ItemPanel>().animShaderObj.SetActive(false);
                AudioManager.PlayBg("战斗配乐");
            });
        }

        /// <summary>
        /// UI缩放动画
        /// </summary>
        public void ShowAim()
        {
            _root.gameObject.SetActive(true);
            btn_aim.enabled = true;
            // The cancel button appears only after the 0.3 second scale-in, and never for a
            // beginner.
            _root.DOScale(Vector3.one, 0.3f).OnComplete(() =>
            {
                if (GameInfo.Instance().isBeginner)
                {
                    btn_cancel.SetActive(false);
                }
                else
                {
                    btn_cancel.SetActive(true);
                }
            });
            AudioManager.PlayBg(string.Empty);
            AudioManager.PlayEffect("心跳", true);
            _root.SetAsLastSibling();
            // btn_aim is this same Button on aimBg, so after ShowAim the point, the arcs and
            // aiming all stay off until ShowPoint is called.
            point.SetActive(false);
            _root.Find("Range").gameObject.SetActive(false);
            aimBg.GetComponent<Button>().enabled = false;
        }

        /// <summary>
        /// 显示可射击范围与跳动的红点
        /// </summary>
        /// <param name="item"></param>
        public void ShowPoint(UI_Item item)
        {
            // Kept so the hit or miss in OnBtnAimClick acts on this item.
            this.item = item;
            point.SetActive(true);
            _root.Find("Range").gameObject.SetActive(true);
            aimBg.GetComponent<Button>().enabled = true;
            //随机设置瞄准范围
            curRangeIndex = UnityEngine.Random.Range(0, rangeAngle.Length);
            // Hides every arc image, then shows only the chosen one.
            foreach (Image image in rangeImg)
            {
                image.enabled = false;
            }
            rangeImg[curRangeIndex].enabled = true;
            //设置红点自动旋转
            AutoRotate();
        }

        /// <summary>
        /// 红点旋转，模拟点在瞄准镜上左右变换
        /// </summary>
        private void AutoRotate()
        {
            // Killing any earlier sweep keeps two tweens from driving the point at once.
            aimTween.Kill();
            // Restarts at 45 degrees and sweeps linearly to -45 in 1.5 seconds, 60 degrees per
            // second, then back, looping without end (-1) until killed.
            point.transform.localEulerAngles = new Vector3(0, 0, maxAngle);
            float time = 1.5f;
            aimTween = point.transform.DOLocalRotate(new Vector3(0, 0, minAngle), time).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
