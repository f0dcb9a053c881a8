/*
 * Builds one row of the first ranking tab and draws it. The constructor stores the player's name,
 * instantiates the row prefab under the given parent, caches its child widgets and draws the row
 * once. At that point rankNum and value are still zero, so the first draw puts the row at the top
 * with a value derived from zero. The owning panel then sets value and rankNum and calls RefreshUI
 * again to move and redraw the row.
 */
namespace Shearing
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class UI_RankInfo1 : UIBase
    {
        public string nickName;
        public int value;
        public int rankNum;
        private Image img_rankNum;
        private Image img_bg;
        private Text text_num;
        private Text text_name;
        private Text text_value;

        public UI_RankInfo1(Transform trans, string name)
        {
            this.nickName = name;
            this.Create(trans);
        }

        private void Create(Transform trans)
        {
            if (this._root == null)
            {
                this._root = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Rank/UI_RankInfo1"), trans).transform;
            }
            this._root.name = this.rankNum.ToString();
            this.img_rankNum = this._root.Find("Image_rank").GetComponent<Image>();
            this.img_bg = this._root.GetComponent<Image>();
            this.text_num = this._root.Find("Text_num").GetComponent<Text>();
            this.text_name = this._root.Find("Text_name").GetComponent<Text>();
            this.text_value = this._root.Find("Text_value").GetComponent<Text>();
            this.RefreshUI();
        }

        public void RefreshUI()
        {
            // Moving the row to sibling index rankNum sets its position under the parent. When the
            // panel refreshes rows in rank order 0, 1, 2 and so on, the children end up ordered by
            // rank.
            this._root.SetSiblingIndex(this.rankNum);
            this._root.name = this.rankNum.ToString();
            // Ranks 0 to 2 hide the number text and show the sprite named rankNum + 1. Any other
            // rank hides the image and shows the number instead, so rankNum 3 displays 4.
            switch (this.rankNum)
            {
                case 0:
                    this.img_rankNum.gameObject.SetActive(true);
                    this.text_num.gameObject.SetActive(false);
                    this.img_rankNum.overrideSprite = Resources.Load<Sprite>("Textures/Rank/1");
                    break;

                case 1:
                    this.img_rankNum.gameObject.SetActive(true);
                    this.text_num.gameObject.SetActive(false);
                    this.img_rankNum.overrideSprite = Resources.Load<Sprite>("Textures/Rank/2");
                    break;

                case 2:
                    this.img_rankNum.gameObject.SetActive(true);
                    this.text_num.gameObject.SetActive(false);
                    this.img_rankNum.overrideSprite = Resources.Load<Sprite>("Textures/Rank/3");
                    break;

                default:
                    this.img_rankNum.gameObject.SetActive(false);
                    this.text_num.gameObject.SetActive(true);
                    this.text_num.text = (this.rankNum + 1).ToString();
                    break;
            }
            // The background marks the row whose name exactly equals the local player's nickname.
            if (this.nickName == GameInfo.Instance().nickName)
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_my");
            }
            else
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_other");
            }
            this.text_name.text = this.nickName;
            // The text shows the result of Constant.ExpToLv for value, not value itself.
            this.text_value.text = Constant.ExpToLv(this.value).ToString();
        }
    }
}
