/*
 * Builds one row of the third ranking tab, with the name and two counts side by side. The
 * constructor stores the name, instantiates the prefab under the given parent and caches the
 * widgets, but does not draw the row. A new row keeps the prefab's own contents until the panel
 * has set attackCount, stealCount and rankNum and calls RefreshUI.
 */
namespace Shearing
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One row in the attack/steal tab. attackCount holds attacks and stealCount holds thefts, and the panel
    /// ranks rows by their sum.
    /// </summary>
    public class UI_RankInfo3 : UIBase
    {
        public string nickName;
        public int attackCount;
        public int stealCount;
        public int rankNum;
        private Image img_rankNum;
        private Image img_bg;
        private Text text_num;
        private Text text_name;
        private Text text_value1;
        private Text text_value2;

        public UI_RankInfo3(Transform trans, string name)
        {
            this.nickName = name;
            this.Create(trans);
        }

        private void Create(Transform trans)
        {
            if (this._root == null)
            {
                this._root = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Rank/UI_RankInfo3"), trans).transform;
            }
            // rankNum is still zero here, so a fresh row is named "0". Create ends without
            // drawing, and the row shows prefab defaults until RefreshUI runs.
            this._root.name = this.rankNum.ToString();
            this.img_rankNum = this._root.Find("Image_rank").GetComponent<Image>();
            this.img_bg = this._root.GetComponent<Image>();
            this.text_num = this._root.Find("Text_num").GetComponent<Text>();
            this.text_name = this._root.Find("Text_name").GetComponent<Text>();
            this.text_value1 = this._root.Find("Text_value1").GetComponent<Text>();
            this.text_value2 = this._root.Find("Text_value2").GetComponent<Text>();
        }

        public void RefreshUI()
        {
            // Putting the row at child index rankNum follows the rank order the panel assigns, so
            // refreshing rows 0, 1, 2 in turn sorts the list.
            this._root.SetSiblingIndex(this.rankNum);
            this._root.name = this.rankNum.ToString();
            // Ranks 0, 1 and 2 use the sprites named 1, 2 and 3 and hide the number text. Every
            // other rank shows rankNum + 1, so rankNum 5 reads 6.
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
            // An exact string match against the local player's nickname selects the background
            // sprite for that player's own row.
            if (this.nickName == GameInfo.Instance().nickName)
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_my");
            }
            else
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_other");
            }
            this.text_name.text = this.nickName;
            // The two counts are shown separately, although the panel ranks rows by their sum.
            this.text_value1.text = this.attackCount.ToString();
            this.text_value2.text = this.stealCount.ToString();
        }
    }
}
