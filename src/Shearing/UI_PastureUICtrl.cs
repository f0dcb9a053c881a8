/*
 * Drives the popups that open when a pasture on the map is clicked, and the icon flights that
 * follow shearing or wool updates. OnInitial loads, hides and wires the two popup prefabs, then
 * subscribes ShowPopup to the scene's clickPasture event and FlyAnim to player-info changes.
 * ShowPopup stores the clicked PastureController in pastureController and the opened popup in
 * curPasturePopup, and every button handler reads both, so the handlers work only after a popup
 * has been shown. Each handler closes the popup, then either hands the pasture to a child panel or
 * sends a mark request. FlyAnim starts WoolAnim coroutines that fly icons from the pasture's
 * screen point to the counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;
using DG.Tweening;
using Mapbox.Unity.Utilities;

namespace Shearing
{
    /// <summary>
    /// pasture相关的UI逻辑控制
    /// </summary>
    public class UI_PastureUICtrl : UIBase
    {
        Camera _uiCamera;

        #region Popup相关参数
        GameObject myPasturePopup;//点击该用户的羊圈时弹出的面板
        GameObject otherPasturePopup;//点击其他用户的羊圈时弹出的面板
        /// <summary>
        /// Holds myPasturePopup or otherPasturePopup, whichever ShowPopup opened last; the button
        /// handlers and the click-away callback hide this one.
        /// </summary>
        GameObject curPasturePopup;//当前Popup
        RectTransform canvasTransform;//画布Transform
        #endregion

        Transform woolImagePos;//白羊毛Image
        Transform goldWoolImagePos;//金羊毛Image
        Transform expImagePos;//经验条Image
        ScrollerNumberText text_wool;//羊圈中提示羊毛数量的Text
        ScrollerNumberText text_goldWool;//羊圈中提示金羊毛数量的Text

        /// <summary>
        /// Set on each ShowPopup call and read by every button handler and by FlyAnim's GetWool
        /// branch; it stays null until the first popup opens.
        /// </summary>
        PastureController pastureController;//当前操作的羊圈信息
        MapSceneManager mapSceneManager;//当前场景控制器

        UI_RepairPasture repairPasture;
        UI_UpgradePasture upPasture;
        UI_MyPastureInfo myPastureInfo;
        UI_OtherPastureInfo otherPastureInfo;
        UI_BuildingPanel buildingPanel;
        UI_ItemPanel itemPanel;


        /// <summary>
        /// Set in FlyAnim as the gap between the GameInfo totals and the numbers the counters show.
        /// For example, Wool 1350 with the counter at 1000 gives 350.
        /// </summary>
        int addNum_wool;
        int addNum_goldWool;
        int addNum_exp;
        /// <summary>
        /// Creates the six child panels and registers each one with AddChild; the scene manager is
        /// passed on to the upgrade and item panels.
        /// </summary>
        public UI_PastureUICtrl(MapSceneManager mapSceneManager)
        {
            this.mapSceneManager = mapSceneManager;
            repairPasture = new UI_RepairPasture();
            upPasture = new UI_UpgradePasture(mapSceneManager);
            myPastureInfo = new UI_MyPastureInfo();
            otherPastureInfo = new UI_OtherPastureInfo();
            buildingPanel = new UI_BuildingPanel();
            itemPanel = new UI_ItemPanel(mapSceneManager);

            AddChild(repairPasture);
            AddChild(upPasture);
            AddChild(myPastureInfo);
            AddChild(otherPastureInfo);
            AddChild(buildingPanel);
            AddChild(itemPanel);

        }
        /// <summary>
        /// The parent's Root must already contain WhiteWoolframe, GoldWoolframe and Slider_Exp,
        /// because the counter texts and the flight targets are looked up there.
        /// </summary>
        protected override void OnInitial()
        {
            _root = UITool.CanvasGo.transform;
            _uiCamera = GameObject.Find("UIcamera").GetComponent<Camera>();
            //绑定点击事件
            mapSceneManager.AddEventListener(Methodcodes.clickPasture, ShowPopup);
            canvasTransform = UITool.CanvasGo.transform as RectTransform;

            #region popup
            //初始化Popup
            myPasturePopup = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_MyPopup");
            // Replaces the prefab reference with its instance under the canvas, so every later
            // Find and SetActive acts on the live copy.
            myPasturePopup = UnityEngine.Object.Instantiate<GameObject>(myPasturePopup, canvasTransform);
            //绑定按键
            myPasturePopup.transform.Find("Btn_upgradeBuilding").GetComponent<Button>().onClick.AddListener(OnUpBuildingBtnClick);
            myPasturePopup.transform.Find("Btn_info").GetComponent<Button>().onClick.AddListener(GetMyPastureInfo);
            //初始化隐藏
            myPasturePopup.SetActive(false);

            otherPasturePopup = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_OtherPopup");
            otherPasturePopup = GameObject.Instantiate<GameObject>(otherPasturePopup, canvasTransform);
            //绑定按键
            otherPasturePopup.transform.Find("Btn_info").GetComponent<Button>().onClick.AddListener(GetOtherPastureInfo);
            // Btn_pasture leads to the destroy flow and Btn_personal to the steal flow, as these
            // two handlers show.
            otherPasturePopup.transform.Find("Btn_pasture").GetComponent<Button>().onClick.AddListener(OnDestroyBtnClick);
            otherPasturePopup.transform.Find("Btn_personal").GetComponent<Button>().onClick.AddListener(OnStealBtnClick);
            otherPasturePopup.transform.Find("Btn_mark").GetComponent<Button>().onClick.AddListener(OnMarkBtnClick);
            otherPasturePopup.transform.Find("Btn_closeMark").GetComponent<Button>().onClick.AddListener(OnCancelMarkBtnClick);

            otherPasturePopup.SetActive(false);
            #endregion       
            //显示的羊毛数量文字
            woolImagePos = GetParent().Root.Find("WhiteWoolframe/Image").transform;
            goldWoolImagePos = GetParent().Root.Find("GoldWoolframe/Image").transform;
            expImagePos = GetParent().Root.Find("Slider_Exp").transform;

            text_wool = GetParent().Root.Find("WhiteWoolframe/Text").GetComponent<ScrollerNumberText>();
            text_goldWool = GetParent().Root.Find("GoldWoolframe/Text").GetComponent<ScrollerNumberText>();

            // OnDestroy removes this same handler, so the singleton event keeps no reference to
            // this controller once it is destroyed.
            GameInfo.Instance().OnPlayerInfoChanged += FlyAnim;
        }

        protected override void OnDestroy()
        {
            GameInfo.Instance().OnPlayerInfoChanged -= FlyAnim;
        }

        /// <summary>
        /// 添加标记
        /// </summary>
        void OnMarkBtnClick()
        {
            curPasturePopup.SetActive(false);
            // The popup closes before the reply arrives; the callback uses the pasture marked
            // here, even if another pasture is clicked before the reply.
            PastureController markedPasture = pastureController;
            // Sends the player's own pasture id and then the target's id. Only code 200 counts as
            // success; any other code shows the limit message.
            MessageManager.Instance().SendMessage(MessageType.MARK_PASTURE, (code, list) =>
            {
                if (code == 200)
                {
                    AudioManager.PlayEffect("标记");

                    markedPasture.OpenMark();
                    // ShowPopup checks NearbyPastureMark to decide whether the mark button or the
                    // unmark button appears.
                    GameInfo.Instance().NearbyPastureMark.Add(markedPasture.pasture.Id);
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("标记次数超过上限");
                }
            }, GameInfo.Instance().myPasture.Id.ToString(), pastureController.pasture.Id.ToString());
        }

        /// <summary>
        /// 取消标记
        /// </summary>
        void OnCancelMarkBtnClick()
        {

            curPasturePopup.SetActive(false);
            PastureController markedPasture = pastureController;
            // Follows the same pattern as marking: it captures the pasture now, and only a 200
            // reply updates the pasture and NearbyPastureMark.
            MessageManager.Instance().SendMessage(MessageType.REMOVE_PASTURE_MARK, (code, list) =>
            {
                if (code == 200)
                {
                    markedPasture.CloseMark();
                    GameInfo.Instance().NearbyPastureMark.Remove(markedPasture.pasture.Id);
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("取消标记失败,请检查下您的网络情况");
                }
            }, pastureController.pasture.Id.ToString());
        }

        /// <summary>
        /// 偷羊接口请求
        /// </summary>
        public void OnStealBtnClick()
        {
            // Battle music starts before the checks, and each early return below switches back to
            // bgm_pasture.
            AudioManager.PlayBtnClick();
            AudioManager.PlayBg("战斗配乐");

            curPasturePopup.SetActive(false);
            //判断距离，超过一定距离无法偷羊
            if (CalculateDistance(pastureController.pasture) && !GetParent().FindChild<UI_FriendsPanel>().HasFriend(pastureController.pasture.NickName) && !GameInfo.Instance().isBeginner)
            {
                CommonPageManager.ShowErrorMessage("超出视野范围！");

                AudioManager.PlayBg("bgm_pasture");
                return;
            }
            // The item panel takes over from here, with the Personal prop type and the clicked
            // pasture.
            itemPanel.ShowItemPanel(PropType.Personal, pastureController);
        }

        /// <summary>
        /// 摧毁别人的羊圈
        /// </summary>
        public void OnDestroyBtnClick()
        {

            AudioManager.PlayBtnClick();
            AudioManager.PlayBg("战斗配乐");

            curPasturePopup.SetActive(false);
            //判断距离，超过一定距离无法摧毁羊圈
            if (CalculateDistance(pastureController.pasture) && !GetParent().FindChild<UI_FriendsPanel>().HasFriend(pastureController.pasture.NickName) && !GameInfo.Instance().isBeginner)
            {
                CommonPageManager.ShowErrorMessage("超出视野范围！");

                AudioManager.PlayBg("bgm_pasture");
                return;
            }
            // The shield check runs after the range check, so a shielded pasture that is out of
            // range shows the range message.
            if (pastureController.pasture.IsShield)
            {
                CommonPageManager.ShowErrorMessage("防护罩保护！");

                AudioManager.PlayBg("bgm_pasture");
                return;
            }
            itemPanel.ShowItemPanel(PropType.Pasture, pastureController);
        }


        /// <summary>
        /// 显示popup，并且播放Popup动画
        /// </summary>
        /// <param name="obj"></param> PastureController
        public void ShowPopup(object obj)
        {
            AudioManager.PlayBtnClick();
            //修改UI风格
            string style = "myPos";
            if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
                style = "myPos";
            else
                style = "pasture";


            // The sprites of both popups are reloaded on every click, so their look follows the
            // current page state.
            myPasturePopup.transform.Find("Btn_upgradeBuilding").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_architecture");
            myPasturePopup.transform.Find("Btn_info").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_information");

            otherPasturePopup.transform.Find("Btn_info").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_information");
            otherPasturePopup.transform.Find("Btn_personal").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_steal");
            otherPasturePopup.transform.Find("Btn_pasture").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_attack");
            otherPasturePopup.transform.Find("Btn_mark").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_sign");
            otherPasturePopup.transform.Find("Btn_closeMark").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Popup/" + style + "/home_cancel");



            // The event payload is expected to be a PastureController. It is kept for the button
            // handlers and for FlyAnim.
            pastureController = obj as PastureController;

            // Picks an effect from the damage state: smoke for partsDamaged, fire for
            // CompletelyDamaged, and none when intact.
            switch (pastureController.pasture.Damage)
            {
                case DamageState.intact:
                    break;
                case DamageState.partsDamaged:
                    AudioManager.PlayEffect("烟", true);
                    break;
                case DamageState.CompletelyDamaged:
                    AudioManager.PlayEffect("火焰", true);
                    break;
            }
            //如果用户id等于当前羊圈的id播放自己羊圈的Popup动画
            if (pastureController.pasture.Id == GameInfo.Instance().myPasture.Id)
            {
                curPasturePopup = myPasturePopup;
            }
            //如果用户id不等于当前羊圈的id播放别人羊圈的Popup动画
            else
            {
                // On MY_PASTURE the popup offers destroy and hides steal; on any other page it
                // offers steal and hides destroy.
                if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
                {
                    otherPasturePopup.transform.Find("Btn_personal").gameObject.SetActive(false);
                    otherPasturePopup.transform.Find("Btn_pasture").gameObject.SetActive(true);
                }
                else
                {
                    otherPasturePopup.transform.Find("Btn_personal").gameObject.SetActive(true);
                    otherPasturePopup.transform.Find("Btn_pasture").gameObject.SetActive(false);
                }



                //设置Mark的显示
                if (GameInfo.Instance().NearbyPastureMark.Contains(pastureController.pasture.Id))
                {
                    otherPasturePopup.transform.Find("Btn_mark").gameObject.SetActive(false);
                    otherPasturePopup.transform.Find("Btn_closeMark").gameObject.SetActive(true);
                }
                else
                {
                    otherPasturePopup.transform.Find("Btn_mark").gameObject.SetActive(true);
                    otherPasturePopup.transform.Find("Btn_closeMark").gameObject.SetActive(false);
                }
                curPasturePopup = otherPasturePopup;

                // Text_tip appears only when the pasture's nickname is found in the friends panel.
                if (GetParent().FindChild<UI_FriendsPanel>().HasFriend(pastureController.pasture.NickName))
                    curPasturePopup.transform.Find("Image_nickname/Text_tip").gameObject.SetActive(true);
                else
                    curPasturePopup.transform.Find("Image_nickname/Text_tip").gameObject.SetActive(false);
            }

            //设置弹出位置
            Vector2 uiPos;
            // Lifts the anchor a tenth of the screen height above the pasture; on a
            // 1080-pixel-high screen that is 108 pixels.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(pastureController.transform.position) + new Vector3(0, 0.1f * Screen.height, 0);
            // Turns the screen point into canvas-local coordinates, using the camera of the
            // canvas's own Canvas component.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                    canvasTransform,
                                    screenPos,
                                    canvasTransform.GetComponent<Canvas>().worldCamera,
                                    out uiPos);

            curPasturePopup.SetActive(true);//打开Popup
            // Starting at scale zero lets the 0.1-second DOScale grow the popup into view.
            curPasturePopup.transform.localScale = Vector3.zero;
            curPasturePopup.transform.DOScale(Vector3.one, 0.1f);
            curPasturePopup.GetComponent<RectTransform>().anchoredPosition = uiPos;//位置设置为世界位置
            curPasturePopup.transform.Find("Image_nickname/Text").GetComponent<Text>().text = pastureController.pasture.NickName;//设置Popup中的昵称
            //等待下一次点击
            mapSceneManager.WaitForSpecialClick((clickObject) =>           //参数是一个方法，该方法是用于判断那些物体是可以被点击的
            {
                // Filter for the next click that counts: it must not be null, must not be tagged
                // Guide, and must not be inside the open popup.
                return clickObject != null && clickObject.tag != "Guide" && !clickObject.transform.IsChildOf(curPasturePopup.transform);
            }, (clickObject) =>
            {
                // Hides the popup when the click is null, off the UI layer, or outside the popup's
                // hierarchy.
                if (clickObject == null || clickObject.layer != LayerMask.NameToLayer("UI") || !clickObject.transform.IsChildOf(curPasturePopup.transform))//点击的物体当不属于UI层或不是该Popup的子物体的时候
                {
                    curPasturePopup.SetActive(false);
                }
                else
                {
                    Debug.LogWarning("此处尚未完善！！");
                }
                AudioManager.PlayEffect("");
            });

        }

        /// <summary>
        /// 羊圈升级按钮
        /// </summary>
        public void OnUpBuildingBtnClick()
        {
            AudioManager.PlayBtnClick();
            // This button exists only on myPasturePopup, so pastureController here is the player's
            // own pasture.
            curPasturePopup.SetActive(false);
            buildingPanel.BuildingUpgradeOpen(pastureController);
        }

        /// <summary>
        /// 获取当前用户的弹出框信息
        /// </summary>
        public void GetMyPastureInfo()
        {
            AudioManager.PlayBtnClick();
            curPasturePopup.SetActive(false);
            myPastureInfo.ShowMyPastureInfo(pastureController);

        }

        /// <summary>
        /// 获取其他用户的弹出框信息
        /// </summary>
        public void GetOtherPastureInfo()
        {
            AudioManager.PlayBtnClick();
            curPasturePopup.SetActive(false);
            // Passes only the Pasture data, while GetMyPastureInfo passes the whole controller.
            otherPastureInfo.ShowOtherPastureInfo(pastureController.pasture);
        }

        /// <summary>
        /// 获取资源飞屏幕右上角动画
        /// </summary>
        /// <param name="typeInfo"></param>
        public void FlyAnim(TypeInfo typeInfo)
        {
            // Only Shear and GetWool start the flight; every other TypeInfo value leaves the map
            // and the counters alone.
            if (typeInfo == TypeInfo.Shear || typeInfo == TypeInfo.GetWool)
            {
                // The map stays locked until the wool animation finishes; the Wool run of WoolAnim
                // unlocks it, also when there is no wool to fly.
                mapSceneManager.LockMap();

                //屏幕世界坐标
                Vector2 uiPos;
                Vector2 sourceGps;
                // Shear flies from the player's own pasture. GetWool flies from the last clicked
                // pasture, so it depends on ShowPopup having run.
                if (typeInfo == TypeInfo.Shear)
                    sourceGps = GameInfo.Instance().myPasture.Gps;
                else
                    sourceGps = pastureController.pasture.Gps;
                Vector3 screenPos = mapSceneManager.LonlatToScreenPos(sourceGps.toVector2dyx());
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                UITool.CanvasGo.GetComponent<RectTransform>(),
                                screenPos,
                                UITool.CanvasGo.GetComponent<Canvas>().worldCamera,
                                out uiPos);

                // The counter texts must parse as integers. Each difference is the amount to
                // animate, and a zero or negative result makes WoolAnim fly no icons.
                addNum_wool = GameInfo.Instance().Wool - Convert.ToInt32(text_wool.text);
                addNum_goldWool = GameInfo.Instance().GoldWool - Convert.ToInt32(text_goldWool.text);
                addNum_exp = GameInfo.Instance().addExp;

                // Both runs start from the same canvas point. Only the Wool run unlocks the map;
                // the Exp run leaves the lock alone.
                TaskHelper.StartCoroutine(WoolAnim(TypeInfo.Wool, addNum_wool, new Vector3(uiPos.x, uiPos.y, 0), woolImagePos));
                TaskHelper.StartCoroutine(WoolAnim(TypeInfo.Exp, addNum_exp, new Vector3(uiPos.x, uiPos.y, 0), expImagePos));
            }
        }


        /// <summary>
        /// Flies icons from startPos to targetPos in two stages: first a 0.25-second scatter with a
        /// scale pulse, then a straight move to the target with a 0.05-second gap between icon
        /// launches.
        /// </summary>
        IEnumerator WoolAnim(TypeInfo type, int addNum, Vector3 startPos, Transform targetPos)
        {
            int iconCount = 0;
            GameObject prefab = null;
            if (type == TypeInfo.Wool)
            {
                if (addNum > 0)
                {
                    // One icon per full hundred plus one, capped at ten: 350 gives 4, 950 gives
                    // 10, and 1000 or more gives 10. Zero or negative amounts leave iconCount at
                    // 0.
                    iconCount = (addNum / 100) >= 10 ? 10 : (addNum / 100) + 1;
                    prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_WhiteWool");
                }
            }
            else if (type == TypeInfo.Exp)
            {
                if (addNum > 0)
                {
                    iconCount = (addNum / 100) >= 10 ? 10 : (addNum / 100) + 1;
                    prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Exp");
                }
            }
            Debug.Log("获取" + type + "=" + addNum + ":" + iconCount);
            if (iconCount > 0)
            {
                AudioManager.PlayEffect("获得羊毛");

                float height = UITool.CanvasGo.GetComponent<RectTransform>().rect.height;
                float width = UITool.CanvasGo.GetComponent<RectTransform>().rect.width;
                // Flight time is the distance as a share of the canvas diagonal, times 0.8
                // seconds. On a 1920 by 1080 canvas the diagonal is about 2203, so a trip of 1101
                // takes about 0.4 seconds.
                float time = Vector3.Distance(startPos, targetPos.position) / Mathf.Sqrt(height * height + width * width) * 0.8f;
                var icons = new GameObject[iconCount];
                for (int i = 0; i < iconCount; i++)
                {
                    icons[i] = GameObject.Instantiate<GameObject>(prefab, UITool.CanvasGo.transform, false);
                    icons[i].transform.localScale = Vector3.one;
                    // startPos is set as a local position under the canvas, matching the
                    // canvas-local point computed in FlyAnim.
                    icons[i].transform.localPosition = startPos;

                    // Random.Range with int arguments excludes the upper bound, so each axis
                    // offset falls between -20 and 19.
                    Vector3 scatter = new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-20, 20), 0);

                    icons[i].transform.DOMove(icons[i].transform.position + scatter, 0.25f);
                    // Two yoyo loops of 0.125 seconds scale the icon to 1.5 and back, finishing
                    // together with the 0.25-second scatter.
                    icons[i].transform.DOScale(Vector3.one * 1.5f, 0.125f).SetLoops(2, LoopType.Yoyo);
                }

                yield return new WaitForSeconds(0.25f);

                for (int i = 0; i < iconCount; i++)
                {
                    // Copied into a local so that each OnComplete closure destroys its own icon
                    // rather than reading the shared loop index.
                    GameObject icon = icons[i];

                    icon.transform.DOMoveX(targetPos.position.x, time);
                    // X and Y run for the same time, so the icon reaches both target coordinates
                    // together; only the Y tween carries the arrival work.
                    icon.transform.DOMoveY(targetPos.position.y, time).SetEase(Ease.Linear).OnComplete(() =>
                    {

                        UnityEngine.Object.Destroy(icon.gameObject);
                        targetPos.DOShakePosition(0.05f, 2f, 10, 90, false, true);
                        // Each arriving wool icon rolls the counter toward the current GameInfo
                        // Wool, and later icons repeat the same target.
                        if (type == TypeInfo.Wool)
                            text_wool.SetValue(GameInfo.Instance().Wool.ToString(), time);
                    });
                    yield return new WaitForSeconds(0.05f);
                }
            }
            // Reached after the last icon's launch delay, or at once when iconCount is 0.
            if (type == TypeInfo.Wool)
            {
                mapSceneManager.UnlockMap();
            }
        }

        /// <summary>
        /// Returns true when the pasture lies outside the visible area and false when inside. On
        /// MY_PASTURE the centre and radius come from the player's pasture; on MY_POSITION they
        /// come from the GPS location and the player level. Any other page state returns true.
        /// </summary>
        bool CalculateDistance(Pasture pasture)
        {
            Vector2 centerPos;
            float radius;
            Vector2 pos = Conversions.LatLonToMeters(pasture.Gps.toVector2dyx()).toVector2();
            if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
                centerPos = Conversions.LatLonToMeters(GameInfo.Instance().myPasture.Gps.toVector2dyx()).toVector2();
                radius = Constant.PastureVisibleRadius(GameInfo.Instance().myPasture.Lv);
            }
            else if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                centerPos = Conversions.LatLonToMeters(GPSSystem.Instance().Location.toVector2dyx()).toVector2();
                radius = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            }
            else
            {
                return true;
            }
            float margin = 150;
            Vector2 offset = pos - centerPos;
            // The area is a square: each axis offset is compared with radius times
            // ZoneMercatorMeter plus a 150 margin, all in projected metres. With a scaled radius
            // of 500, halfSide is 650, so an offset of (600, -640) is inside and (700, 0) is
            // outside.
            double halfSide = radius * Constant.ZoneMercatorMeter() + margin;
            if (offset.x >= -halfSide && offset.x <= halfSide && offset.y >= -halfSide && offset.y <= halfSide)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
