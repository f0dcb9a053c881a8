/*
 * Runs the pasture upgrade panel. ShowUpgradePasture fills in the level, the cost and four stat
 * lines from Constant, then slides the panel in. Below level 5 each stat shows its value plus the
 * next level's gain; at level 5 or above, a max marker replaces the upgrade button. UpgradeButton
 * needs ShowUpgradePasture to have run first, because it reads the pasture id from the controller
 * stored there. A successful reply updates GameInfo and the controller, refreshes other panels,
 * resets the map's visible area and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJson;
using System.Collections.Generic;
using System;
using Shearing;

/// <summary>
/// 我的牧场界面
/// </summary>
public class UI_UpgradePasture : UIBase
{

    private Image img_pasture;
    private Text text_Lv;
    private Text text_WoolCost; //需要消耗的 羊毛 值
    private GameObject btn_max;
    private Button btn_Up;
    private Button btn_Close;

    private Text text_info1; //基础羊毛
    private Text text_info2; //可视范围
    private Text text_info3; //产羊毛 速度
    private Text text_info4; //最多储存时间

    /// <summary>
    /// Used after an upgrade to reset the visible map area.
    /// </summary>
    private MapSceneManager mapSceneManager;

    /// <summary>
    /// Set by ShowUpgradePasture. UpgradeButton reads its pasture id and writes the new level and
    /// durability into it.
    /// </summary>
    private PastureController pastureController;
    private Transform bgGo;
    public UI_UpgradePasture(MapSceneManager mapSceneManager)
    {
        this.mapSceneManager = mapSceneManager;
    }

    protected override void OnInitial()
    {
        // The prefab is created hidden, and only on first use.
        if (_root == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Building/UI_UpgradePanel");
            _root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            _root.gameObject.SetActive(false);
        }

        btn_max = _root.Find("Bg/Btn_Max").gameObject;
        img_pasture = _root.Find("Bg/Image").GetComponent<Image>();
        text_Lv = img_pasture.transform.Find("Text").GetComponent<Text>();

        btn_Up = _root.Find("Bg/Btn_Up").GetComponent<Button>();
        btn_Close = _root.transform.Find("Bg/Btn_Close").GetComponent<Button>();
        text_WoolCost = btn_Up.transform.Find("price").GetComponent<Text>();

        text_info1 = _root.Find("Bg/Info_1/Text_des").GetComponent<Text>();
        text_info2 = _root.Find("Bg/Info_2/Text_des").GetComponent<Text>();
        text_info3 = _root.Find("Bg/Info_3/Text_des").GetComponent<Text>();
        text_info4 = _root.Find("Bg/Info_4/Text_des").GetComponent<Text>();


        btn_Up.onClick.AddListener(UpgradeButton);

        bgGo = _root.transform.Find("Bg");
        // Closing shrinks Bg to zero over 0.3 seconds before hiding the root. The close button
        // stays disabled until the next slide-in in ShowUpgradePasture re-enables it.
        btn_Close.onClick.AddListener(() =>
        {
            AudioManager.PlayBtnClick();
            if (_root != null)
            {
                btn_Close.interactable = false;
                bgGo.localScale = Vector3.one;
                bgGo.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                {
                    _root.gameObject.SetActive(false);
                });
            }
        });

    }

    public void ShowUpgradePasture(PastureController pastureController)
    {
        AudioManager.PlayBtnClick();
        this.pastureController = pastureController;
        // Moving the root last among its siblings draws it above the other children of the canvas.
        _root.SetAsLastSibling();
        int Lv = GameInfo.Instance().myPasture.Lv;
        img_pasture.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/0_" + Lv);
        text_Lv.text = "Lv." + Lv;
        text_WoolCost.text = Constant.UpPastureCost(Lv) + "";

        // The max check reads the controller's pasture, while the figures shown use GameInfo's
        // pasture level.
        if (pastureController.pasture.Lv >= 5)
        {
            text_info1.text = Constant.TotalWool(Lv) + "";
            text_info2.text = Constant.PastureVisibleRadius(Lv) * 100 + "px";
            text_info3.text = Constant.WoolProfit(Lv, DamageState.intact) + "/小时";
            text_info4.text = Constant.MaxProfitTime(Lv) + "小时";

            btn_max.SetActive(true);
            btn_Up.gameObject.SetActive(false);
        }
        else
        {
            // Example at Lv 2: the line reads TotalWool(2), then a highlighted + TotalWool(3) -
            // TotalWool(2). The radius lines multiply the Constant value by 100 and append px.
            text_info1.text = Constant.TotalWool(Lv) + " + <color=#BBFEAE>" + (Constant.TotalWool(Lv + 1) - Constant.TotalWool(Lv)) + "</color>";
            text_info2.text = Constant.PastureVisibleRadius(Lv) * 100 + "px" + " + <color=#BBFEAE>" + ((Constant.PastureVisibleRadius(Lv + 1) - Constant.PastureVisibleRadius(Lv)) * 100) + "px</color>";
            text_info3.text = Constant.WoolProfit(Lv, DamageState.intact) + "/小时" + " + <color=#BBFEAE>" + (Constant.WoolProfit(Lv + 1, DamageState.intact) - Constant.WoolProfit(Lv, DamageState.intact)) + " /小时</color>";
            text_info4.text = Constant.MaxProfitTime(Lv) + "小时" + " + <color=#BBFEAE>" + (Constant.MaxProfitTime(Lv + 1) - Constant.MaxProfitTime(Lv)) + " 小时</color>";

            btn_max.SetActive(false);
            btn_Up.gameObject.SetActive(true);
        }

        // The button is enabled, and given the enabled sprite, only when held wool covers the cost
        // at the current level.
        if (GameInfo.Instance().Wool >= Constant.UpPastureCost(GameInfo.Instance().myPasture.Lv))
        {
            btn_Up.interactable = true;
            btn_Up.GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/other/pasture_up_enable");
        }
        else
        {
            btn_Up.interactable = false;
            btn_Up.GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/other/pasture_up_disable");
        }

        btn_Close.interactable = false;
        _root.gameObject.SetActive(true);
        RectTransform bg_tran = bgGo.GetComponent<RectTransform>();
        bg_tran.anchoredPosition = Vector2.zero;
        bg_tran.localScale = Vector3.one;
        // From() makes the tween run from y 720 to the zero position just set, sliding Bg into
        // place over 0.3 seconds. Only after that can the panel close.
        bg_tran.DOAnchorPosY(720, 0.3f).From().OnComplete(() =>
        {
            btn_Close.interactable = true;
        });
    }

    public void UpgradeButton()
    {
        // Sends the pasture id as a string. A reply of 800 shows an error, and any other non-200
        // code does nothing.
        MessageManager.Instance().SendMessage(MessageType.UPGRADE_PASTURE, (int code, List<JsonObject> list) =>
        {
            if (code == 200)
            {
                AudioManager.PlayEffect("升级音效", false);
                // The reply is read by position: entry 0 holds the wool count, entry 2 the
                // experience and entry 3 the new level.
                GameInfo.Instance().Wool = Convert.ToInt32(list[0]["count"]);
                int nowexp = Convert.ToInt32(list[2]["exp"]);
                int oldexp = GameInfo.Instance().Exp;
                // The gain is taken before Exp is overwritten below. For example, 120 held and 150
                // returned shows an award of 30.
                int plusexp = nowexp - oldexp;

                CommonPageManager.ShowAwardMessage(0, plusexp, 0, 0, 0, 0, 0);

                GameInfo.Instance().Exp = Convert.ToInt32(list[2]["exp"]);
                pastureController.pasture.Lv = Convert.ToInt32(list[3]["level"]);
                // Durability is reset to the new level's full value from Constant.
                pastureController.pasture.Durability = Constant.GetPastureDurability(pastureController.pasture.Lv);

                int Lv = GameInfo.Instance().myPasture.Lv;
                img_pasture.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/0_" + Lv);
                text_Lv.text = "Lv." + Lv;
                // The cost shown is the one the upgrade button checks.
                text_WoolCost.text = Constant.UpPastureCost(Lv) + "";
                text_info3.text = Constant.WoolProfit(Lv, DamageState.intact) + "/小时" + " + <color=#BBFEAE>" + (Constant.WoolProfit(Lv + 1, DamageState.intact) - Constant.WoolProfit(Lv, DamageState.intact)) + " /小时</color>";
                text_info2.text = Constant.PastureVisibleRadius(Lv) * 100 + "px" + " + <color=#BBFEAE>" + ((Constant.PastureVisibleRadius(Lv + 1) - Constant.PastureVisibleRadius(Lv)) * 100) + "px</color>";
                text_info1.text = Constant.TotalWool(Lv) + " + <color=#BBFEAE>" + (Constant.TotalWool(Lv + 1) - Constant.TotalWool(Lv)) + "</color>";
                pastureController.UpdateInfo();

                //这行代码位置别动
                GetParent().GetParent().FindChild<UI_ChangeViewCtrl>().UpdateInfo();
                //这行代码位置别动

                if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
                {
                    // Resets the map's visible area, choosing the call and its arguments by the
                    // current page state.
                    mapSceneManager.SetVisibleArea_MyPasture(null, 4f, 2.5f, 1.5f, 3f);
                }
                else {
                    mapSceneManager.SetVisibleArea_MyPosition(null, 4f, 2.5f, 2f, 3f);
                }

                GetParent().FindChild<UI_BuildingPanel>().CostWoolAnim();
                // The panel is marked inactive before the close tween starts. The building panel
                // is refreshed only after the shrink finishes and the root is hidden.
                IsActive = false;
                // This runs only if the panel is still shown. A reply that arrives after the user
                // closed the panel skips the animation and the building panel refresh.
                if (_root != null && _root.gameObject.activeSelf)
                {
                    btn_Close.interactable = false;
                    bgGo.localScale = Vector3.one;
                    bgGo.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                    {
                        _root.gameObject.SetActive(false);
                        GetParent().FindChild<UI_BuildingPanel>().RefreshUI(true, 0);
                    });
                }
            }
            else if (code == 800)
            {
                CommonPageManager.ShowErrorMessage("牧场升级失败");
            }
        }, pastureController.pasture.Id + "");
    }
}
