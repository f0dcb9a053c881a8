/*
 * Drives one slot in an item list. InitInfo binds a Property and the carrier type the list is
 * showing, greys out items of another type and wires a toggle that reveals a use button. Using a
 * matching item hands the slot to the parent UI_ItemPanel, and ConsumeProperty spends one on the
 * server before UpdateInfo applies the new count. At zero the slot empties: its root name is
 * cleared as the marker OnValueChanged checks, it moves to the end of its siblings, and the item
 * leaves the shared inventory.
 */
using DG.Tweening;
using SimpleJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_Item : UIBase
    {
        private Text text_num;
        private Image img_item;
        private Image img_icon;
        private Button btn_use;
        private Toggle toggle;

        public Property property;
        private PropType type;

        //-- 初始化
        public void InitInfo(Property property,PropType type)
        {
            this.property = property;
            this.type = type;
            // The same instance can be initialised again and reuses its existing root. The
            // listeners are removed before they are added, so repeated calls keep one of each.
            if (_root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_Item");
                _root = Object.Instantiate(prefab, GetParent().Root.transform).transform;
            }
            // Child references are looked up again on every call, once the root exists.
            text_num = _root.Find("Bg/Text").GetComponent<Text>();
            toggle = _root.Find("Bg/Toggle").GetComponent<Toggle>();
            btn_use = _root.Find("Bg/Toggle/Btn_use").GetComponent<Button>();
            img_item = _root.Find("Bg/Toggle").GetComponent<Image>();
            img_icon = _root.Find("Bg/Icon").GetComponent<Image>();

            //--没有道具不响应点击事件
            if (property == null)
            {
                // A null property leaves an empty slot with nothing to click.
                toggle.gameObject.SetActive(false);
                img_icon.gameObject.SetActive(false);
                text_num.gameObject.SetActive(false);
                return;
            }

            // A slot emptied earlier (null property or a count of zero) is shown again.
            toggle.gameObject.SetActive(true);
            img_icon.gameObject.SetActive(true);
            text_num.gameObject.SetActive(true);

            //--初始化按钮和toggle的响应事件
            btn_use.onClick.RemoveListener(UseButton);
            btn_use.onClick.AddListener(UseButton);
            toggle.onValueChanged.RemoveListener(OnValueChanged);
            toggle.onValueChanged.AddListener(OnValueChanged);

            // The use button stays hidden until the toggle is switched on.
            btn_use.gameObject.SetActive(false);
            // The root name holds the numeric item id; an empty name marks a used-up slot.
            _root.name = ((int) property.propertyId).ToString();
            img_item.overrideSprite = property.GetImage();
            text_num.text = property.num.ToString();
            //--按照当前的道具种类置灰对应的道具
            if (property.propType == type)
            {
                // An item matching the shown type uses the default material; any other gets the
                // gray material.
                img_item.material = null;
            }
            else
            {
                img_item.material = Resources.Load<Material>("Materials/Gray");
            }
            // Only personal and pasture types set an icon here; other types keep whatever sprite
            // the image already has.
            if (property.propType==PropType.Personal)
            {
                img_icon.overrideSprite = Resources.Load<Sprite>("Textures/PropertyImage/type_1");
            }
            else if (property.propType == PropType.Pasture)
            {
                img_icon.overrideSprite = Resources.Load<Sprite>("Textures/PropertyImage/type_2");
            }
            
        }

        //--当toggle被选中时,出现对应按钮
        public void OnValueChanged(bool isOn)
        {
            // Ignores toggle changes on a slot that UpdateInfo has emptied.
            if (_root.name != string.Empty)
            {
                AudioManager.PlayBtnClick();
                if (isOn)
                {
                    btn_use.gameObject.SetActive(true);
                    btn_use.transform.DOScale(1, 0.3F);
                }
                else
                {
                    // Hiding waits until the shrink tween completes.
                    btn_use.transform.DOScale(0, 0.3F).OnComplete(() => { btn_use.gameObject.SetActive(false); });
                }
            }
        }

        //-- 承载类型不一致点击使用按钮弹出提示
        public void UseButton()
        {
            AudioManager.PlayBtnClick();
            // A type mismatch only shows a message naming the mode to switch to; nothing is used.
            if (property.propType != type)
            {
                if (property.propType == PropType.Personal)
                {
                    CommonPageManager.ShowErrorMessage("请切换到人物使用", 1f);
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("请切换到牧场使用", 1f);
                }
            }
            else
            {
               if(property.propType == PropType.Personal)
               {
                   (GetParent() as UI_ItemPanel).UseStealItem(this);
               }
               else if(property.propType == PropType.Pasture)
               {
                   (GetParent() as UI_ItemPanel).UseDestroyItem(this);
               }
            }
        }

        //-- 消耗道具
        public void ConsumeProperty()
        {
            // Spends one of this item on the server. On 200 the remaining count from the reply
            // replaces the local one; other codes change nothing.
            MessageManager.Instance().SendMessage(MessageType.CONSUME_OBJECT, delegate(int code, System.Collections.Generic.List<JsonObject> list)
            {
                if (code == 200)
                {
                    property.num = System.Convert.ToInt32(list[0]["count"]);
                    UpdateInfo(property.num);
                }
            }, ((int)property.propertyId).ToString(), "1");
        }

        //-- 使用后更新道具状态
        public void UpdateInfo(int num)
        {
            text_num.text = num.ToString();
            // At zero the slot is emptied, sent to the end of the list, and the item is dropped
            // from the shared inventory.
            if (num == 0)
            {
                _root.name = string.Empty;
                toggle.gameObject.SetActive(false);
                img_icon.gameObject.SetActive(false);
                text_num.gameObject.SetActive(false);
                _root.SetAsLastSibling();
                GameInfo.Instance().myProperty.Remove(property.propertyId);
            }
        }
    }
}
