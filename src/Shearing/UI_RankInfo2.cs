/*
 * Builds one row of the second ranking tab. It works like the first tab's row but loads its own
 * prefab and shows value as a plain number. The constructor stores the name, instantiates the
 * prefab under the given parent, caches the widgets and draws once while rankNum and value are
 * still zero. The panel later fills both fields and calls RefreshUI so the row moves to its rank
 * position.
 */
namespace Shearing
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class UI_RankInfo2 : UIBase
    {
        public string nickName;
        public int value;
        public int rankNum;
        private Image img_rankNum;
        private Image img_bg;
        private Text text_num;
        private Text text_name;
        private Text text_value;

        public UI_RankInfo2(Transform trans, string name)
        {
            this.nickName = name;
            this.Create(trans);
        }

        private void Create(Transform trans)
        {
            if (this._root == null)
            {
                this._root = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Rank/UI_RankInfo2"), trans).transform;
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
            // Each RefreshUI moves the row to child index rankNum. Refreshing rows in ascending
            // rank therefore lays them out top to bottom by rank.
            this._root.SetSiblingIndex(this.rankNum);
            this._root.name = this.rankNum.ToString();
            // The three best ranks get a sprite loaded by rank plus one and no number. Below them
            // the number text reads rankNum + 1, so rankNum 4 shows 5.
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
            // The nickname is compared exactly with the local player's, which picks the
            // highlighted or the normal background.
            if (this.nickName == GameInfo.Instance().nickName)
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_my");
            }
            else
            {
                this.img_bg.overrideSprite = Resources.Load<Sprite>("Textures/Rank/rankings_other");
            }
            this.text_name.text = this.nickName;
            // This row shows the stored value unchanged.
            this.text_value.text = this.value.ToString();
        }
    }
}
