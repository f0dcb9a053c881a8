/*
 * Runs the market window. LoadCommodities sends two requests, one for the list of offers and one
 * for the purchase log. When both have answered, it marks the offers already bought and hands the
 * list to DisplayCommodities, which rebuilds the cards, the page dots and the content width. Props
 * without a treasure-box type go to a paged prop tab, and treasure boxes go to a second tab.
 * Display and Hide scale the background in and out, and they start or reset the clock animators.
 * The first show of each tab plays a staggered card entrance. A purchase passes from the card to
 * OpenBuyPopup, then to Buy, then to the card's OnBuyClick, and back to ShowBuyAnim on this panel.
 */
using DG.Tweening;
using static Shearing.MessageManager;
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// Holds the data for one offer. The constructor copies the server values and looks up the
    /// item's constant Property to fill in the sprite, name and rarity. price and count stay
    /// writable because the card halves the price, and both the panel and the card set count to 0
    /// once the item is bought.
    /// </summary>
    public class Commodity
    {
        public Commodity(PropertyID propertyId, int price, ConsumeType consumeType,int count)
        {
            commodityId = propertyId;           
            this.price = price;
            this.count = count;
            this.consumeType = consumeType;

            // When this lookup returns null, the image, name and rarity keep their defaults and
            // commodityProperty stays null.
            commodityProperty = Property.GetConstProperty(propertyId);

            if (commodityProperty != null)
            {
                commodityImage = Resources.Load<Sprite>(commodityProperty.imgPath);
                commodityName = commodityProperty.propertyName;
                rarity = commodityProperty.rareLv;
            }

            if(consumeType == ConsumeType.Wool)
            {
                unitImage = Resources.Load<Sprite>("Textures/Commodity/home_money_1");
            }
            else
            {
                Debug.LogError("错误！此处并没有被正确设置，请修改此处！");
                unitImage = Resources.Load<Sprite>("Textures/home_money_1");
            }
        }

        public PropertyID commodityId { get; private set; }
        public int price { get; set; }
        public ConsumeType consumeType { get; private set; }
        public Sprite commodityImage { get; private set; }
        public Sprite unitImage { get; private set; }
        public string commodityName { get; private set; }
        public PropRarity rarity { get; private set; }
        public int count { get; set; }
        public Property commodityProperty { get; private set; }
    }

    public class UI_ShopPanel : UIBase
    {
        private Button btn_close;
        private RectTransform contentParent_prop;
        private RectTransform contentParent_treasure;
        private RectTransform pageIndexParent;
        private HorizontalPageView pageView_prop; 
        private HorizontalPageView pageView_treasure;
        private Toggle toggle_prop;
        private Toggle toggle_treasure;

        private GameObject panel_prop;
        private GameObject panel_treasure;        
        /// <summary>
        /// Holds the latest merged list from the server. It is replaced as a whole each time both
        /// requests have finished.
        /// </summary>
        private List<Commodity> commodities;

        private List<Image> pageIndexImages;

        private GameObject buyPopup;
        private UI_ShopProp selectedProp;
        private GameObject bgGo;
        private GameObject animImg;

        /// <summary>
        /// Each flag is set once its tab has played its entrance animation. From then on the
        /// coroutine for that tab exits at once.
        /// </summary>
        private bool firstShow_prop;
        private bool firstShow_treasure;
        /// <summary>
        /// Stays false until the first LoadCommodities finishes its time check. It is set back to
        /// false inside the 05:56–06:04 window so that the next call fetches the list again.
        /// </summary>
        private bool firstEnterShopPage;


        /// <summary>
        /// currentPageIndex is the 1-based page marked by the dots. maxPageIndex is the number of
        /// three-card pages on the prop tab.
        /// </summary>
        private int currentPageIndex = 1;
        private int maxPageIndex = 1;

        /// <summary>
        /// Sets the horizontal distance between the centers of neighbouring page dots.
        /// </summary>
        float space = 50f;

        /// <summary>
        /// Both dot sprites are loaded on first use and reused after that.
        /// </summary>
        private Sprite selectedIndexSprite = null;
        private Sprite unSelectedIndexSprite = null;

        protected override void OnInitial()
        {
            if(_root == null)
            {
                _root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Shop/UI_ShopPanel"), UITool.CanvasGo.transform).transform;
            }

            // The panel starts inactive, so the activeSelf check in Display lets the opening
            // animation run on the first show.
            _root.gameObject.SetActive(false);

            btn_close = _root.Find("Bg/Btn_close").GetComponent<Button>();

            pageIndexParent = _root.Find("Bg/Panel_prop/PageIndex") as RectTransform;

            pageView_prop = _root.Find("Bg/Panel_prop/Scroll View").GetComponent<HorizontalPageView>();
            pageView_treasure = _root.Find("Bg/Panel_treasure/Scroll View").GetComponent<HorizontalPageView>();
            contentParent_prop = pageView_prop.content;            
            contentParent_treasure = pageView_treasure.content;

            panel_prop = _root.Find("Bg/Panel_prop").gameObject;
            panel_treasure = _root.Find("Bg/Panel_treasure").gameObject;

            buyPopup = _root.Find("Bg/BuyPopup").gameObject;
            buyPopup.SetActive(false);

            panel_prop.SetActive(true);
            panel_treasure.SetActive(false);

            toggle_prop = _root.Find("Bg/ToggleGroup/Toggle_prop").GetComponent<Toggle>();
            toggle_treasure = _root.Find("Bg/ToggleGroup/Toggle_treasure").GetComponent<Toggle>();

            // Only the prop toggle has a listener. When its isOn turns false, the handler treats
            // that as a switch to the treasure tab, so one handler covers both tabs.
            toggle_prop.onValueChanged.AddListener(OnToggleChanged);

            animImg = _root.Find("Bg/Anim_buy").gameObject;
            bgGo = _root.Find("Bg").gameObject;

            // Buy sits inside the popup. The popup root's own Button closes the popup through
            // HideItem.
            _root.Find("Bg/BuyPopup/Bg/Btn_buy").GetComponent<Button>().onClick.AddListener(Buy);
      
            
            btn_close.onClick.AddListener(OnExitButtonClick);
            buyPopup.GetComponent<Button>().onClick.AddListener(HideItem);

            // Starts the first fetch during setup, so the list can arrive before the panel is
            // first shown.
            LoadCommodities();
        }

        /// <summary>
        /// Refetches the list only when the conditions in LoadCommodities allow it, then shows the
        /// panel.
        /// </summary>
        public void OnShopButtonClick()
        {
            AudioManager.PlayBtnClick();         

            LoadCommodities();
            Display();
        }

        private void OnExitButtonClick()
        {
            // The button is re-enabled only when the closing tween in Hide completes, so it can't
            // be pressed again while the panel shrinks.
            btn_close.interactable = false;
            AudioManager.PlayBtnClick();
            Hide();
        }

        public void OnToggleChanged(bool isOn)
        {
            AudioManager.PlayBtnClick();

            // The chosen tab is made non-interactable, so clicking it again does nothing. Both
            // toggle states are set again to match the tab. After the first run of each tab, its
            // entrance coroutine returns at once.
            if (isOn)
            {
                panel_prop.SetActive(true);
                panel_treasure.SetActive(false);
                toggle_prop.interactable = false;
                toggle_treasure.interactable = true;     
                toggle_prop.isOn = true;
                toggle_treasure.isOn = false;

                TaskHelper.StartCoroutine(ShowPropPanel());                
            }
            else
            {
                panel_prop.SetActive(false);
                panel_treasure.SetActive(true);
                toggle_prop.interactable = true;
                toggle_treasure.interactable = false;
                toggle_prop.isOn = false;
                toggle_treasure.isOn = true;

                TaskHelper.StartCoroutine(ShowTreasurePanel());
            }
        }

        private void LoadCommodities()
        {
            // The list is fetched again on the first call while the flag is still false, after a
            // reconnection, or when the previous call fell inside the 05:56–06:04 window.
            if (!firstEnterShopPage || MessageHandler.reconnection)
            {

                List<Commodity> totalCommodities = new List<Commodity>();
                List<PropertyID> boughtPropertyIds = new List<PropertyID>();


                // The first delegate uses both lists that the two requests below fill. Each
                // request calls onFinished whether or not it got code 200, so a failed request
                // just leaves its list empty.
                TaskHelper.BeginParallelTasks(
                    () =>
                    {
                        // A bought offer keeps its card but gets count 0, which makes UI_ShopProp
                        // show the full price. A bought rename card is dropped from the list
                        // altogether.
                        foreach (PropertyID boughtId in boughtPropertyIds)
                        {
                            Commodity bought = totalCommodities.Find((item) => { return item.commodityId == boughtId; });
                            if(bought != null)
                            {
                                bought.count = 0;
                                if(boughtId == PropertyID.ReNameCard)
                                {
                                    // Removes the first match, which is the same item found above.
                                    totalCommodities.Remove(totalCommodities.Where((item) => { return item.commodityId == boughtId; } ).FirstOrDefault());
                                }
                            }
                        }
                        commodities = totalCommodities;
                        DisplayCommodities(commodities);
                    },

                    (onFinished) =>
                    {
                        MessageManager.Instance().SendMessage(MessageType.GET_DAILY_MARKET_LIST, (code, resultList) =>
                        {
                            if (code == 200)
                            {
                                for (int i = 0; i < resultList.Count; i++)
                                {
                                    JsonObject item = resultList[i];

                                    int objectId = Convert.ToInt32(item["objectId"]);
                                    int currencyId = Convert.ToInt32(item["currencyId"]);
                                    int count = Convert.ToInt32(item["count"]);
                                    int cost = Convert.ToInt32(item["cost"]);

                                    // A currencyId of 1 maps to Wool, and any other value maps to
                                    // GoldWool.
                                    totalCommodities.Add(
                                        new Commodity((PropertyID)objectId, cost, currencyId == 1 ? ConsumeType.Wool : ConsumeType.GoldWool, count));
                                }
                            }

                            onFinished();
                        });
                    },

                    (onFinished) =>
                    {
                        MessageManager.Instance().SendMessage(MessageType.GET_DAILY_MARKET_BUY_LOG_LIST, (code, resultList) =>
                        {
                            if (code == 200)
                            {
                                for (int i = 0; i < resultList.Count; i++)
                                {
                                    PropertyID propertyID = (PropertyID)Convert.ToInt32(resultList[i]["objectId"]);
                                    boughtPropertyIds.Add(propertyID);
                                }
                            }

                            onFinished();
                        });
                    }
                ); 

                // The reconnection flag is cleared here, so the next open does not fetch again on
                // its account.
                if (MessageHandler.reconnection)
                {
                    MessageHandler.reconnection = false;
                }
            }

            // Uses server-synced time. Between 05:56 and 06:04 the flag is cleared. For example, a
            // call at 05:58 makes the next call fetch again, while after a call at 06:10 the next
            // call reuses the list.
            DateTime now = TimerSystem.Instance().GetSyncTime();
            if ((now.Hour == 5 && now.Minute > 55) || (now.Hour == 6 && now.Minute < 5))
            {
                firstEnterShopPage = false;
            }
            else
            {
                firstEnterShopPage = true;
            }
        }

        private void DisplayCommodities(List<Commodity> commodities)
        {            
            // Releases every card from an earlier load before building new ones, so a new fetch
            // does not stack duplicate cards.
            List<UI_ShopProp> uiShopProps = FindChildren<UI_ShopProp>();
            if(uiShopProps != null && uiShopProps.Count > 0)
            {
                for (int i = 0; i < uiShopProps.Count; i++)
                {
                    uiShopProps[i].Release();
                }
            }

            // Reset before the dots are built, so the first dot is drawn as selected.
            currentPageIndex = 1;

            // Every card on the prop tab counts toward pages, three per page. For example, 7
            // cards give 3 pages and 6 give 2; with no cards there are 0 pages.
            int count = 0;
            //获取道具数量
            foreach (Commodity commodity in commodities)
            {
                if(commodity.commodityProperty.propType != PropType.TreasureBox)
                {
                    ++count;
                }
            }

            maxPageIndex = count % 3 == 0 ? count / 3 : count / 3 + 1;
            DisplayPageIndex();
            
            float imgWidth = 0f;
            // The page view reports page changes through OnPageChanged, which moves the selected
            // dot.
            pageView_prop.InitialPageView(OnPageChanged, maxPageIndex);

            for (int i = 0; i < commodities.Count; i++)
            {
                UI_ShopProp item;

                // Every type other than TreasureBox goes to the prop tab, as counted for pages
                // above.
                if(commodities[i].commodityProperty.propType != PropType.TreasureBox)
                {
                    item = new UI_ShopProp(commodities[i], contentParent_prop);
                }
                else
                {
                    item = new UI_ShopProp(commodities[i], contentParent_treasure);
                }
                
                // The cards call GetParent and cast the result to UI_ShopPanel, so each card is
                // added as a child of this panel.
                item.Initial();
                AddChild(item);
            }

            // Reads the width of the card prefab. Together with the layout spacing, it sizes the
            // content to whole pages.
            imgWidth = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Shop/UI_ShopProp").GetComponent<RectTransform>().rect.width;
            float spacing = contentParent_prop.GetComponent<HorizontalLayoutGroup>().spacing;
            // The content spans maxPageIndex*3 card slots plus the gaps between them. For example,
            // 2 pages with 200-wide cards and spacing 20 give 6*200 + 5*20 = 1300, so a last page
            // that is only partly filled still scrolls fully into view.
            pageView_prop.content.sizeDelta = new Vector2(maxPageIndex * 3 * imgWidth + (maxPageIndex * 3 - 1) * spacing, pageView_prop.content.sizeDelta.y);
        }

        private IEnumerator ShowPropPanel()
        {
            if (firstShow_prop)
            {
                yield break;
            }

            firstShow_prop = true;
            // Resets the view to the first page and the first dot before the entrance plays.
            pageView_prop.horizontalNormalizedPosition = 0;
            OnPageChanged(1);

            // Hides every card first. Each card is then raised 40 units and tweened back to y 0
            // while it fades in, with a new card every 0.4 s.
            foreach (CanvasGroup child in contentParent_prop.GetComponentsInChildren<CanvasGroup>())
            {
                child.alpha = 0; 
            }

            // Waits one frame with the cards hidden before they are moved.
            yield return null;

            for (int i = 0; i < contentParent_prop.childCount; i++)
            {
                AudioManager.PlayEffect("弹出", false);
                contentParent_prop.GetChild(i).transform.localPosition += new Vector3(0, 40f, 0f);
                contentParent_prop.GetChild(i).GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetEase(Ease.OutSine);
                contentParent_prop.GetChild(i).DOLocalMoveY(0, 0.3f);

                // From the fourth card on, the view scrolls to the end and the last page is
                // marked.
                if (i > 2)
                {
                    pageView_prop.DOHorizontalNormalizedPos(1, 0.3f);
                    OnPageChanged(maxPageIndex);
                }
                
                yield return new WaitForSeconds(0.4f);
            }
        }

        private IEnumerator ShowTreasurePanel()
        {
            if (firstShow_treasure)
            {
                yield break;
            }

            firstShow_treasure = true;            
            // Plays the same entrance as the prop tab, but faster (0.2 s tweens and 0.3 s per
            // card) and with no paging or scrolling.
            pageView_treasure.horizontalNormalizedPosition = 0;

            foreach (CanvasGroup child in contentParent_treasure.GetComponentsInChildren<CanvasGroup>())
            {
                child.alpha = 0;
            }

            yield return null;

            for (int i = 0; i < contentParent_treasure.childCount; i++)
            {
                AudioManager.PlayEffect("弹出", false);
                contentParent_treasure.GetChild(i).transform.localPosition += new Vector3(0, 40f, 0f);
                contentParent_treasure.GetChild(i).GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutSine);
                contentParent_treasure.GetChild(i).DOLocalMoveY(0, 0.2f);
                yield return new WaitForSeconds(0.3f);
            }
        }

        private void DisplayPageIndex()
        {
            // Destroys the dots from the previous list before new ones are made.
            if (pageIndexImages != null)
            {
                for (int i = 0; i < pageIndexImages.Count; i++)
                {
                    GameObject.Destroy(pageIndexImages[i].gameObject);
                }
            }

            if(selectedIndexSprite == null)
            {
                selectedIndexSprite = Resources.Load<Sprite>("Textures/Commodity/home_circular");
            }

            if(unSelectedIndexSprite == null)
            {
                unSelectedIndexSprite = Resources.Load<Sprite>("Textures/Commodity/home_circular2");
            }

            pageIndexImages = new List<Image>();
            for (int i = 1; i <= maxPageIndex; i++)
            {
                GameObject dot = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Shop/IndexImage"), pageIndexParent);
                // Centers the row of dots on its parent. For example, with 3 pages and space 50
                // the dots sit at -50, 0 and 50.
                dot.GetComponent<RectTransform>().anchoredPosition = new Vector2(space * (i - 1) - space * (maxPageIndex - 1) / 2, 0);
                Image image = dot.GetComponent<Image>();
                pageIndexImages.Add(image);
                if(currentPageIndex == i)
                {
                    image.sprite = selectedIndexSprite;
                }
                else
                {
                    image.sprite = unSelectedIndexSprite;
                }
            }
        }

        /// <summary>
        /// Does nothing while there are no dots (before the first list, or with no cards on the
        /// prop tab). currentPage is 1-based and must not be greater than maxPageIndex, or the
        /// index goes out of range.
        /// </summary>
        private void OnPageChanged(int currentPage)
        {
            if(pageIndexImages == null || pageIndexImages.Count == 0)
            {
                return;
            }
            pageIndexImages[currentPageIndex - 1].sprite = unSelectedIndexSprite;
            currentPageIndex = currentPage;
            pageIndexImages[currentPageIndex - 1].sprite = selectedIndexSprite;
        }

        public void OpenBuyPopup(UI_ShopProp item)
        {
            selectedProp = item;
            // Fills the popup from the tapped card. The price is copied from the card's text, so a
            // discounted card shows its half price here.
            buyPopup.transform.Find("Bg/ItemImage").GetComponent<Image>().overrideSprite = item.Commodity.commodityImage;
            buyPopup.transform.Find("Bg/name").GetComponent<Text>().text = item.Commodity.commodityName;
            buyPopup.transform.Find("Bg/Btn_buy/Text").GetComponent<Text>().text = item.text_price.text;
            // Two full-width spaces indent the first line of the description.
            buyPopup.transform.Find("Bg/Image_des/Text").GetComponent<Text>().text = "　　" + item.Commodity.commodityProperty.detail;

            Transform bg = buyPopup.transform.Find("Bg");
            buyPopup.SetActive(true);
            // Grows the popup card from zero to full size over 0.3 s, and HideItem reverses this.
            bg.transform.localScale = Vector3.zero;
            bg.transform.DOScale(1f, 0.3f);
        }

        /// <summary>
        /// Hides the popup right after the purchase request is sent, without waiting for the
        /// server's reply.
        /// </summary>
        private void Buy()
        {
            AudioManager.PlayBtnClick();
            selectedProp.OnBuyClick();
            HideItem();
        }

        /// <summary>
        /// Flies a copy of the item image out of the bought card. It swells to 1.5x while rising 30
        /// units, then shrinks to nothing while moving to local (580, 130). When it lands, the
        /// UI_ChangeViewCtrl found under this panel's parent plays ShockAnim.
        /// </summary>
        public void ShowBuyAnim(Transform trans, Property property)
        {
            Transform anim = animImg.transform;

            anim.position = trans.position;
            animImg.GetComponent<Image>().overrideSprite = property.GetImage();

            animImg.SetActive(true);            
            anim.DOScale(1.5f, 0.5f).OnComplete(() =>
            {
                anim.DOScale(0f, 0.5f);
                anim.DOLocalMove(new Vector3(580f, 130f, 0f), 0.5f).OnComplete(() =>
                {      
                    GetParent().FindChild<UI_ChangeViewCtrl>().ShockAnim();
                });                
            });
            anim.DOMoveY(anim.transform.position.y + 30f, 0.5f);

            // The rename card fades out and is destroyed now, which matches LoadCommodities
            // leaving a bought rename card out of later lists. Its button is disabled first, so
            // the card can't be tapped during the fade.
            if(property.propertyId == PropertyID.ReNameCard)
            {
                trans.GetComponent<Button>().enabled = false;
                trans.GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(()=>
                {
                    GameObject.Destroy(trans.gameObject);
                });
            }
        }
        

        private void HideItem()
        {
            Transform bg = buyPopup.transform.Find("Bg");
            // Sets full scale first, so the shrink always starts from size 1. The popup is
            // deactivated once the scale reaches 0.
            bg.transform.localScale = Vector3.one;
            bg.transform.DOScale(0f, 0.3f).OnComplete(() =>
            {
                buyPopup.SetActive(false);
            });            
        }

        public override void Hide()
        {
            // IsActive drops at once. The root is deactivated only after the 0.5 s shrink, and at
            // that point the close button is re-enabled and the clock parts and the Anim image are
            // reset for the next Display.
            IsActive = false;

            if (_root != null && _root.gameObject.activeSelf)
            {
                bgGo.transform.localScale = Vector3.one;
                bgGo.transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    btn_close.interactable = true;
                    _root.gameObject.SetActive(false);
                    _root.Find("Bg/ShopImage/Clock/pendulum").localEulerAngles = Vector3.zero;
                    _root.Find("Bg/ShopImage/Clock/Circle/1").localEulerAngles = Vector3.zero;
                    _root.Find("Bg/ShopImage/Clock/Circle/2").localEulerAngles = Vector3.zero;
                    _root.Find("Bg/Anim").GetComponent<Image>().enabled = false;
                });
            }
        }

        public override void Display()
        {
            IsActive = true;

            // Runs only while the root is inactive, so on a panel that is already open this call
            // changes nothing except IsActive.
            if (_root != null && !_root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(true);
                _root.transform.SetAsLastSibling();
                
                // Scales the background from 0.1 to 1 with an overshoot, and the selected tab's
                // entrance starts at the same time. The shop and clock animators restart from time
                // 0 once the scale finishes.
                bgGo.transform.localScale = Vector3.one * 0.1f;                
                if (toggle_prop.isOn)
                {
                    TaskHelper.StartCoroutine(ShowPropPanel());
                }
                else
                {
                    TaskHelper.StartCoroutine(ShowTreasurePanel());
                }
                bgGo.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    _root.Find("Bg/Anim").GetComponent<Animator>().Play("Shop", 0, 0);
                    _root.Find("Bg/ShopImage/Clock/pendulum").GetComponent<Animator>().Play("Clock_0", 0, 0);
                    _root.Find("Bg/ShopImage/Clock/Circle/1").GetComponent<Animator>().Play("Clock_1", 0, 0);
                    _root.Find("Bg/ShopImage/Clock/Circle/2").GetComponent<Animator>().Play("Clock_2", 0, 0);
                });
            }
        }
    }


}
