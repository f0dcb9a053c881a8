/*
 * Drives the pasture building screen: it builds the panel from a prefab, wires five building
 * buttons, a level-up toggle and upgrade and repair popups, and picks sprites by each building's
 * level and damage state. BuildingUpgradeOpen is the entry point; it stores the PastureController,
 * plays the cloud transition in Display and draws every building through RefreshUI. A building
 * click goes through OpenUpPanel, which sends a damaged wall to the repair popup and any other
 * building to the upgrade popup. Upgrade and repair send a server message, and on code 200 the
 * reply updates GameInfo, the pasture, the buttons and the building art. Hide plays the transition
 * again and deactivates the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using SimpleJson;

namespace Shearing
{
    /// <summary>
    /// Screen for viewing, upgrading and repairing pasture buildings, shown and hidden through the
    /// UIBase Display and Hide overrides.
    /// </summary>
    public class UI_BuildingPanel : UIBase
    {
        /// <summary>
        /// Set only by BuildingUpgradeOpen and read by the building button handlers, OpenUpPanel,
        /// ShowRepairPanel, UpgradeBuilding and RepairBuildingButton, so BuildingUpgradeOpen must
        /// run before any of them.
        /// </summary>
        private PastureController pastureContrl;
        private GameObject bgGo;
        private GameObject buildingUpPanel;          //建筑升级面板
        private GameObject buildingUpContent;
        private GameObject buildingImage;            //建筑图片
        private GameObject repairPanel;

        /// <summary>
        /// Sprite keys for these images start with the building ID, so "0" is the pasture itself
        /// and "2_1"/"2_2" are the two wall halves.
        /// </summary>
        private Image img_build_0_0;
        private Image img_build_0_1;
        private Image img_build_0_2;
        private Image img_build_1;
        private Image img_build_2_1;
        private Image img_build_2_2;
        private Image img_build_3;
        private Image img_build_4;
        private Image img_build_5;
        private Image img_before;
        private Image img_after;

        private Toggle toggle_buildingUp;

        private Button btn_buildUp_1;
        private Button btn_buildUp_2;
        private Button btn_buildUp_3;
        private Button btn_buildUp_4;
        private Button btn_buildUp_5;
        private Button btn_exit;
        private Button btn_pastureUp;
        private Button btn_buildingUp;
        private Button btn_closeBuildingUp;
        private Button btn_closeRepair;

        private Text text_des;
        private Text text_buildingCost;

        /// <summary>
        /// Wool counter. It is set directly when the screen opens and rolled through SetValue after
        /// a wool cost.
        /// </summary>
        private ScrollerNumberText text_wool;

        /// <summary>
        /// Cloud transition overlay, looked up by name through UITool rather than under _root, so
        /// it is shared with other screens.
        /// </summary>
        private Transform changeViewAnim;
        /// <summary>
        /// Latest scale tween of the building list, kept so ShowBuildingUpBtn can stop it before
        /// starting another.
        /// </summary>
        private Tweener contentTween;

        /// <summary>
        /// Finds every child by a fixed path under _root, so renaming a node in the prefab makes
        /// the matching GetComponent call throw when the panel initialises.
        /// </summary>
        protected override void OnInitial()
        {
            // The prefab is instantiated only when no root exists yet, and it is parented to the
            // shared canvas.
            if (_root == null)
            {
                GameObject goPrefab = (GameObject)Resources.Load("Prefabs/UI_MapScene/UI_Building/UI_BuildingPanel");
                _root = GameObject.Instantiate(goPrefab, UITool.CanvasGo.transform).transform;
            }
            changeViewAnim = UITool.FindUIGO("ChangeViewAnim").transform;
            // The root starts inactive. Display plays its transition only while the root is
            // inactive, so the first open is animated.
            _root.gameObject.SetActive(false);
            bgGo = _root.Find("Bg").gameObject;
            buildingUpPanel = this._root.Find("Bg/BuildingUpPanel").gameObject;
            buildingUpContent = this._root.Find("Bg/Content").gameObject;
            buildingImage = this._root.Find("Bg/Building").gameObject;
            repairPanel = this._root.Find("Bg/RepairPanel").gameObject;

            img_before = this._root.Find("Bg/BuildingUpPanel/Bg/Image_before").GetComponent<Image>();
            img_after = this._root.Find("Bg/BuildingUpPanel/Bg/Image_after").GetComponent<Image>();

            img_build_1 = this.buildingImage.transform.Find("1").GetComponent<Image>();
            img_build_2_1 = this.buildingImage.transform.Find("2_1").GetComponent<Image>();
            img_build_2_2 = this.buildingImage.transform.Find("2_2").GetComponent<Image>();
            img_build_3 = this.buildingImage.transform.Find("3").GetComponent<Image>();
            img_build_4 = this.buildingImage.transform.Find("4").GetComponent<Image>();
            img_build_5 = this.buildingImage.transform.Find("5").GetComponent<Image>();
            img_build_0_0 = this.buildingImage.transform.Find("Pasture/main").GetComponent<Image>();
            img_build_0_1 = this.buildingImage.transform.Find("Pasture/Image1").GetComponent<Image>();
            img_build_0_2 = this.buildingImage.transform.Find("Pasture/Image2").GetComponent<Image>();

            toggle_buildingUp = this._root.Find("Bg/Toggle_LvUp").GetComponent<Toggle>();

            btn_buildUp_1 = this._root.Find("Bg/Content/Btn_1").GetComponent<Button>();
            btn_buildUp_2 = this._root.Find("Bg/Content/Btn_2").GetComponent<Button>();
            btn_buildUp_3 = this._root.Find("Bg/Content/Btn_3").GetComponent<Button>();
            btn_buildUp_4 = this._root.Find("Bg/Content/Btn_4").GetComponent<Button>();
            btn_buildUp_5 = this._root.Find("Bg/Content/Btn_5").GetComponent<Button>();
            btn_exit = this._root.Find("Bg/Btn_exit").GetComponent<Button>();
            btn_pastureUp = this._root.Find("Bg/Btn_PastureUp").GetComponent<Button>();
            btn_buildingUp = this._root.Find("Bg/BuildingUpPanel/Bg/Btn_Up").GetComponent<Button>();
            btn_closeBuildingUp = this._root.Find("Bg/BuildingUpPanel/Bg/Btn_Close").GetComponent<Button>();
            btn_closeRepair = this._root.Find("Bg/RepairPanel/Bg/Btn_Close").GetComponent<Button>();

            text_des = this._root.Find("Bg/BuildingUpPanel/Bg/Text_des").GetComponent<Text>();
            text_buildingCost = this._root.Find("Bg/BuildingUpPanel/Bg/Btn_Up/price").GetComponent<Text>();

            text_wool = this._root.Find("Bg/WhiteWoolframe/Text").GetComponent<ScrollerNumberText>();

            // The building list starts hidden with an X scale of zero, so the first toggle-on
            // grows it from nothing.
            this.buildingUpContent.SetActive(false);

            this.buildingUpContent.transform.localScale = new Vector3(0, 1, 1);

            // Both popups stay hidden until OpenUpPanel or ShowRepairPanel opens them.
            this.buildingUpPanel.gameObject.SetActive(false);
            this.repairPanel.SetActive(false);

            // Each lambda reads pastureContrl at click time, so it acts on the controller from the
            // latest BuildingUpgradeOpen. Buttons 1 to 5 map to BigGun, CityWall, Fence, WareHouse
            // and Meadow, which carry the IDs "1" to "5" used by the switches below.
            this.btn_buildUp_1.onClick.AddListener(() =>
            {
                OpenUpPanel(pastureContrl.pasture.BigGun);
            });
            this.btn_buildUp_2.onClick.AddListener(() =>
            {
                OpenUpPanel(pastureContrl.pasture.CityWall);
            });
            this.btn_buildUp_3.onClick.AddListener(() =>
            {
                OpenUpPanel(pastureContrl.pasture.Fence);
            });
            this.btn_buildUp_4.onClick.AddListener(() =>
            {
                OpenUpPanel(pastureContrl.pasture.WareHouse);
            });
            this.btn_buildUp_5.onClick.AddListener(() =>
            {
                OpenUpPanel(pastureContrl.pasture.Meadow);
            });
            // The toggle alone opens and closes the building list. OpenUpPanel and Hide also close
            // it by clearing the toggle.
            this.toggle_buildingUp.onValueChanged.AddListener(ShowBuildingUpBtn);
            this.btn_exit.onClick.AddListener(Hide);
            this.btn_closeBuildingUp.onClick.AddListener(CloseBuildingUpPanel);
            this.btn_closeRepair.onClick.AddListener(CloseRepairPanel);
            this.btn_pastureUp.onClick.AddListener(OpenPastureUpPanel);
            this._root.Find("Bg/Btn_Info").GetComponent<Button>().onClick.AddListener(OpenInfoPanel);
            this._root.Find("Bg/RepairPanel/Bg/Btn_repair").GetComponent<Button>().onClick.AddListener(RepairBuildingButton);
        }

        /// <summary>
        /// 从toggle点击按钮控制显示隐藏
        /// </summary>
        /// <param name="isOn"></param>
        public void ShowBuildingUpBtn(bool isOn)
        {
            AudioManager.PlayBtnClick();
            // A running open or close tween is stopped first, so a close that is still running
            // cannot hide the list after it opens again.
            contentTween.Kill();

            // Icons and labels are rebuilt from GameInfo on every open, so changes made elsewhere
            // appear the next time the list opens.
            if (isOn)                                     //打开建筑升级界面
            {
                btn_buildUp_1.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/1_" + GameInfo.Instance().myPasture.BigGun.Lv);
                // The wall icon key also holds the damage state as an integer. A level 3 wall
                // whose state converts to 1 loads "UpIcon/2_3_1".
                btn_buildUp_2.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_" + (int)GameInfo.Instance().myPasture.CityWall.Damage);
                btn_buildUp_3.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/3_" + GameInfo.Instance().myPasture.Fence.Lv);
                btn_buildUp_4.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/4_" + GameInfo.Instance().myPasture.WareHouse.Lv);
                btn_buildUp_5.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/5_" + GameInfo.Instance().myPasture.Meadow.Lv);

                btn_buildUp_1.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.BigGun.Lv;
                btn_buildUp_3.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.Fence.Lv;
                btn_buildUp_4.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.WareHouse.Lv;
                btn_buildUp_5.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.Meadow.Lv;

                // A damaged wall shows a repair label and a different outline colour instead of
                // its level. The intact colour here matches the one set after an upgrade or a
                // repair.
                if (GameInfo.Instance().myPasture.CityWall.Damage != WallState.intact)
                {
                    btn_buildUp_2.GetComponentInChildren<Text>().text = "修复";
                    btn_buildUp_2.GetComponentInChildren<Outline>().effectColor = new Color(10.019608f, 0f, 0f, 0.5019608f);
                }
                else
                {
                    btn_buildUp_2.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.CityWall.Lv;
                    btn_buildUp_2.GetComponentInChildren<Outline>().effectColor = new Color(0.08235294f, 0.29803923f, 0.93333334f, 0.5019608f);
                }

                // The scale is reset to zero before the tween so the list always grows from
                // closed, even if a close was cut short.
                this.buildingUpContent.transform.localScale = new Vector3(0, 1, 1);
                this.buildingUpContent.SetActive(true);
                contentTween = this.buildingUpContent.transform.DOScaleX(1, 0.2f);
            }
            else                                               //关闭
            {
                // Closing always shrinks from full width, and the list is deactivated only when
                // the shrink finishes.
                this.buildingUpContent.transform.localScale = Vector3.one;
                contentTween = this.buildingUpContent.transform.DOScaleX(0, 0.2f).OnComplete(() =>
                {
                    this.buildingUpContent.SetActive(false);
                });
            }
        }

        /// <summary>
        /// 关闭建筑升级面板
        /// </summary>
        public void CloseBuildingUpPanel()
        {
            // HideBuildingUpPanel holds the closing animation without the click sound, so the
            // upgrade success path can reuse it quietly.
            AudioManager.PlayBtnClick();
            HideBuildingUpPanel();
        }
        /// <summary>
        /// Used by the close button and after a successful upgrade. It disables the close button
        /// and leaves it disabled; OpenUpPanel turns it back on when its grow tween finishes.
        /// </summary>
        private void HideBuildingUpPanel()
        {
            btn_closeBuildingUp.interactable = false;
            // Bg is reset to full size first so the InBack shrink always runs over its full range
            // before the popup is deactivated.
            this.buildingUpPanel.transform.Find("Bg").localScale = Vector3.one;
            this.buildingUpPanel.transform.Find("Bg").DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                this.buildingUpPanel.gameObject.SetActive(false);
            });
        }
        /// <summary>
        /// 关闭修复面板
        /// </summary>
        public void CloseRepairPanel()
        {
            AudioManager.PlayBtnClick();
            // The close button stays off during the 0.3 s shrink so a second click cannot start
            // another tween, and it is turned back on once the panel is hidden.
            this.btn_closeRepair.interactable = false;
            this.repairPanel.transform.Find("Bg").localScale = Vector3.one;
            this.repairPanel.transform.Find("Bg").DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                this.repairPanel.gameObject.SetActive(false);
                btn_closeRepair.interactable = true;
            });
        }

        /// <summary>
        /// Stores the controller before Display and RefreshUI, because both the button handlers and
        /// the popups read it. RefreshUI runs without animation, so every building sprite is set at
        /// once while the clouds still cover the screen.
        /// </summary>
        public void BuildingUpgradeOpen(PastureController pastureContrl)
        {
            this.pastureContrl = pastureContrl;
            this.Display();
            this.RefreshUI();
            // The wool text is assigned directly here with no roll. Later changes go through
            // CostWoolAnim.
            text_wool.text = GameInfo.Instance().Wool.ToString();
            // The label on the pasture upgrade button is shown only while the pasture is damaged.
            if (GameInfo.Instance().myPasture.Damage != DamageState.intact)
            {
                ChangePastureUpState(true);
            }
            else
            {
                ChangePastureUpState(false);
            }
        }

        /// <summary>
        /// 刷新建筑
        /// </summary>
        public void RefreshUI(bool hasAnim = false, int index = 0)
        {
            // Without animation, every building sprite is set at once. With animation, only the
            // building chosen by index changes: after a 0.7 s delay it shrinks or fades out over
            // 0.3 s, takes the new sprite in OnComplete and comes back over 0.3 s. An index
            // outside 0 to 5 changes nothing.
            if (hasAnim)
            {
                float time = 0.7F;
                switch (index)
                {
                    // The pasture's main image key combines level and damage, for example
                    // "0_2_1_0" for level 2 with damage value 1. The two side parts depend only on
                    // damage.
                    case 0:
                        this.img_build_0_0.transform.DOScale(Vector3.zero, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_0_0.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
                            // The sprite is swapped in the same callback that starts the grow
                            // tween, while the scale is still zero, so the old art is never shown
                            // growing back.
                            this.img_build_0_0.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				            {
					            "Textures/PastureImg/Building/0_",
					            GameInfo.Instance().myPasture.Lv,
					            "_",
					            (int)GameInfo.Instance().myPasture.Damage,
					            "_0"
				            }));
                        });
                        this.img_build_0_1.DOFade(0, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_0_1.DOFade(1, 0.3f);
                            this.img_build_0_1.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/0_0_1_" + (int)GameInfo.Instance().myPasture.Damage);
                        });
                        this.img_build_0_2.DOFade(0, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_0_2.DOFade(1, 0.3f);
                            this.img_build_0_2.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/0_0_2_" + (int)GameInfo.Instance().myPasture.Damage);
                        });
                        break;
                    case 1:
                        this.img_build_1.transform.DOScale(Vector3.zero, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_1.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
                            this.img_build_1.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/1_" + GameInfo.Instance().myPasture.BigGun.Lv);
                        });
                        break;
                    case 2:
                        // Both wall halves fade instead of scaling, and their keys follow
                        // "2_{Lv}_{half}_{damage}", the same keys the non-animated path uses.
                        this.img_build_2_1.DOFade(0, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                           
                            this.img_build_2_1.DOFade(1, 0.3f);

                            this.img_build_2_1.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				            {
					            "Textures/PastureImg/Building/2_",
					            GameInfo.Instance().myPasture.CityWall.Lv,
					            "_1_",
					            (int)GameInfo.Instance().myPasture.CityWall.Damage
				            }));
                        });
                        this.img_build_2_2.DOFade(0, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_2_2.DOFade(1, 0.3f);
                            this.img_build_2_2.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				            {
					            "Textures/PastureImg/Building/2_",
					            GameInfo.Instance().myPasture.CityWall.Lv,
					            "_2_",
					            (int)GameInfo.Instance().myPasture.CityWall.Damage
				            }));
                        });
                        break;
                    case 3:
                        this.img_build_3.transform.DOScale(Vector3.zero, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_3.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
                            this.img_build_3.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/3_" + GameInfo.Instance().myPasture.Fence.Lv);
                        });
                        break;
                    case 4:
                        this.img_build_4.transform.DOScale(Vector3.zero, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_4.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
                            this.img_build_4.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/4_" + GameInfo.Instance().myPasture.WareHouse.Lv);
                        });
                        break;
                    case 5:
                        this.img_build_5.DOFade(0, 0.3f).SetDelay(time).OnComplete(() =>
                        {
                            this.img_build_5.DOFade(1, 0.3f);
                            this.img_build_5.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/5_" + GameInfo.Instance().myPasture.Meadow.Lv);
                        });
                        break;
                }
            }
            else
            {
                // Non-animated path: every image is set to the sprite that matches the current
                // GameInfo state.
                this.img_build_1.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/1_" + GameInfo.Instance().myPasture.BigGun.Lv);
                this.img_build_2_1.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				{
					"Textures/PastureImg/Building/2_",
					GameInfo.Instance().myPasture.CityWall.Lv,
					"_1_",
					(int)GameInfo.Instance().myPasture.CityWall.Damage
				}));
                this.img_build_2_2.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				{
					"Textures/PastureImg/Building/2_",
					GameInfo.Instance().myPasture.CityWall.Lv,
					"_2_",
					(int)GameInfo.Instance().myPasture.CityWall.Damage
				}));
                this.img_build_3.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/3_" + GameInfo.Instance().myPasture.Fence.Lv);
                this.img_build_4.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/4_" + GameInfo.Instance().myPasture.WareHouse.Lv);
                this.img_build_5.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/5_" + GameInfo.Instance().myPasture.Meadow.Lv);
                this.img_build_0_0.overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
				{
					"Textures/PastureImg/Building/0_",
					GameInfo.Instance().myPasture.Lv,
					"_",
					(int)GameInfo.Instance().myPasture.Damage,
					"_0"
				}));
                this.img_build_0_1.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/0_0_1_" + (int)GameInfo.Instance().myPasture.Damage);
                this.img_build_0_2.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/0_0_2_" + (int)GameInfo.Instance().myPasture.Damage);
            }
        }
        /// <summary>
        /// Rolls the counter to GameInfo's current wool, so callers must store the server's wool
        /// count before calling it.
        /// </summary>
        public void CostWoolAnim()
        {
            this.text_wool.SetValue(GameInfo.Instance().Wool.ToString(), 0f);
        }
        /// <summary>
        /// 打开信息面板
        /// </summary>
        public void OpenInfoPanel()
        {
            // The info panel is found as a sibling under the same parent. If it is missing, the
            // click does nothing.
            if (this.GetParent().FindChild<UI_MyPastureInfo>() != null)
            {
                this.GetParent().FindChild<UI_MyPastureInfo>().ShowMyPastureInfo(this.pastureContrl);
            }
        }
        /// <summary>
        /// 打开牧场升级面板或修复面板
        /// </summary>
        public void OpenPastureUpPanel()
        {
            // Checks the pasture-level DamageState, not the wall's WallState. An intact pasture
            // opens the upgrade view and hides the button label, while a damaged one opens the
            // repair view and shows the label.
            if (GameInfo.Instance().myPasture.Damage == DamageState.intact)
            {
                this.GetParent().FindChild<UI_UpgradePasture>().ShowUpgradePasture(this.pastureContrl);
                ChangePastureUpState(false);
            }
            else
            {
                this.GetParent().FindChild<UI_RepairPasture>().ShowRepair(this.pastureContrl);
                ChangePastureUpState(true);
            }
        }

        /// <summary>
        /// Only the Text component is enabled or disabled; the button and its object stay active.
        /// </summary>
        public void ChangePastureUpState(bool isOn)
        {
            btn_pastureUp.GetComponentInChildren<Text>().enabled = isOn;
        }
        /// <summary>
        /// Opens the upgrade popup for one building or, for a damaged wall, the repair popup. The
        /// upgrade button is rebound each time, so it always acts on the building opened last.
        /// </summary>
        public void OpenUpPanel(Building building)
        {
            AudioManager.PlayBtnClick();
            // The list is closed directly and then through the toggle. If the toggle was on,
            // clearing it fires onValueChanged and calls ShowBuildingUpBtn(false) a second time,
            // and the Kill at its start replaces the first close tween.
            ShowBuildingUpBtn(false);
            toggle_buildingUp.isOn = false;
            Debug.LogError(building.ID + ":" + pastureContrl.pasture.CityWall.Damage);
            // A damaged wall goes to repair before the max-level check, so a wall at max level can
            // still be repaired.
            if (building.ID == "2" && this.pastureContrl.pasture.CityWall.Damage != WallState.intact)
            {
                this.ShowRepairPanel();
                return;
            }
            // At max level only the error message appears and no popup opens.
            if (building.Lv >= building.MaxLv)
            {
                CommonPageManager.ShowErrorMessage("已经是最大等级了！");
            }
            else
            {
                buildingUpPanel.gameObject.SetActive(true);
                this.buildingUpPanel.transform.Find("Bg").localScale = Vector3.zero;
                // The close button is turned back on only when the pop-in finishes, which undoes
                // the disable left by HideBuildingUpPanel.
                this.buildingUpPanel.transform.Find("Bg").DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    btn_closeBuildingUp.interactable = true;
                });

                string des = string.Empty;
                string name = string.Empty;
                if (building != null)
                {
                    // Each case sets the display name and the gain from the current level to the
                    // next. The wall shows its raw durability difference with no rounding, so 300
                    // and 400 would show +100.
                    switch (building.ID)
                    {
                        case "1":
                            name = "大炮";
                            // The attack gain between levels is shown as a whole percent, rounded
                            // so float noise cannot take one off. For example, 1.10 to 1.25 shows
                            // +15%.
                            des = "攻击力\n+" + Mathf.RoundToInt((Constant.GetBigGunAttack(building.Lv + 1) - Constant.GetBigGunAttack(building.Lv)) * 100) + "%";
                            break;
                        case "2":
                            name = "城墙";
                            des = "耐久度\n+" + (Constant.GetCityWallDurability(building.Lv + 1) - Constant.GetCityWallDurability(building.Lv));
                            break;
                        case "3":
                            name = "稻草人";
                            // Fence, warehouse and meadow round each level's value to a whole
                            // percent before subtracting. Values of 0.124 and 0.186 become 12 and
                            // 19, which shows -7%.
                            des = "被捣乱概率\n-" + (Mathf.RoundToInt(Constant.GetFenceDefence(building.Lv + 1) * 100) - Mathf.RoundToInt(Constant.GetFenceDefence(building.Lv) * 100)) + "%";
                            break;
                        case "4":
                            name = "仓库";
                            des = "保护羊毛\n+" + (Mathf.RoundToInt(Constant.GetWareHouseDefence(building.Lv + 1) * 100) - Mathf.RoundToInt(Constant.GetWareHouseDefence(building.Lv) * 100)) + "%";
                            break;
                        case "5":
                            name = "草场";
                            des = "羊毛收益\n+" + (Mathf.RoundToInt(Constant.GetMeadowAddition(building.Lv + 1) * 100) - Mathf.RoundToInt(Constant.GetMeadowAddition(building.Lv) * 100)) + "% ";
                            break;
                    }
                    this._root.Find("Bg/BuildingUpPanel/Bg/Text_BuildingName").GetComponent<Text>().text = name;
                    text_des.text = des;
                    // Before and after icons, cost and level labels are set only when the level is
                    // below 5. The wall uses its "_1" icon variant for both levels.
                    if (building.Lv < 5)
                    {
                        if (building.ID == "2")
                        {
                            this.img_before.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/" + building.ID + "_" + building.Lv + "_1");
                            this.img_after.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/" + building.ID + "_" + (building.Lv + 1) + "_1");
                        }
                        else
                        {
                            this.img_before.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/" + building.ID + "_" + building.Lv);
                            this.img_after.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/" + building.ID + "_" + (building.Lv + 1));
                        }

                        // The price text and the affordability check below both use UpBuildingCost
                        // for the current level, so the cost shown is the one tested.
                        text_buildingCost.text = Constant.UpBuildingCost(building.ID, building.Lv).ToString();
                        img_before.transform.Find("Text").GetComponent<Text>().text = "Lv." + building.Lv.ToString();
                        img_after.transform.Find("Text").GetComponent<Text>().text = "Lv." + (building.Lv + 1).ToString();

                    }
                    // The button sprite and interactable state follow whether current wool covers
                    // the cost. The server call itself is made only from the click handler.
                    if (GameInfo.Instance().Wool >= Constant.UpBuildingCost(building.ID, building.Lv))
                    {
                        btn_buildingUp.GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/other/home_up_enable");
                        btn_buildingUp.interactable = true;
                    }
                    else
                    {
                        btn_buildingUp.GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/other/home_up_disable");
                        btn_buildingUp.interactable = false;
                    }
                }

                // The path below reaches the same Btn_Up button as btn_buildingUp, so clearing its
                // listeners first leaves exactly one handler, bound to this building.
                btn_buildingUp.onClick.RemoveAllListeners();
                this.buildingUpPanel.transform.Find("Bg/Btn_Up").GetComponent<Button>().onClick.AddListener(() =>
                {
                    UpgradeBuilding(building);
                });

            }
        }
        /// <summary>
        /// The before image shows the wall at its current damage state, and the after image shows
        /// the intact "_1" variant at the same level.
        /// </summary>
        private void ShowRepairPanel()
        {
            this.repairPanel.transform.Find("Bg/Image_before").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>(string.Concat(new object[]
			{
				"Textures/PastureImg/UpIcon/2_",
				GameInfo.Instance().myPasture.CityWall.Lv,
				"_",
				(int)GameInfo.Instance().myPasture.CityWall.Damage
			}));
            this.repairPanel.transform.Find("Bg/Image_after").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_1");
            string damageText = string.Empty;
            // Only the two damaged WallStates set a label. Any other state leaves the text empty.
            if (GameInfo.Instance().myPasture.CityWall.Damage == WallState.CompletelyDamaged)
            {
                damageText = "完全损坏";
            }
            if (GameInfo.Instance().myPasture.CityWall.Damage == WallState.partsDamaged)
            {
                damageText = "部分损坏";
            }
            this.repairPanel.transform.Find("Bg/Image_before/Text").GetComponent<Text>().text = damageText;
            // Repair cost is (MaxDurability - Durability) * 5, scaled by (100 - PlayerLevel)%,
            // then floored. For example, max 100, current 40 and level 20 give 60*5*80*0.01 = 240.
            // At player level 100 the cost is 0. This must match the formula in
            // RepairBuildingButton.
            this.repairPanel.transform.Find("Bg/Btn_repair/price").GetComponent<Text>().text = Mathf.FloorToInt((this.pastureContrl.pasture.CityWall.MaxDurability - this.pastureContrl.pasture.CityWall.Durability) * 5 * (100 - GameInfo.Instance().PlayerLevel) * 0.01f) + string.Empty;
            // The close button stays off until the pop-in finishes, and it is turned back on in
            // OnComplete.
            this.btn_closeRepair.interactable = false;
            this.repairPanel.SetActive(true);
            this.repairPanel.transform.Find("Bg").localScale = Vector3.zero;
            this.repairPanel.transform.Find("Bg").DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                btn_closeRepair.interactable = true;
            });
        }
        /// <summary>
        /// Sends UPGRADE_BUILDING with the pasture id and building ID. The callback does anything
        /// only on code 200, and then it reads the reply list by position: [0] holds the wool
        /// count, [2] the total exp and [3] the building levels as a JSON string.
        /// </summary>
        public void UpgradeBuilding(Building building)
        {
            AudioManager.PlayBtnClick();

            if (pastureContrl != null)
            {
                MessageManager.Instance().SendMessage(MessageType.UPGRADE_BUILDING, delegate (int code, List<JsonObject> list)
                {
                    if (code == 200)
                    {
                        AudioManager.PlayEffect("升级音效");
                        GameInfo.Instance().Wool = Convert.ToInt32(list[0]["count"]);

                        // The exp gain is computed before GameInfo.Exp is overwritten. A stored
                        // 120 and a reply of 150 show an award of 30.
                        int exp = Convert.ToInt32(list[2]["exp"]) - GameInfo.Instance().Exp;
                        CommonPageManager.ShowAwardMessage(0, exp, 0, 0, 0, 0, 0);

                        GameInfo.Instance().Exp = Convert.ToInt32(list[2]["exp"]);

                        // The "buildings" value is turned back into a string and parsed again to
                        // get a JsonObject keyed by building ID.
                        JsonObject jsonBuilding = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(list[3]["buildings"].ToString());
                        object lv;
                        // If the reply has no entry for this ID, the levels stay unchanged, but
                        // durability, info, popup, wool and art are still refreshed below.
                        if (jsonBuilding.TryGetValue(building.ID, out lv))
                        {
                            int curLevel = Convert.ToInt32(lv.ToString());
                            // The new level is written both to the Building passed in and to the
                            // matching GameInfo pasture building, and the second one drives the
                            // button icons.
                            building.Lv = curLevel;
                            switch (building.ID)
                            {
                                case "1":
                                    GameInfo.Instance().myPasture.BigGun.Lv = curLevel;
                                    btn_buildUp_1.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.BigGun.Lv;
                                    btn_buildUp_1.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/1_" + GameInfo.Instance().myPasture.BigGun.Lv);
                                    break;
                                case "2":
                                    GameInfo.Instance().myPasture.CityWall.Lv = curLevel;
                                    btn_buildUp_2.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_" + (int)GameInfo.Instance().myPasture.CityWall.Damage);
                                    btn_buildUp_2.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.CityWall.Lv;
                                    // After a wall upgrade the button goes back to its level label
                                    // and the intact outline colour.
                                    btn_buildUp_2.GetComponentInChildren<Outline>().effectColor = new Color(0.08235294f, 0.29803923f, 0.93333334f, 0.5019608f);
                                    break;
                                case "3":
                                    GameInfo.Instance().myPasture.Fence.Lv = curLevel;
                                    btn_buildUp_3.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/3_" + GameInfo.Instance().myPasture.Fence.Lv);
                                    btn_buildUp_3.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.Fence.Lv;
                                    break;
                                case "4":
                                    GameInfo.Instance().myPasture.WareHouse.Lv = curLevel;
                                    btn_buildUp_4.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/4_" + GameInfo.Instance().myPasture.WareHouse.Lv);
                                    btn_buildUp_4.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.WareHouse.Lv;
                                    break;
                                case "5":
                                    GameInfo.Instance().myPasture.Meadow.Lv = curLevel;
                                    btn_buildUp_5.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/5_" + GameInfo.Instance().myPasture.Meadow.Lv);
                                    btn_buildUp_5.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.Meadow.Lv;
                                    break;
                                default:
                                    break;
                            }

                        }
                        if (building.ID == "2")
                        {
                            // A wall upgrade resets durability to the full value for its new
                            // level, read from the GameInfo level set in the switch above.
                            pastureContrl.pasture.CityWall.Durability = Constant.GetCityWallDurability(GameInfo.Instance().myPasture.CityWall.Lv);
                        }
                        // The steps run in order: refresh the controller, close the popup, roll
                        // the wool, then animate only the upgraded building. Its ID "1" to "5"
                        // parses to the matching RefreshUI case.
                        pastureContrl.UpdateInfo();
                        HideBuildingUpPanel();
                        CostWoolAnim();
                        RefreshUI(true, Convert.ToInt32(building.ID));
                    }

                }, pastureContrl.pasture.Id.ToString(), building.ID);
            }
        }

        /// <summary>
        /// The cost formula matches ShowRepairPanel, so the price shown is the one checked. The
        /// check happens locally before any message is sent, and a shortfall shows a
        /// not-enough-wool message instead.
        /// </summary>
        public void RepairBuildingButton()
        {
            AudioManager.PlayBtnClick();
            if (pastureContrl != null)
            {
                int repairCost = Mathf.FloorToInt((this.pastureContrl.pasture.CityWall.MaxDurability - this.pastureContrl.pasture.CityWall.Durability) * 5 * (100 - GameInfo.Instance().PlayerLevel) * 0.01f);
                if (GameInfo.Instance().Wool >= repairCost)
                {
                    MessageManager.Instance().SendMessage(MessageType.REPAIR_WALL, delegate (int code, List<JsonObject> list)
                    {
                        if (code == 200)
                        {
                            AudioManager.PlayEffect("修复音效");
                            GameInfo.Instance().Wool = Convert.ToInt32(list[0]["count"]);
                            // On success the wall is marked intact and its durability set to full
                            // for its level, before UpdateInfo reads them.
                            pastureContrl.pasture.CityWall.Damage = WallState.intact;
                            pastureContrl.pasture.CityWall.Durability = Constant.GetCityWallDurability(GameInfo.Instance().myPasture.CityWall.Lv);
                            pastureContrl.UpdateInfo();
                            // The wall halves get their intact sprites at once, and
                            // RefreshUI(true, 2) below then fades them out and back in with the
                            // keys rebuilt.
                            img_build_2_1.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_1_1");
                            img_build_2_2.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Building/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_2_1");
                            this.CloseRepairPanel();
                            CostWoolAnim();

                            // Button 2 goes back from its repair label and colour to the intact
                            // level display, as the list does on open.
                            btn_buildUp_2.GetComponentInChildren<Text>().text = "Lv." + GameInfo.Instance().myPasture.CityWall.Lv;
                            btn_buildUp_2.GetComponentInChildren<Outline>().effectColor = new Color(0.08235294f, 0.29803923f, 0.93333334f, 0.5019608f);
                            btn_buildUp_2.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + GameInfo.Instance().myPasture.CityWall.Lv + "_" + (int)GameInfo.Instance().myPasture.CityWall.Damage);
                            RefreshUI(true, 2);
                        }
                    }, pastureContrl.pasture.Id.ToString());
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("羊毛数量不足");
                }
            }
        }

        /// <summary>
        /// Closes the building list and clears the toggle first. The exit button component is
        /// disabled until the clouds have covered the screen, which blocks repeated exits.
        /// </summary>
        public override void Hide()
        {
            ShowBuildingUpBtn(false);
            toggle_buildingUp.isOn = false;
            IsActive = false;
            btn_exit.enabled = false;
            // The transition runs only when the root is active, so calling Hide on a hidden panel
            // just clears the list state.
            if (_root != null && _root.gameObject.activeSelf)
            {
                AudioManager.PlayEffect("转场音效2");
                // Moving the overlay to the last sibling draws the clouds above every other UI
                // element.
                changeViewAnim.transform.SetAsLastSibling();
                // Both clouds slide to the centre (-230 and 230) over 0.5 s. When they meet, the
                // root is hidden and the pasture music starts, and after 0.65 s the clouds slide
                // apart to opposite corners, cloud1 starting when cloud's delayed tween starts.
                changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-230, 0, 0), 0.5f).OnComplete(() =>
                {
                    btn_exit.enabled = true;
                    this._root.gameObject.SetActive(false);
                    AudioManager.PlayBg("bgm_pasture");
                    changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-1260, -810, 0), 0.5f).SetDelay(0.65f).OnStart(() =>
                    {
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(1260, 810, 0), 0.5f);
                    });
                });
                changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(230, 0, 0), 0.5f);
            }
        }

        /// <summary>
        /// Mirrors Hide: it marks the panel active and plays the cloud transition only when the
        /// root is inactive, switching the root on while the clouds cover the screen.
        /// </summary>
        public override void Display()
        {
            IsActive = true;
            if (_root != null && !_root.gameObject.activeSelf)
            {
                AudioManager.PlayEffect("转场音效2");
                changeViewAnim.transform.SetAsLastSibling();
                changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-230, 0, 0), 0.5f).OnComplete(() =>
                {
                    // The root is activated and the building music started only once the clouds
                    // meet, so the swap of screens is hidden.
                    this._root.gameObject.SetActive(true);
                    AudioManager.PlayBg("建筑");
                    // This exit tween waits 0.5 s, shorter than the 0.65 s wait in Hide.
                    changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-1260, -810, 0), 0.5f).SetDelay(0.5f).OnStart(() =>
                    {
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(1260, 810, 0), 0.5f);
                    });
                });
                changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(230, 0, 0), 0.5f);
            }
        }
    }
}
