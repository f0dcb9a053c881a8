/*
 * Builds one shop card for a Commodity under the content parent it is given, and handles its
 * purchase. OnInitial creates the card, colors the name outline by rarity and shows a half price
 * with a tag for offers not yet bought. A tap asks the parent UI_ShopPanel to open its buy popup,
 * and that popup's Buy calls OnBuyClick. OnBuyClick checks the wool balance and the stack limit,
 * sends BUY_FROM_MARKET with the item id and writes the returned counts into GameInfo. It then
 * restores the full price after a discounted buy and hands the card back to the panel for the
 * flying animation.
 */
using DG.Tweening;
using SimpleJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_ShopProp : UIBase
    {
        private Text text_name;
        private Image img_commodity;
        /// <summary>
        /// Public so that the buy popup can copy the price shown on the card.
        /// </summary>
        public ScrollerNumberText text_price;
        private Image img_priceUnit;
        private Button commodityButton;
        private GameObject halfPrice;

        /// <summary>
        /// Outline colors for each rarity. Any other rarity keeps the prefab's outline color.
        /// </summary>
        private static Color normalGrey = new Color(0.612f, 0.612f, 0.612f);
        private static Color rareBlue = new Color(0.267f, 0.478f, 0.749f);
        private static Color perfectPurple = new Color(0.77f, 0.372f, 0.675f);

        private Commodity commodity;
        private Transform parent;        
        /// <summary>
        /// Holds the undiscounted price. It is set only on the half-price path and is restored
        /// after the first purchase.
        /// </summary>
        private int fullPrice;

        public UI_ShopProp(Commodity commodity, Transform parent)
        {
            this.commodity = commodity;
            this.parent = parent;
        }

        public Commodity Commodity
        {
            get { return commodity; }
        }

        protected override void OnInitial()
        {
            if(_root == null)
            {
                _root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Shop/UI_ShopProp"), parent).transform;
            }
            
            text_name = _root.Find("Name").GetComponent<Text>();
            text_name.text = commodity.commodityName;
            Outline outline = text_name.GetComponent<Outline>();
            if(commodity.rarity == PropRarity.Normal)
            {
                outline.effectColor = normalGrey;
            }
            else if(commodity.rarity == PropRarity.Rare)
            {
                outline.effectColor = rareBlue;
            }
            else if(commodity.rarity == PropRarity.Perfect)
            {
                outline.effectColor = perfectPurple;
            }
            

            img_commodity = _root.Find("Image").GetComponent<Image>();
            img_commodity.sprite = commodity.commodityImage;
            halfPrice = _root.Find("Image_Half").gameObject;

            text_price = _root.Find("Price/Text").GetComponent<ScrollerNumberText>();
            img_priceUnit = _root.Find("Price/Image").GetComponent<Image>();
            img_priceUnit.sprite = commodity.unitImage;

            _root.GetComponent<Button>().onClick.AddListener(OnCommodityClick);

            // Items not yet bought (count > 0) show half price, except the rename card. The halved
            // value is stored back, e.g. 15 becomes 7; the full price is kept for the first buy.
            if (commodity.count > 0 && commodity.commodityId != PropertyID.ReNameCard)
            {
                fullPrice = commodity.price;
                commodity.price = Mathf.FloorToInt(commodity.price / 2.0f);
                text_price.text = commodity.price.ToString();
                halfPrice.SetActive(true);
            }
            else
            {
                text_price.text = commodity.price.ToString();
                halfPrice.SetActive(false);
            }
        }

        /// <summary>
        /// Opens the panel's popup instead of buying directly. The cast expects the parent to be
        /// UI_ShopPanel.
        /// </summary>
        private void OnCommodityClick()
        {
            AudioManager.PlayBtnClick();

            ((UI_ShopPanel)GetParent()).OpenBuyPopup(this);
        }
        
        public void OnBuyClick()
        {
            Dictionary<PropertyID, Property> myProperty = GameInfo.Instance().myProperty;
            // Checks the wool balance and the stack limit locally. If either check fails, an error
            // message is shown and no request is sent.
            if (GameInfo.Instance().Wool >= commodity.price)
            {
                if (myProperty.ContainsKey(commodity.commodityId) && myProperty[commodity.commodityId].num >= Property.maxNum)
                {
                    CommonPageManager.ShowErrorMessage("该道具数量已达到上限");
                    return;
                }

                // The item id is sent as a string argument. On code 200 the reply lists new
                // totals, and these replace the stored values rather than being added to them.
                MessageManager.Instance().SendMessage(MessageType.BUY_FROM_MARKET, (code, resultList) =>
                {
                    if (code == 200)
                    {
                        Debug.Log("购买道具成功");
                        for (int i = 0; i < resultList.Count; i++)
                        {
                            JsonObject item = resultList[i];
                            PropertyID propertyId = (PropertyID)Convert.ToInt32(item["objectId"]);
                            int num = Convert.ToInt32(item["count"]);

                            // A Wool entry sets the balance, an owned item has its count
                            // overwritten, and an item not yet owned is added to the inventory.
                            if(propertyId == PropertyID.Wool)
                            {
                                GameInfo.Instance().Wool = num;
                            }
                            else if (myProperty.ContainsKey(propertyId))
                            {
                                myProperty[propertyId].num = num;
                            }
                            else
                            {
                                GameInfo.Instance().myProperty.Add(propertyId, new Property(propertyId, num));
                            }
                        }

                        // After the first purchase the discount tag floats away and the full price
                        // comes back, so 7 becomes the original 15 again, however many buys end
                        // within the tween.
                        if(halfPrice.activeSelf)
                        {
                            halfPrice.transform.DOLocalMoveY(halfPrice.transform.localPosition.y + 30f, 0.5f).OnComplete(()=>
                            {
                                halfPrice.SetActive(false);
                                commodity.price = fullPrice;
                                text_price.SetValue(commodity.price.ToString(), 0f);
                            });
                            halfPrice.GetComponent<Image>().DOFade(0, 0.5f);
                            commodity.count = 0;
                        }                        
                        ((UI_ShopPanel)GetParent()).ShowBuyAnim(_root, commodity.commodityProperty);
                    }

                },
                ((int)commodity.commodityId).ToString());
            }
            else
            {
                CommonPageManager.ShowErrorMessage("羊毛数量不够");
            }
            
        }
    }
}
