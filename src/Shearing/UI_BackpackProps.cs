/*
 * Shows one backpack entry. InitInfo builds the row under a given parent and fills in the count,
 * name, icon and a frame chosen by rarity. AddBtnClickEvent routes taps to the parent panel's
 * ShowPropInfo, and PlayAnim sets the icon shaking. InitInfo must run first, since the other two
 * use the root and itemTrans it sets.
 */
using Shearing;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_BackpackProps : UIBase
    {
        private Transform itemTrans;
        public UI_BackpackProps()
        {

        }


        public void InitInfo(Property property, Transform parent)
        {
            if(_root == null)
            {
                GameObject goPrefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Backpack/UI_BackpackProps");
                _root = GameObject.Instantiate(goPrefab, parent).transform;
            }

            itemTrans = _root.Find("Bg/Image_Item").transform;
            // Counts above 999 are shown as "999".
            if (property.num <= 999)
            {
                _root.Find("Bg/Text_num").GetComponent<Text>().text = property.num.ToString();
            }
            else
            {
                _root.Find("Bg/Text_num").GetComponent<Text>().text = "999";
            }

            _root.Find("Bg/Name/Text").GetComponent<Text>().text = property.propertyName;
            _root.Find("Bg/Image_Item").GetComponent<Image>().overrideSprite = property.GetImage();
            // The frame sprite name ends in the rarity level as an integer, so a rareLv of 2 loads
            // "Textures/Backpack/frame_2".
            _root.Find("Bg").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Backpack/frame_" + (int)property.rareLv);
        }

        /// <summary>
        /// 为Bg（父物体）添加点击事件
        /// </summary>
        public void AddBtnClickEvent(Property property)
        {
            // Each call adds one more listener, and each listener calls ShowPropInfo on a tap; the
            // parent must be a UI_BackpackPanel.
            _root.Find("Bg").GetComponent<Button>().onClick.AddListener(() =>
            {
                (GetParent() as UI_BackpackPanel).ShowPropInfo(property);
            });
        }

        /// <summary>
        /// 红色道具摇晃动画
        /// </summary>
        public void PlayAnim()
        {
            // One cycle tilts to 10 degrees, swings to -10, returns to 0 and pauses: 0.1 + 0.2 +
            // 0.1 + 0.3 = 0.7 seconds, repeated forever.
            Sequence seq = DOTween.Sequence();
            seq.Append(itemTrans.DORotate(new Vector3(0, 0, 10), 0.1f));
            seq.Append(itemTrans.DORotate(new Vector3(0, 0, -10), 0.2f));
            seq.Append(itemTrans.DORotate(new Vector3(0, 0, 0), 0.1f));
            seq.AppendInterval(0.3f);
            // After each cycle the sequence kills itself if the parent's root is inactive, so it
            // may run up to one more cycle after the panel closes.
            seq.SetLoops(-1).OnStepComplete(() =>
            {
                if (!GetParent().Root.gameObject.activeSelf)
                {
                    seq.Kill();
                }
            });
        }
    }
}
