/*
 * Runs the backpack window: a scrolling grid of owned items, an info popup for the selected item,
 * a decompose popup with a quantity picker, and the effects of using an item. Display rebuilds the
 * grid from GameInfo.Instance().myProperty through InitProp, and each row is named after its item
 * id so later handlers can find it with content.Find. ShowPropInfo stores the chosen item in the
 * property field, which the use, decompose and quantity handlers then read. Using or decomposing
 * sends a server message, and the reply callback updates the shared item counts, the matching grid
 * row and any related panels. OnInitial must run before any other member, because it finds every
 * widget and wires every button listener.
 */
namespace Shearing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// UI_背包功能面板.
    /// </summary>
    public class UI_BackpackPanel : UIBase
    {
        /// <summary>
        /// 退出按钮.
        /// </summary>
        private Button btn_exit;

        /// <summary>
        /// 背景.
        /// </summary>
        private GameObject bgGo;

        /// <summary>
        /// 内容区.
        /// </summary>
        private Transform content;

        /// <summary>
        /// 道具信息面板.
        /// </summary>
        private GameObject infoPanel;

        /// <summary>
        /// 分解面板.
        /// </summary>
        private GameObject decomposePanel;

        /// <summary>
        /// 使用按钮.
        /// </summary>
        private Button btn_use;

        /// <summary>
        /// 分解
        /// </summary>
        private Button btn_decompose;

        /// <summary>
        /// 物品边界
        /// </summary>
        private Image img_frame;

        /// <summary>
        /// 道具图片.
        /// </summary>
        private Image img_propImage;

        /// <summary>
        /// 物品稀有度.
        /// </summary>
        private Image img_rarity;

        /// <summary>
        /// 道具详情.
        /// </summary>
        private Text text_des;

        /// <summary>
        /// 道具名字.
        /// </summary>
        private Text text_name;

        /// <summary>
        /// 稀有度名前.
        /// </summary>
        private Text text_rare;

        /// <summary>
        /// 道具拥有数量.
        /// </summary>
        private Text text_propNum;

        /// <summary>
        /// 分解数量
        /// </summary>
        private Text text_decomposeNum;

        /// <summary>
        /// 分解道具名前
        /// </summary>
        private Text text_decomposeName;

        /// <summary>
        /// 关闭按钮.
        /// </summary>
        private Button btn_close;

        /// <summary>
        /// 分解窗口返回按钮
        /// </summary>
        private Button btn_closeDecompose;

        /// <summary>
        /// 展示数据
        /// </summary>
        private Property property;

        /// <summary>
        /// 分解的物品的数量.
        /// </summary>
        private int decomposeNum = 1;

        /// <summary>
        /// Does nothing itself; all widget lookup and listener wiring happens in OnInitial.
        /// </summary>
        public UI_BackpackPanel()
        {
        }

        /// <summary>
        /// 初始化.
        /// </summary>
        protected override void OnInitial()
        {
            // The prefab is created only when no root exists yet, so a root that is already set is
            // reused instead of being instantiated again.
            if (_root == null)
            {
                _root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/" + "UI_Backpack/" + "UI_BackpackPanel"), UITool.CanvasGo.transform).transform;
            }

            // The window and both sub-popups start inactive; Display and ShowPropInfo turn them on
            // later.
            _root.gameObject.SetActive(false);
            // The widget paths below must match the prefab's hierarchy. A renamed node makes Find
            // return null, and the chained GetComponent or .gameObject call then throws.
            infoPanel = _root.Find("Bg/InfoPanel").gameObject;
            decomposePanel = _root.Find("Bg/DecomposePanel").gameObject;
            btn_use = infoPanel.transform.Find("Bg/Btn_use").GetComponent<Button>();
            btn_decompose = infoPanel.transform.Find("Bg/Btn_decompose").GetComponent<Button>();
            img_frame = infoPanel.transform.Find("Bg/Frame").GetComponent<Image>();
            img_propImage = infoPanel.transform.Find("Bg/Frame/Image").GetComponent<Image>();
            img_rarity = infoPanel.transform.Find("Bg/RareBg/Image").GetComponent<Image>();
            text_des = infoPanel.transform.Find("Bg/Text_des").GetComponent<Text>();
            btn_close = infoPanel.transform.Find("Bg/Btn_close").GetComponent<Button>();
            btn_closeDecompose = decomposePanel.transform.Find("Bg/Btn_close").GetComponent<Button>();
            btn_exit = _root.Find("Bg/btn_exit").GetComponent<Button>();
            text_name = infoPanel.transform.Find("Bg/Text_Name").GetComponent<Text>();
            text_rare = infoPanel.transform.Find("Bg/RareBg/TextBg/Text").GetComponent<Text>();
            text_propNum = decomposePanel.transform.Find("Bg/Frame/Text").GetComponent<Text>();
            text_decomposeNum = decomposePanel.transform.Find("Bg/Text_Num").GetComponent<Text>();
            text_decomposeName = decomposePanel.transform.Find("Bg/Text_Name").GetComponent<Text>();
            content = _root.Find("Bg/Scroll View/Viewport/Content");
            bgGo = _root.Find("Bg").gameObject;
            infoPanel.SetActive(false);
            decomposePanel.SetActive(false);

            // Each listener is added once here; the handlers read the property field, which
            // ShowPropInfo sets.
            btn_close.onClick.AddListener(HidePropInfoPanel);
            btn_closeDecompose.onClick.AddListener(HideDecomposePanel);
            btn_exit.onClick.AddListener(OnExitButtonClick);
            btn_use.onClick.AddListener(OnUseBtnClick);
            btn_decompose.onClick.AddListener(ShowDecomposePanel);
            // These three buttons are looked up only to attach listeners, so no field holds them.
            _root.Find("Bg/DecomposePanel/Bg/Btn_ok").GetComponent<Button>().onClick.AddListener(DecomposeProp);
            _root.Find("Bg/DecomposePanel/Bg/Text_Num/Btn_add").GetComponent<Button>().onClick.AddListener(AddNum);
            _root.Find("Bg/DecomposePanel/Bg/Text_Num/Btn_deduct").GetComponent<Button>().onClick.AddListener(DeductNum);
        }
        /// <summary>
        /// 道具使用按钮.
        /// </summary>
        private void OnUseBtnClick()
        {
            // Disabling Use stops a second tap from sending a second request while the popup
            // shrinks; ShowPropInfo turns the button back on for the next item.
            btn_use.interactable = false;
            // The popup only shrinks to 0.1 here, but ShowPropInfo resets its scale to zero before
            // showing it again, so the leftover scale never appears.
            infoPanel.transform.DOScale(Vector3.one * 0.1f, 0.5f).SetEase(Ease.InBack).OnComplete(() => { infoPanel.SetActive(false); });

            // Only treasure boxes, Special items and rename cards reach a handler; any other type
            // just closes the popup.
            if (property.propType == PropType.TreasureBox)
            {
                OnBoxButtonClick(property.propertyId);
            }
            else if (property.propType == PropType.Special)
            {
                OnUseBuffBtnClick(property.propertyId);
            }
            else if (property.propType == PropType.ReName)
            {
                ReName();
            }
        }

        /// <summary>
        /// 改名卡事件
        /// </summary>
        private void ReName()
        {
            // The backpack is hidden first so the rename animation plays over the map; it is
            // placed as the canvas's last sibling so it draws on top.
            Hide();
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_Rename"), UITool.CanvasGo.transform);
            go.transform.SetAsLastSibling();
            Transform trans = go.transform.Find("Image");
            trans.localScale = Vector3.zero;

            // Timing: a 0.5 s delay, a 0.4 s grow to full size, then a sound and a 1 s linear 360°
            // spin about Y. After that the animation object is destroyed and the name-setting
            // panel opens.
            trans.DOScale(Vector3.one, 0.4f).SetDelay(0.5f).OnComplete(() =>
            {
                AudioManager.PlayEffect("特殊道具", false);
                trans.DORotate(new Vector3(0, 360, 0), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear).OnComplete(() =>
                {
                    UnityEngine.Object.Destroy(go);
                    GetParent().FindChild<UI_SetNamePanel>().ShowPanel(false);
                });
            });
        }

        /// <summary>
        /// 使用buff等物品事件.
        /// </summary>
        /// <param name="buffId">Buff identifier.</param>
        private void OnUseBuffBtnClick(PropertyID buffId)
        {
            AudioManager.PlayEffect("特殊道具", false);

            // Fodder, Plunder and Shield go through the pasture buff message, which also carries
            // the pasture id. Thief and HerdingDog use the user buff message with the item id
            // alone. Other ids play the sound and do nothing else.
            if (buffId == PropertyID.Fodder || buffId == PropertyID.Plunder || buffId == PropertyID.Shield)
            {
                MessageManager.Instance().SendMessage(MessageType.USE_PASTURE_BUFF, (code, resultList) =>
                {
                    if (code == 200)
                    {
                        // Each reply entry names an item by objectId and gives its new expireTime.
                        // One of that item is taken from the local count, and the buff panel
                        // receives the new expiry time.
                        for (int i = 0; i < resultList.Count; i++)
                        {
                            var entry = resultList[i];
                            PropertyID id = (PropertyID)Convert.ToInt32(entry["objectId"]);
                            GameInfo.Instance().myProperty[id].num--;
                            string newTimeStr = entry["expireTime"].ToString();
                            GetParent().FindChild<UI_BuffPanel>().RefreshData(id, newTimeStr);
                        }

                        //更新道具数量
                        if (GameInfo.Instance().myProperty[buffId].num <= 0)
                        {
                            UnityEngine.Object.Destroy(content.Find(buffId.GetHashCode().ToString()).gameObject);
                        }
                        else
                        {
                            content.Find(buffId.GetHashCode().ToString() + "/Bg/Text_num").GetComponent<Text>().text = GameInfo.Instance().myProperty[buffId].num.ToString();
                        }

                        //提示
                        TimeSpan timeSpan = System.DateTime.Parse(GetParent().FindChild<UI_BuffPanel>().buffProperty[buffId].time) - TimerSystem.Instance().GetSyncTime();
                        if (timeSpan.TotalHours >= 1)
                        {
                            int hours = (int)timeSpan.TotalHours;
                            CommonPageManager.ShowTipMessage("你的<color=#FFC762FF>" + GameInfo.Instance().myProperty[buffId].propertyName + "</color>有效时间增加到<color=#62DEFFFF>" + hours + "小时</color>");
                        }
                        else
                        {
                            int minutes = (int)timeSpan.TotalMinutes;
                            CommonPageManager.ShowTipMessage("你的<color=#FFC762FF>" + GameInfo.Instance().myProperty[buffId].propertyName + "</color>有效时间增加到<color=#62DEFFFF>" + minutes + "分钟</color>");
                        }

                        //如果是加固道具，更新护盾状态
                        if (buffId == PropertyID.Shield)
                        {
                            // Shield also marks the local pasture as shielded and turns on the
                            // Shield sprite under the player's own pasture object, found by
                            // nickname, when that object exists.
                            GameInfo.Instance().myPasture.IsShield = true;
                            if (GameObject.Find("MapTerrain/PastureParent/").transform.Find(GameInfo.Instance().nickName) != null)
                            {
                                GameObject.Find("MapTerrain/PastureParent/").transform.Find(GameInfo.Instance().nickName + "/Sprites/Shield").gameObject.SetActive(true);
                            }
                        }
                    }
                }, new string[] { buffId.GetHashCode().ToString(), GameInfo.Instance().myPasture.Id.ToString() });
            }
            else if (buffId == PropertyID.Thief || buffId == PropertyID.HerdingDog)
            {
                MessageManager.Instance().SendMessage(MessageType.USE_USER_BUFF, (code, resultList) =>
                {
                    if (code == 200)
                    {
                        // Same handling as the pasture branch: every returned entry costs one of
                        // its item and refreshes its expiry in the buff panel.
                        for (int i = 0; i < resultList.Count; i++)
                        {
                            var entry = resultList[i];
                            PropertyID id = (PropertyID)Convert.ToInt32(entry["objectId"]);
                            GameInfo.Instance().myProperty[id].num--;
                            string newTimeStr = entry["expireTime"].ToString();
                            GetParent().FindChild<UI_BuffPanel>().RefreshData(id, newTimeStr);
                        }

                        //更新道具数量
                        if (GameInfo.Instance().myProperty[buffId].num <= 0)
                        {
                            UnityEngine.Object.Destroy(content.Find(buffId.GetHashCode().ToString()).gameObject);
                        }
                        else
                        {
                            content.Find(buffId.GetHashCode().ToString() + "/Bg/Text_num").GetComponent<Text>().text = GameInfo.Instance().myProperty[buffId].num.ToString();
                        }

                        //提示
                        TimeSpan timeSpan = System.DateTime.Parse(GetParent().FindChild<UI_BuffPanel>().buffProperty[buffId].time) - TimerSystem.Instance().GetSyncTime();
                        if (timeSpan.TotalHours >= 1)
                        {
                            int hours = (int)timeSpan.TotalHours;
                            CommonPageManager.ShowTipMessage("你的<color=#FFC762FF>" + GameInfo.Instance().myProperty[buffId].propertyName + "</color>有效时间增加到<color=#62DEFFFF>" + hours + "小时</color>");
                        }
                        else
                        {
                            int minutes = (int)timeSpan.TotalMinutes;
                            CommonPageManager.ShowTipMessage("你的<color=#FFC762FF>" + GameInfo.Instance().myProperty[buffId].propertyName + "</color>有效时间增加到<color=#62DEFFFF>" + minutes + "分钟</color>");
                        }
                    }
                }, new string[] { buffId.GetHashCode().ToString() });
            }
        }

        /// <summary>
        /// 宝箱按钮.
        /// </summary>
        /// <param name="treasureBoxID">Treasure box I.</param>
        private void OnBoxButtonClick(PropertyID treasureBoxID)
        {
            // The request sends only the box's id string, and the reply lists the rewards as
            // objectId and count pairs.
            MessageManager.Instance().SendMessage(MessageType.OPEN_CHEST, (code, resultList) =>
            {
                if (code == 200)
                {
                    List<Property> returnProps = new List<Property>();
                    // Each reward is added to the existing stack, or becomes a new entry. A result
                    // at or above Property.maxNum is set to exactly maxNum, so stacks are capped
                    // after adding, not before.
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        var entry = resultList[i];
                        PropertyID id = (PropertyID)Convert.ToInt32(resultList[i]["objectId"]);
                        int num = Convert.ToInt32(entry["count"]);
                        // returnProps keeps the counts as received, before the cap, and these
                        // unclamped numbers are the ones the reward panel displays.
                        returnProps.Add(new Property(id, num));

                        if (GameInfo.Instance().myProperty.ContainsKey(id))
                        {
                            GameInfo.Instance().myProperty[id].num += num;
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(id, new Property(id, num));
                        }

                        if (GameInfo.Instance().myProperty[id].num >= Property.maxNum)
                        {
                            GameInfo.Instance().myProperty[id].num = Property.maxNum;
                        }
                    }

                    infoPanel.SetActive(false);
                    // One box is taken off only after a 200 reply; the grid is not rebuilt here,
                    // and Display rebuilds it through InitProp the next time the window opens.
                    GameInfo.Instance().myProperty[treasureBoxID].num--;

                    Hide();

                    // The backpack is hidden first, so the chest animation and reward list play
                    // over the map.
                    DisplayAnimation(treasureBoxID, returnProps);
                }
                else
                {
                    Debug.LogError("错误！！打开宝箱失败，这里暂时没有相关的处理");
                }
            }, new string[] { treasureBoxID.GetHashCode().ToString() });
        }

        /// <summary>
        /// 展示宝箱动画，得到物品.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="properties">Properties.</param>
        private void DisplayAnimation(PropertyID id, List<Property> properties)
        {
            // Every step goes into one DOTween sequence. The chest grows for 0.5 s, then runs two
            // wobble cycles of 0.1 + 0.2 + 0.1 + 0.3 = 0.7 s each, ending at 1.9 s. A 0.2 s shake
            // follows, ending at 2.1 s, then a 0.3 s pause, and the reward panel grows from 2.4 s
            // to 2.7 s.
            Sequence seq = DOTween.Sequence();
            GameObject chestAnim = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_TreasureBoxAnim"), UITool.CanvasGo.transform, false);
            // The chest uses the box id's sprite with suffix _1 at first; the sprite is swapped to
            // suffix _2 when the Animator clip starts.
            chestAnim.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Backpack/" + id.GetHashCode() + "_1");
            chestAnim.transform.localScale = Vector3.zero;

            GameObject treasurePanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Backpack/UI_TreasurePanel"), UITool.CanvasGo.transform, false);

            // The OK button destroys the chest at once and shrinks the reward panel over 0.3 s
            // before destroying it.
            treasurePanel.transform.Find("Bg/Btn_ok").GetComponent<Button>().onClick.AddListener(() =>
            {
                UnityEngine.Object.Destroy(chestAnim);
                treasurePanel.transform.Find("Bg").DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                {
                    UnityEngine.Object.Destroy(treasurePanel);
                });
            });

            treasurePanel.transform.Find("Bg").localScale = Vector3.zero;
            ScrollRect scrollRect = treasurePanel.GetComponentInChildren<ScrollRect>();
            // Last sibling places the chest above the other canvas children; the reward panel does
            // the same in OnStart when its grow tween begins.
            chestAnim.transform.SetAsLastSibling();
            seq.Append(chestAnim.transform.DOScale(1f, 0.5f).OnComplete(
                () =>
                {
                    AudioManager.PlayEffect("宝箱摇晃音效", false);
                }));
            for (int i = 0; i < 2; i++)
            {
                seq.Append(chestAnim.transform.DORotate(new Vector3(0, 0, 20), 0.1f));
                seq.Append(chestAnim.transform.DORotate(new Vector3(0, 0, -20), 0.2f));
                seq.Append(chestAnim.transform.DORotate(new Vector3(0, 0, 0), 0.1f));
                seq.Append(chestAnim.transform.DOShakeRotation(0.3f, new Vector3(0, 0, 5)));
            }

            seq.Append(chestAnim.transform.DOShakeRotation(0.2f, new Vector3(0, 0, 0)).OnComplete(() =>
            {
                chestAnim.GetComponentInChildren<Animator>().Play("Chest", 0, 0);
                chestAnim.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Backpack/" + id.GetHashCode() + "_2");
            }));
            seq.AppendInterval(0.3f);
            seq.Append(treasurePanel.transform.Find("Bg").DOScale(1f, 0.3f).OnStart(() =>
            {
                treasurePanel.transform.SetAsLastSibling();
            }).OnComplete(() => scrollRect.verticalNormalizedPosition = 1));
            // Insert at 3.0 s fits between other steps: the chest shrinks from 3.0 to 3.5 s and is
            // then destroyed. This also stretches the sequence to 3.5 s, so any row tweens
            // appended below start at 3.5 s.
            seq.Insert(3.0f, chestAnim.transform.DOScale(0f, 0.5f).OnComplete(() => UnityEngine.Object.Destroy(chestAnim)));
            // With no rewards the sequence above still plays in full, chest and empty panel
            // included; only the row building is skipped.
            if (properties.Count == 0)
            {
                return;
            }

            for (int i = 0; i < properties.Count; i++)
            {
                // The outline colour comes from rarity: grey for Normal, and fixed colours for
                // Rare and Perfect. Any other rarity keeps the default new Color().
                UnityEngine.Color outlineColor = new Color();
                switch (properties[i].rareLv)
                {
                    case PropRarity.Normal:
                        outlineColor = UnityEngine.Color.grey;
                        break;

                    case PropRarity.Rare:
                        outlineColor = new Color(71f / 255f, 126f / 255f, 0.79545456f);
                        break;

                    case PropRarity.Perfect:
                        outlineColor = new Color(200f / 255f, 99f / 255f, 0.7f);
                        break;
                }

                // Rows start at zero scale and each grows in 0.2 s, one after another, so with
                // three rewards they appear at 3.5, 3.7 and 3.9 s.
                GameObject row = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Backpack/" + "UI_TreasureProp"), scrollRect.content.transform);
                (row.transform.Find("Bg/propsKind").GetComponent<Image>()).sprite = Resources.Load<Sprite>(properties[i].imgPath);
                (row.transform.Find("Bg/num").GetComponent<Text>()).text = properties[i].num.ToString();
                row.transform.Find("Bg/num").GetComponent<Outline>().effectColor = outlineColor;
                (row.transform.Find("Bg/name").GetComponent<Text>()).text = properties[i].propertyName.ToString();
                row.transform.Find("Bg/name").GetComponent<Outline>().effectColor = outlineColor;
                row.transform.localScale = Vector3.zero;
                seq.Append(row.transform.DOScale(1, 0.2f));
                // From the ninth row on (index 8 and above), each row adds a 0.4 s scroll to the
                // bottom so the newest row stays in view.
                if (i > 7)
                {
                    seq.Append(scrollRect.DOVerticalNormalizedPos(0, 0.4f));
                }
            }
        }

        /// <summary>
        /// 道具菜单.
        /// </summary>
        /// <param name="property">Property.</param>
        public void ShowPropInfo(Property property)
        {
            // The chosen item becomes the target of the Use, Decompose, Add and Deduct handlers
            // until ShowPropInfo is called for another item.
            AudioManager.PlayBtnClick();
            this.property = property;
            btn_use.interactable = true;

            //不同类型的物品稀有度显示不同文字
            switch (property.propType)
            {
                case PropType.Personal:
                    text_rare.text = "捣乱值"; break;
                case PropType.Pasture:
                    text_rare.text = "攻击力"; break;
                default:
                    text_rare.text = "稀有度"; break;
            }

            //不能使用的物品不显示使用按钮
            if (property.propType == PropType.Special || property.propType == PropType.TreasureBox || property.propType == PropType.ReName)
            {
                btn_use.gameObject.SetActive(true);
                if (property.propType == PropType.TreasureBox || property.propType == PropType.ReName)
                {
                    btn_decompose.gameObject.SetActive(false);
                    btn_use.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -100);
                }
                else
                {
                    btn_decompose.gameObject.SetActive(true);
                    btn_use.GetComponent<RectTransform>().anchoredPosition = new Vector2(-100, -100);
                    btn_decompose.GetComponent<RectTransform>().anchoredPosition = new Vector2(100, -100);
                }
            }
            else
            {
                btn_use.gameObject.SetActive(false);
                if (property.propType != PropType.Debris)
                {
                    btn_decompose.gameObject.SetActive(true);
                    btn_decompose.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -100);
                }
                else
                {
                    btn_decompose.gameObject.SetActive(false);
                }
            }
            //道具信息
            //查询用途，打开面板
            infoPanel.transform.localScale = Vector3.zero;
            // The popup grows from zero over 0.3 s, and Close stays as it was until the tween
            // ends; HidePropInfoPanel and ShowDecomposePanel are the ones that disable it.
            infoPanel.SetActive(true);
            infoPanel.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
            {
                btn_close.interactable = true;
            });
            // The frame sprite's name comes from the rarity's integer value, so the first enum
            // value loads frame_0.
            img_frame.overrideSprite = Resources.Load<Sprite>("Textures/Backpack/" + "frame_" + (int)property.rareLv);
            img_propImage.overrideSprite = property.GetImage();
            text_name.text = property.propertyName;
            switch (property.rareLv)
            {
                case PropRarity.Normal:
                    text_name.GetComponent<Outline>().effectColor = new Color(0.612f, 0.612f, 0.612f);
                    break;
                case PropRarity.Rare:
                    text_name.GetComponent<Outline>().effectColor = new Color(0.267f, 0.478f, 0.749f);
                    break;
                case PropRarity.Perfect:
                    text_name.GetComponent<Outline>().effectColor = new Color(0.77f, 0.372f, 0.675f);
                    break;
            }
            text_des.text = property.detail;
            // The bar fills in proportion to rareNum out of 12; rareNum 6 gives 0.5 and rareNum 12
            // fills it completely.
            img_rarity.fillAmount = property.rareNum / 12f;
        }

        /// <summary>
        /// 隐藏道具信息面板.
        /// </summary>
        public void HidePropInfoPanel()
        {
            // Close is disabled until ShowPropInfo's grow tween next completes, so repeated taps
            // do nothing while the popup is shrinking or hidden.
            AudioManager.PlayBtnClick();
            btn_close.interactable = false;
            infoPanel.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
            {
                infoPanel.SetActive(false);
            });
        }

        /// <summary>
        /// 展示分解面板
        /// </summary>
        private void ShowDecomposePanel()
        {
            btn_close.interactable = false;
            // The swap to the decompose popup runs in OnStart, when the shrink tween begins, not
            // when it finishes, so the info popup is switched off right away.
            infoPanel.transform.DOScale(Vector3.zero, 0.3f).OnStart(() =>
            {
                infoPanel.SetActive(false);
                btn_closeDecompose.interactable = false;
                decomposePanel.SetActive(true);
                // The decompose popup repeats the info popup's image, name outline colour and
                // frame for the current item, and shows the owned count as the upper limit.
                decomposePanel.transform.Find("Bg/Frame/Image").GetComponent<Image>().overrideSprite = property.GetImage();
                text_decomposeName.text = property.propertyName;

                switch (property.rareLv)
                {
                    case PropRarity.Normal:
                        text_decomposeName.GetComponent<Outline>().effectColor = new Color(0.612f, 0.612f, 0.612f);
                        break;
                    case PropRarity.Rare:
                        text_decomposeName.GetComponent<Outline>().effectColor = new Color(0.267f, 0.478f, 0.749f);
                        break;
                    case PropRarity.Perfect:
                        text_decomposeName.GetComponent<Outline>().effectColor = new Color(0.77f, 0.372f, 0.675f);
                        break;
                }

                decomposePanel.transform.Find("Bg/Frame").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Backpack/" + "frame_" + (int)property.rareLv);
                text_propNum.text = property.num.ToString();
                // The quantity goes back to 1 each time the popup opens, so a value picked for an
                // earlier item is not carried over.
                decomposeNum = 1;
                text_decomposeNum.text = "1";

                decomposePanel.transform.localScale = Vector3.zero;
                // The popup's Close stays disabled until the grow tween finishes.
                decomposePanel.transform.DOScale(Vector3.one, 0.3f).OnComplete(() =>
                {
                    btn_closeDecompose.interactable = true;
                });
            });
        }

        /// <summary>
        /// 隐藏分解面板
        /// </summary>
        private void HideDecomposePanel()
        {
            AudioManager.PlayBtnClick();
            // Only the decompose popup is shrunk and deactivated here; the info popup is not shown
            // again.
            btn_close.interactable = false;
            decomposePanel.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
            {
                decomposePanel.SetActive(false);
            });
        }

        /// <summary>
        /// 增加分解物品数量
        /// </summary>
        private void AddNum()
        {
            // Raises the quantity by one but never above the owned count: owning 3 with 3 chosen
            // leaves it at 3, and 2 chosen becomes 3.
            decomposeNum = decomposeNum + 1 > property.num ? property.num : decomposeNum + 1;
            text_decomposeNum.text = decomposeNum.ToString();
        }

        /// <summary>
        /// 减少分解物品数量
        /// </summary>
        private void DeductNum()
        {
            // Lowers the quantity by one but never below 1: at 1 the next value would be 0, so it
            // stays 1.
            decomposeNum = decomposeNum - 1 == 0 ? 1 : decomposeNum - 1;
            text_decomposeNum.text = decomposeNum.ToString();
        }

        /// <summary>
        /// 分解物品
        /// </summary>
        private void DecomposeProp()
        {
            // The popup closes at once, before the server replies; the local counts change only if
            // the reply is 200.
            HideDecomposePanel();
            // The item and amount are taken when the request is sent, so opening another item or
            // the decompose panel before the reply does not change what is subtracted locally.
            PropertyID decomposeId = property.propertyId;
            int decomposeCount = decomposeNum;
            MessageManager.Instance().SendMessage(MessageType.DECOMPOSE_OBJECT, (code, resultList) =>
            {
                if (code == 200)
                {
                    AudioManager.PlayEffect("分解", false);
                    // The decomposed amount comes off the stored count; a count of zero or less
                    // destroys the grid row, anything else relabels the row's number.
                    GameInfo.Instance().myProperty[decomposeId].num -= decomposeCount;
                    if (GameInfo.Instance().myProperty[decomposeId].num <= 0)
                    {
                        UnityEngine.Object.Destroy(content.Find(decomposeId.GetHashCode().ToString()).gameObject);
                    }
                    else
                    {
                        content.Find(decomposeId.GetHashCode().ToString() + "/Bg/Text_num").GetComponent<Text>().text = GameInfo.Instance().myProperty[decomposeId].num.ToString();
                    }

                    string displayStr = string.Empty;
                    // Each entry gives the new total of a resulting item, not an amount to add.
                    // The gain is the new total minus the old count, so 4 owned with a reply count
                    // of 7 shows "+3". Entries with no gain are left out of the tip, but the count
                    // is still overwritten.
                    foreach (SimpleJson.JsonObject json in resultList)
                    {
                        PropertyID objectId = (PropertyID)Convert.ToInt32((json["objectId"]).ToString());
                        int count = Convert.ToInt32((json["count"]).ToString());
                        if (GameInfo.Instance().myProperty.ContainsKey(objectId))
                        {
                            int plus = count - GameInfo.Instance().myProperty[objectId].num;
                            if (plus > 0)
                            {
                                displayStr += GameInfo.Instance().myProperty[objectId].propertyName + "+" + plus + "\n";
                            }
                            GameInfo.Instance().myProperty[objectId].num = count;
                        }
                        else
                        {
                            // An item not owned before is added with the returned count, and a
                            // count above zero is listed in full.
                            GameInfo.Instance().myProperty.Add(objectId, new Property(objectId, count));
                            if (count > 0)
                            {
                                displayStr += GameInfo.Instance().myProperty[objectId].propertyName + "+" + count + "\n";
                            }
                        }
                    }

                    CommonPageManager.ShowTipMessage(displayStr);
                    // The grid is rebuilt afterwards, so items gained from decomposing get rows
                    // too.
                    InitProp();
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("分解失败！");
                }
            }, new string[] { property.propertyId.GetHashCode().ToString(), decomposeNum.ToString() });
        }

        /// <summary>
        /// 初始化道具.
        /// </summary>
        public void InitProp()
        {
            //清空子节点
            int count = content.childCount;
            // The existing rows are destroyed before the grid is rebuilt from myProperty.
            for (int i = 0; i < count; i++)
            {
                UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
                RemoveAllChild();
            }

            //不把箱子放到后面
            Dictionary<PropertyID, Property> propPairDic = GameInfo.Instance().myProperty.Where(p => p.Key != PropertyID.NormalBox && p.Key != PropertyID.PerfectBox && p.Key != PropertyID.RareBox).ToDictionary(d => d.Key, d => d.Value);
            //按稀有度排序
            propPairDic = propPairDic.OrderBy(d => d.Value.rareLv).ToDictionary(pair => pair.Key, pair => pair.Value);

            // Boxes are gathered into their own dictionary and then unioned with the rarity-sorted
            // non-box items. Boxes come first in the combined sequence, and the grid takes its
            // order from the enumeration order of the rebuilt dictionary.
            Dictionary<PropertyID, Property> orderedPairDic = GameInfo.Instance().myProperty.Where(p => p.Key == PropertyID.NormalBox || p.Key == PropertyID.PerfectBox || p.Key == PropertyID.RareBox).ToDictionary(d => d.Key, d => d.Value);

            orderedPairDic = orderedPairDic.Union<KeyValuePair<PropertyID, Property>>(propPairDic).ToDictionary(pair => pair.Key, pair => pair.Value);

            foreach (var pair in orderedPairDic)
            {
                // Personal items and items with a count of zero or less get no row.
                if (pair.Value.propType == PropType.Personal || pair.Value.num <= 0)
                {
                    continue;
                }
                UI_BackpackProps props = new UI_BackpackProps();
                props.InitInfo(pair.Value, content);
                // The row is named with the id's hash-code string; the use and decompose handlers
                // build the same string to find this row through content.Find.
                props.Root.name = pair.Value.propertyId.GetHashCode().ToString();
                AddChild(props);
                props.AddBtnClickEvent(pair.Value);

                // Only treasure-box rows get the extra animation started by PlayAnim.
                if (pair.Value.propType == PropType.TreasureBox)
                {
                    props.PlayAnim();
                }
            }
        }

        /// <summary>
        /// 退出功能按钮.
        /// </summary>
        public void OnExitButtonClick()
        {
            AudioManager.PlayBtnClick();

            Hide();
        }

        /// <summary>
        /// 隐藏面板.
        /// </summary>
        public override void Hide()
        {
            // IsActive becomes false right away, even when the window is already hidden and no
            // animation runs.
            IsActive = false;
            if (_root != null && _root.gameObject.activeSelf)
            {
                // Exit is disabled during the 0.5 s InBack shrink and enabled again just before
                // the root is deactivated, so taps during the shrink do nothing.
                btn_exit.interactable = false;
                bgGo.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    btn_exit.interactable = true;
                    _root.gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// 展现面板.
        /// </summary>
        public override void Display()
        {
            AudioManager.PlayBtnClick();

            // The grid is rebuilt on every Display, so counts changed while the window was closed,
            // such as an opened box, appear when it opens again.
            InitProp();
            IsActive = true;
            // The grow animation plays only when the root is inactive; calling Display on a
            // visible window just rebuilds the grid.
            if (_root != null && !_root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(true);
                bgGo.transform.localScale = Vector3.zero;
                bgGo.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    btn_exit.interactable = true;
                });
            }
        }
    }
}
