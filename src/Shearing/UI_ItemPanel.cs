/*
 * Runs the item backpack popup on the map scene: it lists the player's items, pages through them
 * in groups of four, and applies the two item actions to a selected pasture. ShowItemPanel locks
 * the map and fills the list through InitItemData. It then pans to the target, pops up a lock
 * overlay and waits for a click outside the panel to close everything. UseStealItem draws a dotted
 * path, moves the GPS marker along it and sends the steal request. UseDestroyItem refreshes the
 * target from the server before the attack mini-game, and GetDestroyMsg applies the attack result.
 * Both flows read the target from the shared pastureController field and write rewards back into
 * GameInfo.
 */
using DG.Tweening;
using SimpleJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_ItemPanel : UIBase
    {
        /// <summary>
        /// Cached in OnInitial, along with the other scene references below, so every later method
        /// assumes OnInitial has already run.
        /// </summary>
        private ScrollRect scrollRect_item;
        private Transform content;
        private GameObject noItemTip;
        private GameObject lockObj;
        private GameObject progressBar;
        private RectTransform bgGo;
        /// <summary>
        /// Every slot on the page, both real items and blank filler slots; its count is always
        /// padded to a multiple of four and drives the paging in OnLeftBtnClick and
        /// OnRightBtnClick.
        /// </summary>
        private List<GameObject> slotList = new List<GameObject>();
        /// <summary>
        /// Only the slots that hold a real item; blank filler slots are left out.
        /// </summary>
        public List<UI_Item> allItem = new List<UI_Item>();
        /// <summary>
        /// Current page number, starting at zero; it is reset whenever InitItemData rebuilds the
        /// list.
        /// </summary>
        private int index;
        /// <summary>
        /// Target pasture of the current action, set by ShowItemPanel and read by the steal and
        /// attack flows when they build requests and write results.
        /// </summary>
        private PastureController pastureController;
        private MapSceneManager mapSceneManager;
        /// <summary>
        /// Full-screen overlay shown while an item animation or request is in progress; it is
        /// created lazily and hidden again on every outcome path.
        /// </summary>
        public GameObject animShaderObj;
        /// <summary>
        /// Path markers from the latest ShowLine call; ShowMoveAnim turns their positions into the
        /// marker's route.
        /// </summary>
        private GameObject[] lines;
        private UI_AttackGame attackGame;



        /// <summary>
        /// The attack mini-game is created once here and registered as a child, so its Root exists
        /// before ShowItemPanel's click filter checks against it.
        /// </summary>
        public UI_ItemPanel(MapSceneManager mapSceneManager)
        {
            this.mapSceneManager = mapSceneManager;
            attackGame = new UI_AttackGame();
            AddChild(attackGame);
        }

        protected override void OnInitial()
        {
            // Builds the panel from its prefab only when no root was supplied, then hides it until
            // ShowItemPanel is called.
            if (_root == null)
            {
                GameObject itemPanelObj = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_ItemPanel");
                _root = Object.Instantiate(itemPanelObj, UITool.CanvasGo.transform, false).transform;
            }

            _root.gameObject.SetActive(false);

            scrollRect_item = _root.Find("Bg/Scroll View").GetComponent<ScrollRect>();
            content = scrollRect_item.content;
            noItemTip = _root.Find("Bg/NoItemTip").gameObject;
            bgGo = _root.Find("Bg").GetComponent<RectTransform>();

            // Parks the background just below the canvas: y = -H/2 - h/2. For a 1920-high canvas
            // and a 400-high background that is -1160; the enter tween later moves it to -760,
            // exactly one background height higher.
            bgGo.anchoredPosition = new Vector2(0, -UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2 - bgGo.rect.height / 2);

            _root.Find("Bg/NoItemTip/Btn_add").GetComponent<Button>().onClick.AddListener(OpenShopPanel);
            _root.Find("Bg/Btn_left").GetComponent<Button>().onClick.AddListener(OnLeftBtnClick);
            _root.Find("Bg/Btn_right").GetComponent<Button>().onClick.AddListener(OnRightBtnClick);
        }

        /// <summary>
        /// 清理所有container里面物体
        /// </summary>
        private void ClearAllItem()
        {
            // Unity's Destroy takes effect at the end of the frame, so the children stay in place
            // while this loop walks them by index.
            allItem.Clear();
            var childCount = content.transform.childCount;
            for (var i = 0; i < childCount; i++)
            {
                Object.Destroy(content.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// 显示道具背包界面
        /// </summary>
        /// <param name="type">道具类型</param>
        /// <param name="pastureController">目标牧场物体</param>
        public void ShowItemPanel(PropType type, PastureController pastureController)
        {
            // A null target makes the whole call do nothing: the map is not locked and the panel
            // stays hidden.
            if (pastureController != null)
            {
                this.pastureController = pastureController;
                mapSceneManager.LockMap();

                

                #region 动态加载锁定界面
                // The lock overlay is built once and reused on later calls; the progress bar
                // starts at zero scale so it can grow in.
                if (lockObj == null)
                {
                    GameObject lockObject = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Lock");
                    lockObj = Object.Instantiate(lockObject, UITool.CanvasGo.transform);
                    lockObj.SetActive(false);

                    progressBar = lockObj.transform.Find("ProgressBar").gameObject;
                    progressBar.SetActive(false);

                    progressBar.transform.localScale = Vector3.zero;
                }
                #endregion


                //刷新道具背包
                _root.gameObject.SetActive(true);
                // Rebuilds the slots before the skin loops below, because those loops restyle
                // every child of content.
                InitItemData(type);

                //设置道具背包的外观
                if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
                {
                    _root.Find("Bg").GetComponent<Image>().enabled = true;
                    _root.Find("Bg/Btn_left").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_left");
                    _root.Find("Bg/Btn_left").GetComponent<Image>().SetNativeSize();
                    _root.Find("Bg/Btn_right").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_right");
                    _root.Find("Bg/Btn_right").GetComponent<Image>().SetNativeSize();

                    //设置道具Icon的外观
                    for (int i = 0; i < content.childCount; i++)
                    {
                        content.GetChild(i).Find("Bg").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_ltemTooltip_box");
                        content.GetChild(i).Find("Bg/Toggle/Btn_use").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_use");
                        content.GetChild(i).Find("Bg/Toggle/Btn_use").GetComponent<Image>().SetNativeSize();
                    }
                }
                else
                {
                    _root.Find("Bg").GetComponent<Image>().enabled = false;
                    _root.Find("Bg/Btn_left").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_left1");
                    _root.Find("Bg/Btn_left").GetComponent<Image>().SetNativeSize();
                    _root.Find("Bg/Btn_right").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_right1");
                    _root.Find("Bg/Btn_right").GetComponent<Image>().SetNativeSize();

                    //设置道具Icon的外观
                    for (int i = 0; i < content.childCount; i++)
                    {
                        content.GetChild(i).Find("Bg").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_ltemTooltip_box3");
                        content.GetChild(i).Find("Bg/Toggle/Btn_use").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Items/home_btn_use1");
                        content.GetChild(i).Find("Bg/Toggle/Btn_use").GetComponent<Image>().SetNativeSize();
                    }
                }

                //播放进入动画
                bgGo.DOAnchorPosY(-UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2 + bgGo.rect.height / 2, 0.5f).SetEase(Ease.OutQuint);

                //UI开始移动
                mapSceneManager.MoveMapWithAnimation(pastureController.pasture.Gps, 0f, () =>
                {
                    lockObj.transform.localScale = Vector3.one * 2.5f;
                    lockObj.SetActive(true);
                    lockObj.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
                    {
                        if (type == PropType.Pasture)
                        {
                            progressBar.transform.localScale = Vector3.zero;
                            progressBar.SetActive(true);
                            progressBar.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
                            // Fill is the combined current durability over the combined maximum.
                            // For example, with pasture 300 + wall 200 against maxima 600 + 400,
                            // the fill is 500/1000 = 0.5. The * 1f forces floating-point division.
                            float value = ((pastureController.pasture.Durability + pastureController.pasture.CityWall.Durability) * 1f / (Constant.GetPastureDurability(pastureController.pasture.Lv) + Constant.GetCityWallDurability(pastureController.pasture.CityWall.Lv)));
                            lockObj.transform.Find("ProgressBar/Image").GetComponent<Image>().fillAmount = value;
                        }
                        else
                        {
                            lockObj.transform.Find("ProgressBar").gameObject.SetActive(false);
                        }

                        //等待特殊的单击（点击到道具界面就不解锁操作）
                        mapSceneManager.WaitForSpecialClick((obj) =>
                        {
                            // The close handler runs only for a click on empty space or on an
                            // object that is outside this panel and outside the attack game and is
                            // not tagged ShadowBg or Guide. Clicks inside the panel therefore
                            // leave the map locked.
                            return
                                obj == null
                                || (!obj.transform.IsChildOf(_root) && obj.tag != "ShadowBg" && obj.tag != "Guide" && !obj.transform.IsChildOf(attackGame.Root));
                        }, (obj) =>
                        {
                            pastureController = null;
                            mapSceneManager.UnlockMap();

                            if (lockObj != null)
                            {
                                // The progress bar shrinks first, then the overlay, so the two 0.2
                                // s tweens play in sequence.
                                progressBar.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
                                {
                                    progressBar.SetActive(false);
                                    lockObj.transform.DOScale(Vector3.zero, 0.2f).OnComplete(() =>
                                    {
                                        lockObj.SetActive(false);
                                    });
                                });
                            }

                            // Slides the panel back to the parked position set in OnInitial and
                            // deactivates it only after the tween finishes.
                            bgGo.DOAnchorPosY(-bgGo.rect.height / 2 - UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2, 0.2f).OnComplete(() =>
                            {
                                _root.gameObject.SetActive(false);
                            });

                            AudioManager.PlayBg("bgm_pasture");
                        });
                    });
                });
            }
        }

        /// <summary>
        /// 初始化道具数据
        /// </summary>
        public void InitItemData(PropType type)
        {
            // Resets the list, the page index and the scroll position together, so paging always
            // restarts at page zero.
            ClearAllItem();
            index = 0;
            scrollRect_item.horizontalNormalizedPosition = 0;

            slotList.Clear();

            int totalCount = 0;
            int emptyCount = 0;

            // Counts Pasture and Personal entries and how many of them have zero quantity; equal
            // counts mean there is nothing usable to show.
            foreach (KeyValuePair<PropertyID, Property> kv in GameInfo.Instance().myProperty)
            {
                if (kv.Value.propType == PropType.Pasture || kv.Value.propType == PropType.Personal)
                {
                    totalCount += 1;
                    if (kv.Value.num == 0)
                    {
                        emptyCount += 1;
                    }
                }
            }

            if (GameInfo.Instance().myProperty.Count != 0 && totalCount != emptyCount)
            {
                noItemTip.SetActive(false);


                // The requested type comes first, and the other type is appended after it; each
                // group is sorted by rareLv on its own. For example, for Personal, all Personal
                // items in rarity order are followed by all Pasture items in rarity order.
                var selectedItems = GameInfo.Instance().myProperty.Values.Where(t => t.propType == type).ToList();

                List<Property> otherItems;

                if (type == PropType.Personal)
                {
                    otherItems = GameInfo.Instance().myProperty.Values.Where(t => t.propType == PropType.Pasture).ToList();
                }
                else
                {
                    otherItems = GameInfo.Instance().myProperty.Values.Where(t => t.propType == PropType.Personal).ToList();
                }


                selectedItems = selectedItems.OrderBy(d => (int)d.rareLv).ToList();
                otherItems = otherItems.OrderBy(d => (int)d.rareLv).ToList();
                selectedItems.AddRange(otherItems);

                foreach (Property item in selectedItems)
                {
                    // Zero-quantity entries are skipped, so slots exist only for items the player
                    // actually holds.
                    if (item.num > 0)
                    {
                        //实例化Item并添加到控件集合中
                        UI_Item ui_item = new UI_Item();
                        AddChild(ui_item);
                        ui_item.InitInfo(item, type);
                        ui_item.Root.SetParent(content, false);
                        slotList.Add(ui_item.Root.gameObject);

                        //添加到Toggle组中(让同一时间只能选择一种道具)
                        ui_item.Root.Find("Bg/Toggle").GetComponent<Toggle>().group = _root.GetComponentInChildren<ToggleGroup>();

                        allItem.Add(ui_item);
                    }
                }

                //排列布局,根据Item个数不够4个就补全到4个
                while (slotList.Count % 4 != 0)
                {
                    //实例化Item
                    UI_Item ui_item = new UI_Item();
                    AddChild(ui_item);
                    ui_item.InitInfo(null, type);
                    ui_item.Root.SetParent(content, false);
                    slotList.Add(ui_item.Root.gameObject);
                }
            }
            else
            {
                //没有任何道具
                if (type == PropType.Personal)
                {
                    // The no-item tip's outline is turned off for Personal and on for every other
                    // type.
                    noItemTip.GetComponent<Outline>().enabled = false;
                }
                else
                {
                    noItemTip.GetComponent<Outline>().enabled = true;
                }
                noItemTip.SetActive(true);
            }

        }
        /// <summary>
        /// 打开权杖商店
        /// </summary>
        public void OpenShopPanel()
        {
            if (lockObj != null) lockObj.SetActive(false);
            bgGo.DOAnchorPosY(-bgGo.rect.height / 2 - UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2, 0.2f).OnComplete(() =>
            {
                _root.gameObject.SetActive(false);
            });

            // Reaches the shop through the grandparent UI node, so the panel must sit two levels
            // below a node that holds a UI_ShopPanel child.
            GetParent().GetParent().FindChild<UI_ShopPanel>().OnShopButtonClick();
            mapSceneManager.UnlockMap();
        }
        /// <summary>
        /// 右按钮事件
        /// </summary>
        public void OnRightBtnClick()
        {
            AudioManager.PlayBtnClick();

            // Pages = slotList.Count / 4, and index stops at pages - 1. With twelve slots there
            // are three pages, and the normalized positions are index/(3-1) = 0, 0.5 and 1.
            // Requiring more than four slots keeps the divisor at one or more.
            if (slotList.Count > 4 && index < slotList.Count / 4 - 1)
            {
                index++;
                scrollRect_item.DOHorizontalNormalizedPos(1 / ((float)(slotList.Count / 4) - 1) * index, 0.2f);
            }
        }
        /// <summary>
        /// 左按钮事件
        /// </summary>
        public void OnLeftBtnClick()
        {
            AudioManager.PlayBtnClick();

            // Uses the same page formula as the right button; when index is already 0 or there is
            // only one page, the click only plays the sound.
            if (slotList.Count > 4 && index > 0)
            {
                index--;
                scrollRect_item.DOHorizontalNormalizedPos(1 / ((float)(slotList.Count / 4) - 1) * index, 0.2f);
            }
        }

        #region 瞌睡机动画逻辑
        /// <summary>
        /// 播放道具使用的动画(瞌睡机)
        /// </summary>
        public void UseStealItem(UI_Item item)
        {
            if (animShaderObj == null)
            {
                animShaderObj = Object.Instantiate(Resources.Load("Prefabs/UI_Anim/UI_AnimShader") as GameObject, UITool.CanvasGo.transform);
            }

            animShaderObj.SetActive(true);
            // Moving the overlay to the last sibling draws it above everything else under the
            // canvas.
            animShaderObj.transform.SetAsLastSibling();

            //实例化Line对象用于修饰画面
            Vector3 startPos = mapSceneManager.LonlatToWorldPos(GPSSystem.Instance().Location.toVector2dyx());
            Vector3 endPos = pastureController.transform.localPosition;
            ShowLine(startPos, endPos);
            ShowMoveAnim(item);
        }

        /// <summary>
        /// 实例化一系列的参考Line
        /// </summary>
        private void ShowLine(Vector3 startPos, Vector3 endPos)
        {
            GameObject linePrefab = Resources.Load<GameObject>("Prefabs/Line");

            GameObject lineContainer;

            // Reuses the container named Line if one exists. Otherwise it creates one under
            // MapTerrain with an identity local transform, so positions on the container match
            // MapTerrain space.
            if (GameObject.Find("Line") != null)
            {
                lineContainer = GameObject.Find("Line");
            }
            else
            {
                lineContainer = new GameObject();
                lineContainer.transform.parent = GameObject.Find("MapTerrain").transform;
                lineContainer.transform.localPosition = Vector3.zero;
                lineContainer.transform.localRotation = Quaternion.identity;
                lineContainer.transform.localScale = Vector3.one;
                lineContainer.name = "Line";
            }

            Transform lineParent = lineContainer.transform;

            //计算必须要有的Line的数量
            float distance = Vector3.Distance(startPos, endPos);
            // Marker count grows with the distance scaled by the terrain scale. For example,
            // distance 50 at scale 2 gives 50*2*0.1 + 1 = 11 markers.
            int count = (int)(distance * lineParent.parent.localScale.x * 0.1f + 1);

            //计算Line之间的向量
            Vector3 offset = (endPos - startPos) / count;

            //先清理所有Line
            ClearLine();

            Debug.Log("GPS移动=" + startPos + ":" + endPos);

            lines = new GameObject[count];

            for (var i = 0; i < count; i++)
            {
                lines[i] = Object.Instantiate(linePrefab, lineParent);
                lines[i].name = i.ToString();
                // Lifts each marker 10 units on the up axis above the straight start-to-end line.
                lines[i].transform.localPosition = startPos + offset * i + Vector3.up * 10;
                // Points the marker along the path, then tips it 90 degrees about its own right
                // axis to lay it along the route.
                lines[i].transform.localRotation = Quaternion.LookRotation(offset);
                lines[i].transform.Rotate(Vector3.right, 90);
                // Divides by the terrain scale so the markers keep the same overall size whatever
                // the map zoom.
                lines[i].transform.localScale = Vector3.one * 30 / lineParent.parent.localScale.x;
            }


        }
        /// <summary>
        /// 清理所有的Line
        /// </summary>
        private void ClearLine()
        {
            // Depends on a GameObject named Line existing in the scene, which ShowLine ensures
            // before its first call.
            var lineParent = GameObject.Find("Line").transform;
            var childCount = lineParent.childCount;
            for (var i = 0; i < childCount; i++)
            {
                Object.Destroy(lineParent.GetChild(i).gameObject);
            }
        }

        private void ShowMoveAnim(UI_Item item)
        {
            //将Line的序列转换成RectTransform的序列
            Vector3[] objPaths = new Vector3[lines.Length];
            {
                Vector3 screenPos;
                Vector3 worldPos;

                for (int i = 0; i < lines.Length; i++)
                {
                    // Each marker's world position is projected to the screen with the main camera
                    // and then mapped into the panel's plane through the UI camera. The UI-space
                    // marker can then follow the same path drawn on the 3D map.
                    screenPos = Camera.main.WorldToScreenPoint(lines[i].transform.position);
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(_root.transform as RectTransform, screenPos, GameObject.Find("UIcamera").GetComponent<Camera>(), out worldPos);
                    objPaths[i] = worldPos;
                }
            }


            // Duration is 0.1 s per point, capped at 5 s: 11 points take 1.1 s, and 60 points take
            // 5 s.
            float duration = objPaths.Length * 0.1f > 5 ? 5 : objPaths.Length * 0.1f;
            GetParent().GetParent().FindChild<UI_MyGPS>().DoPathMove(objPaths, duration, () =>
            {
                // The steal request is sent only after the marker has finished its path.
                StealWoolMsg(item);

            });
        }

        /// <summary>
        /// 获取妖精草偷取结果
        /// </summary>
        private void StealWoolMsg(UI_Item item)
        {
            //隐藏定位图片
            GetParent().GetParent().FindChild<UI_MyGPS>().HideImg();

            //清理Line缓存
            ClearLine();

            //发送进入妖精草玩法
            MessageManager.Instance().SendMessage(MessageType.STEAL_PASTURE, (code, list) =>
            {
                //200为成功
                if (code == 200)
                {
                    // Item quantity, rewards and the overlay are updated inside the animation
                    // callback, so they change only after the success animation ends.
                    PastureAnimationHelper.PlayAnimation(item.property, () => {

                        //修正道具数量
                        GameInfo.Instance().myProperty[item.property.propertyId].num -= 1;
                        item.UpdateInfo(GameInfo.Instance().myProperty[item.property.propertyId].num);

                        // Reward deltas are new server totals minus the local values, so they must
                        // be computed before Wool and Exp are overwritten below. For example, with
                        // count 1500, local wool 1000 and buff 100, a base gain of 400 is shown,
                        // with the buff passed separately.
                        CommonPageManager.ShowAwardMessage((System.Convert.ToInt32(list[0]["count"])) - GameInfo.Instance().Wool - (System.Convert.ToInt32(list[4]["buffAmount"])),
                            (System.Convert.ToInt32(list[2]["exp"])) - GameInfo.Instance().Exp,
                            (System.Convert.ToInt32(list[3]["2001"])),
                            0, (System.Convert.ToInt32(list[3]["2003"])),
                            (System.Convert.ToInt32(list[4]["buffAmount"])),
                            0, 1f);

                        //保存羊毛数据
                        GameInfo.Instance().Wool = System.Convert.ToInt32(list[0]["count"]);

                        //保存经验
                        GameInfo.Instance().Exp = System.Convert.ToInt32(list[2]["exp"]);

                        // Adds the debris from key 2001 to an existing entry, or creates the entry
                        // when the player has none yet.
                        if (GameInfo.Instance().myProperty.ContainsKey(PropertyID.Debris_Personal))
                        {
                            GameInfo.Instance().myProperty[PropertyID.Debris_Personal].num += System.Convert.ToInt32(list[3]["2001"]);
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(PropertyID.Debris_Personal, new Property(PropertyID.Debris_Personal, System.Convert.ToInt32(list[3]["2001"])));
                        }

                        if (GameInfo.Instance().myProperty.ContainsKey(PropertyID.Debris_Special))
                        {
                            GameInfo.Instance().myProperty[PropertyID.Debris_Special].num += System.Convert.ToInt32(list[3]["2003"]);
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(PropertyID.Debris_Special, new Property(PropertyID.Debris_Special, System.Convert.ToInt32(list[3]["2003"])));
                        }

                        //开启羊毛动画
                        GameInfo.Instance().PlayGetWoolAnim();

                        animShaderObj.SetActive(false);
                    }, true);
                }                else if (code == 2001)//失败
                {
                    AudioManager.PlayEffect("失败", false);

                    //播放道具动画失败
                    PastureAnimationHelper.PlayAnimation(item.property, () => {

                        //修正道具数量
                        GameInfo.Instance().myProperty[item.property.propertyId].num -= 1;
                        item.UpdateInfo(GameInfo.Instance().myProperty[item.property.propertyId].num);

                        animShaderObj.SetActive(false);
                        CommonPageManager.ShowErrorMessage("捣乱失败！");
                    }, false);


                }
                else if (code == 2002)//山穷水尽
                {
                    // This branch and the code-900 branch show a temporary prefab, destroyed after
                    // 2 s, and do not change the item quantity.
                    GameObject failedAnim = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_StealOut"), UITool.CanvasGo.transform);
                    AudioManager.PlayEffect("山穷水尽", false);
                    Object.Destroy(failedAnim, 2);
                    animShaderObj.SetActive(false);

                }
                else if (code == 900)//被防御罩保护
                {
                    GameObject failedAnim = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_StealFailed"), UITool.CanvasGo.transform);
                    AudioManager.PlayEffect("狗叫", false);
                    Object.Destroy(failedAnim, 2);
                    animShaderObj.SetActive(false);
                }
                else if (code == 800)//数据错误
                {
                    CommonPageManager.ShowErrorMessage("数据错误");

                    animShaderObj.SetActive(false);
                }
                else
                {
                    // Unknown codes only hide the overlay, so the screen is never left covered.
                    animShaderObj.SetActive(false);
                }
            }, pastureController.pasture.Id.ToString(), ((int)item.property.propertyId).ToString());
        }

        #endregion

        #region 搬砖机动画逻辑

        /// <summary>
        /// 播放道具使用的动画（挖掘机）
        /// </summary>
        public void UseDestroyItem(UI_Item item)
        {
            if (animShaderObj == null)
            {
                animShaderObj = Object.Instantiate(Resources.Load("Prefabs/UI_Anim/UI_AnimShader") as GameObject, UITool.CanvasGo.transform);
            }

            animShaderObj.SetActive(true);
            animShaderObj.transform.SetAsLastSibling();

            // Shows the aim right away, while the target's current state is still being fetched.
            attackGame.ShowAim();

            MessageManager.Instance().SendMessage(MessageType.GET_PASTUREINFO, (code, list) =>
            {
                if (code == 200)
                {

                    JsonObject dic = list[0];

                    // Refreshes the cached target from the server before the attack, so the damage
                    // check and mini-game below use current values.
                    pastureController.pasture.Lv = System.Convert.ToInt32(list[0]["level"]);
                    pastureController.pasture.Durability = System.Convert.ToInt32(list[0]["durability"]);
                    pastureController.pasture.CityWall.Durability = System.Convert.ToInt32(dic["wallDurability"]);
                    JsonObject buildingDic = null;
                    if (dic["buildings"] != null)
                    {
                        // The buildings value is parsed again as JSON and read by string keys 1 to
                        // 5. Each key is written to one building's level; keys that are missing
                        // leave that level unchanged.
                        buildingDic = SimpleJson.SimpleJson.DeserializeObject(dic["buildings"].ToString()) as JsonObject;
                    }
                    //设置使用者的建筑等级
                    if (buildingDic != null)
                    {
                        object level;
                        if (buildingDic.TryGetValue("1", out level))
                        {
                            pastureController.pasture.BigGun.Lv = System.Convert.ToInt32(level.ToString());
                        }
                        if (buildingDic.TryGetValue("2", out level))
                        {
                            pastureController.pasture.CityWall.Lv = System.Convert.ToInt32(level.ToString());
                        }
                        if (buildingDic.TryGetValue("3", out level))
                        {
                            pastureController.pasture.Fence.Lv = System.Convert.ToInt32(level.ToString());
                        }
                        if (buildingDic.TryGetValue("4", out level))
                        {
                            pastureController.pasture.WareHouse.Lv = System.Convert.ToInt32(level.ToString());
                        }
                        if (buildingDic.TryGetValue("5", out level))
                        {
                            pastureController.pasture.Meadow.Lv = System.Convert.ToInt32(level.ToString());
                        }
                    }

                    //修正其防护罩情况
                    if (dic.ContainsKey("protectionTime"))
                    {
                        // The shield counts as active only while the protection time is still in
                        // the future relative to local time; without the key, IsShield is left as
                        // it was.
                        if ((System.DateTime.Parse(dic["protectionTime"].ToString()) - System.DateTime.Now).TotalHours > 0)
                        {
                            pastureController.pasture.IsShield = true;
                        }
                        else
                        {
                            pastureController.pasture.IsShield = false;
                        }
                    }
                    pastureController.UpdateInfo();

                    // The attack is cancelled only when both the pasture and its wall are
                    // completely damaged; otherwise the mini-game starts for this item.
                    if (pastureController.pasture.Damage == DamageState.CompletelyDamaged && pastureController.pasture.CityWall.Damage == WallState.CompletelyDamaged)
                    {
                        CommonPageManager.ShowErrorMessage("小主，对方牧场完全损坏，已经很惨啦，手下留情");
                        attackGame.Root.gameObject.SetActive(false);
                        animShaderObj.SetActive(false);

                        AudioManager.PlayBg("战斗配乐");
                        // This path and the error path below hide the mini-game and overlay,
                        // switch the background music and play an empty effect name.
                        AudioManager.PlayEffect("");
                    }
                    else
                    {
                        attackGame.ShowPoint(item);
                    }

                }
                else
                {
                    CommonPageManager.ShowErrorMessage("网络波动，请重新尝试！");

                    attackGame.Root.gameObject.SetActive(false);
                    animShaderObj.SetActive(false);

                    AudioManager.PlayBg("战斗配乐");
                    AudioManager.PlayEffect("");
                }


            }, pastureController.pasture.Id.ToString());
        }

        /// <summary>
        /// 等待播放动画
        /// </summary>
        public void GetDestroyMsg(UI_Item item)
        {
            //发送攻击并等待结果
            MessageManager.Instance().SendMessage(MessageType.ATTACK, (code, list) =>
            {
                // The mini-game is hidden first, whatever the response code.
                attackGame.Root.gameObject.SetActive(false);
                if (code == 200)
                {
                    PastureAnimationHelper.PlayAnimation(item.property, () => {

                        //修正道具数量
                        GameInfo.Instance().myProperty[item.property.propertyId].num -= 1;
                        item.UpdateInfo(GameInfo.Instance().myProperty[item.property.propertyId].num);


                        // List layout differs from the steal response: buffAmount sits at index 6
                        // and the debris counts at index 5. As in the steal flow, deltas are taken
                        // before Wool and Exp are overwritten.
                        CommonPageManager.ShowAwardMessage((System.Convert.ToInt32(list[0]["count"])) - GameInfo.Instance().Wool - (System.Convert.ToInt32(list[6]["buffAmount"])),
                            (System.Convert.ToInt32(list[2]["exp"])) - GameInfo.Instance().Exp,
                            0, (System.Convert.ToInt32(list[5]["2002"])),
                            (System.Convert.ToInt32(list[5]["2003"])),
                            0, (System.Convert.ToInt32(list[6]["buffAmount"])),
                            1f);

                        GameInfo.Instance().Wool = System.Convert.ToInt32(list[0]["count"]);
                        GameInfo.Instance().Exp = System.Convert.ToInt32(list[2]["exp"]);
                        pastureController.pasture.Durability = System.Convert.ToInt32(list[3]["durability"].ToString());
                        pastureController.pasture.CityWall.Durability = System.Convert.ToInt32(list[3]["wallDurability"].ToString());

                        // The server sends a percentage, scaled here to a fill; for example, 40
                        // becomes 0.4, tweened over 0.2 s on the lock overlay's bar.
                        float value = System.Convert.ToInt32(list[4]["durabilityRatio"].ToString()) * 0.01f;
                        lockObj.transform.Find("ProgressBar/Image").GetComponent<Image>().DOFillAmount(value, 0.2f);


                        // Debris from key 2002 goes to Debris_Pasture and debris from key 2003
                        // goes to Debris_Special; an entry is created when the player has none
                        // yet.
                        if (GameInfo.Instance().myProperty.ContainsKey(PropertyID.Debris_Pasture))
                        {
                            GameInfo.Instance().myProperty[PropertyID.Debris_Pasture].num += System.Convert.ToInt32(list[5]["2002"]);
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(PropertyID.Debris_Pasture, new Property(PropertyID.Debris_Pasture, System.Convert.ToInt32(list[5]["2002"])));
                        }

                        if (GameInfo.Instance().myProperty.ContainsKey(PropertyID.Debris_Special))
                        {
                            GameInfo.Instance().myProperty[PropertyID.Debris_Special].num += System.Convert.ToInt32(list[5]["2003"]);
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(PropertyID.Debris_Special, new Property(PropertyID.Debris_Special, System.Convert.ToInt32(list[5]["2003"])));
                        }

                        pastureController.UpdateInfo();

                        //结束动画
                        animShaderObj.SetActive(false);

                        //开启羊毛动画
                        GameInfo.Instance().PlayGetWoolAnim();

                    }, true);
                }
                else if (code == 900)
                {
                    CommonPageManager.ShowErrorMessage("对方突然使用了防护罩！");
                    animShaderObj.SetActive(false);

                    // Marks the target as shielded locally and refreshes its display; the item
                    // quantity is not reduced on this code.
                    pastureController.pasture.IsShield = true;

                    pastureController.UpdateInfo();
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("网络波动，请重新尝试！");
                    animShaderObj.SetActive(false);
                }
            }, GameInfo.Instance().myPasture.Id.ToString(), pastureController.pasture.Id.ToString(), ((int)item.property.propertyId).ToString());
        }

        #endregion
    }
}
