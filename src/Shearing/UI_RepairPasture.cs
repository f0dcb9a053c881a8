/*
 * A repair panel that shows a pasture's condition before and after repair, along with the wool
 * cost. It then asks the server to repair the pasture. ShowRepair must run first: it opens the
 * panel and stores the PastureController that OnRepairPastureBtnClick later reads. The displayed
 * figures come from GameInfo's myPasture, and a successful reply updates the controller's pasture
 * and the building panel. Hide and Display animate the "Bg" child and keep the close button
 * disabled while each tween runs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJson;
using System.Collections.Generic;
using System;

namespace Shearing
{
    //修复牧场窗口
    public class UI_RepairPasture : UIBase
    {
        /// <summary>
        /// Set by ShowRepair; while it is null, the repair button does nothing.
        /// </summary>
        private PastureController pastureController;

        private Image img_before;
        private Image img_after;
        private Text text_before;
        private Text text_after;

        private Button btn_repair;
        private Button btn_close;
        private Text text_wool;

		public UI_RepairPasture()
		{
		}


		/// <summary>
		/// Loads the prefab only when no root was supplied, then caches the child widgets by path
		/// and wires both buttons.
		/// </summary>
		protected override void OnInitial()
        {
            if (_root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Building/UI_RepairPanel");
                _root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            }
            // Starts hidden whether the root was just created or already existed; ShowRepair makes
            // it visible.
            _root.gameObject.SetActive(false);

            img_before = _root.transform.Find("Bg/LvBefore").GetComponent<Image>();
            text_before = img_before.transform.Find("Text").GetComponent<Text>();
            img_after = _root.transform.Find("Bg/LvAfter").GetComponent<Image>();
            text_after = img_after.transform.Find("Text").GetComponent<Text>();

            btn_repair = _root.transform.Find("Bg/RepairButton").GetComponent<Button>();
            btn_close = _root.transform.Find("Bg/Close").GetComponent<Button>();
            text_wool = btn_repair.transform.Find("Wool").GetComponent<Text>();

            btn_repair.onClick.AddListener(OnRepairPastureBtnClick);
            btn_close.onClick.AddListener(Hide);
        }

        /// <summary>
        /// Opens the panel before storing the controller and filling in the images and texts, so
        /// the open tween plays while the content updates.
        /// </summary>
        public void ShowRepair(PastureController pastureController)
        {
            AudioManager.PlayBtnClick();
            Display();
            this.pastureController = pastureController;

            // The "before" sprite path combines the pasture level with the controller's damage
            // state cast to int, while the "after" path always uses a damage segment of 1. The
            // integrity percentage is floored, so durability 45 of a maximum 60 gives 45/60*100 =
            // 75, shown as "75%".
            int lv = GameInfo.Instance().myPasture.Lv;
            //显示修复之前的牧场
            img_before.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/1_" + lv + "_" + (int)pastureController.pasture.Damage + "_1");
            //显示修复之后的牧场
            img_after.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/1_" + lv + "_1_1");
            //牧场完好度
            text_before.text = Mathf.FloorToInt(GameInfo.Instance().myPasture.Durability*1f / Constant.GetPastureDurability(GameInfo.Instance().myPasture.Lv) * 100) + "%";
            text_after.text = "100%";
            //修理牧场消耗
            text_wool.text = ((int)((Constant.GetPastureDurability(GameInfo.Instance().myPasture.Lv) - GameInfo.Instance().myPasture.Durability)*5* (100- GameInfo.Instance().PlayerLevel) * 0.01f)).ToString();
        }

        /// <summary>
        /// 修复牧场事件
        /// </summary>
        public void OnRepairPastureBtnClick()
        {
            AudioManager.PlayBtnClick();

            if (pastureController != null)
            {
                // The cost is scaled down by player level, as on the button: max 100, durability
                // 60, level 20 gives 40*5*80*0.01 = 160. At level 100 or above it drops to zero or
                // below.
                int cost = (int)((Constant.GetPastureDurability(GameInfo.Instance().myPasture.Lv) - GameInfo.Instance().myPasture.Durability)*5* (100- GameInfo.Instance().PlayerLevel) * 0.01f);
                // This wool check runs only on the client; on success the wool total is taken from
                // the server reply rather than subtracting the cost locally.
                if (GameInfo.Instance().Wool >= cost)
                {
                    MessageManager.Instance().SendMessage(MessageType.REPAIR_PASTURE,
                    (int code, List<JsonObject> list) => {
                                // Any code other than 200 is ignored, so the panel stays open and
                                // nothing changes.
                                if (code == 200)
                                {
                                    Hide();
                                    AudioManager.PlayEffect("修复音效", false);

                                    // The first reply object's "count" field is the player's new
                                    // wool total.
                                    GameInfo.Instance().Wool = Convert.ToInt32(list[0]["count"]);
                                    pastureController.pasture.Damage = DamageState.intact;
                                    // Restores the controller's pasture to full durability for its
                                    // level, matching the "100%" shown on the panel.
                                    pastureController.pasture.Durability = Constant.GetPastureDurability(GameInfo.Instance().myPasture.Lv);

                                    // The building panel must already exist under the same parent,
                                    // because its pasture-upgrade state, wool animation and
                                    // display are refreshed here.
                                    pastureController.UpdateInfo();
                                    UI_BuildingPanel buildingPanel = GetParent().FindChild<UI_BuildingPanel>();
                                    buildingPanel.ChangePastureUpState(false);
                                    buildingPanel.CostWoolAnim();
                                    buildingPanel.RefreshUI();
                                }
                    }, pastureController.pasture.Id.ToString());
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("羊毛数量不足");
                }
             
            }
        }

        //关闭界面
        public override void Hide()
        {
            AudioManager.PlayBtnClick();
            Transform bgGo = _root.transform.Find("Bg");
            if (_root != null)
            {
                // Blocks a second close click while the 0.4s shrink tween plays.
                btn_close.interactable = false;
                bgGo.localScale = Vector3.one;
                bgGo.DOScale(Vector3.zero, 0.4f).OnComplete(() =>
                {
                    btn_close.interactable = true;
                    _root.gameObject.SetActive(false);
                    // Resets the scale after hiding so the next Display starts from full size.
                    bgGo.localScale = Vector3.one;
                });
            }
        }

        //显示打开的界面
        public override void Display()
        {
            AudioManager.PlayBtnClick();
            if (_root != null)
            {
                _root.gameObject.SetActive(true);
                // Brings the panel in front of sibling UI under the canvas.
                _root.SetAsLastSibling();
                btn_close.interactable = false;
                RectTransform bgGo = _root.transform.Find("Bg").GetComponent<RectTransform>();
                // From() makes the background slide from y = 720 back to its layout position over
                // 0.4s; close is re-enabled when it lands.
                bgGo.DOAnchorPosY(720, 0.4f).From().OnComplete(() =>
                {
                    btn_close.interactable = true;
                });
            }
        }
    }
}
