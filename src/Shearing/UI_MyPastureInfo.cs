/*
 * Shows a popup with the player's own pasture stats, read from GameInfo.Instance().myPasture.
 * OnInitial loads the prefab under the canvas when no root exists, caches the background and close
 * button, and wires closing. ShowMyPastureInfo then brings the popup to the front, slides the
 * background in from the left, and fills every building icon, stat text and income figure. The
 * close button is disabled while the panel slides out and is re-enabled only when an opening slide
 * finishes, so OnInitial must run before ShowMyPastureInfo.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace Shearing
{
    public class UI_MyPastureInfo : UIBase
    {
        #region UI
        private Button btn_close;
        #endregion
        /// <summary>
        /// Stored on each show; only its pasture level is read here, for the large pasture image.
        /// </summary>
        private PastureController pastureController;
        private Transform bgGo;
        protected override void OnInitial()
        {
            if (_root == null)
            {
                GameObject ui = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_MyPastureInfo");
                _root = GameObject.Instantiate(ui, UITool.CanvasGo.transform).transform;
            }
            _root.gameObject.SetActive(false);
            bgGo = _root.transform.Find("Bg");
            btn_close = _root.transform.Find("Bg/Btn_close").GetComponent<Button>();
            btn_close.onClick.AddListener(() =>
            {
                AudioManager.PlayBtnClick();
                if (_root != null)
                {
                    // Blocks repeat clicks during the slide-out; the opening tween in
                    // ShowMyPastureInfo turns the button back on.
                    btn_close.interactable = false;
                    RectTransform rectTransform = bgGo.GetComponent<RectTransform>();
                    rectTransform.anchoredPosition = Vector2.zero;
                    rectTransform.localScale = Vector3.one;
                    // Moves from x 0 to 1280 over 0.4 seconds, off the right side, and then
                    // deactivates the root.
                    rectTransform.DOAnchorPosX(1280f, 0.4f).OnComplete(() =>
                    {
                        _root.gameObject.SetActive(false);
                    });
                }
            });
        }
        public void ShowMyPastureInfo(PastureController pastureController)
        {
            AudioManager.PlayBtnClick();
            this.pastureController = pastureController;
            // Moved to the last sibling so the popup is drawn above the other canvas children.
            _root.SetAsLastSibling();
            _root.gameObject.SetActive(true);
            RectTransform rectTransform = bgGo.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.localScale = Vector3.one;
            // From() makes -1280 the start value and the reset position 0 the end, so the panel
            // slides in from the left; the close button becomes clickable only when it lands.
            rectTransform.DOAnchorPosX(-1280, 0.4f).From().OnComplete(() =>
            {
                btn_close.interactable = true;
            });

            // Icon paths join a building number with its level, so level 3 on building 1 gives
            // 1_3. overrideSprite is used here, and an Image shows it in place of its sprite.
            _root.Find("Bg/Build_1").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/1_" + GameInfo.Instance().myPasture.BigGun.Lv);
            // The wall icon also adds the damage state as an integer, so level 2 with damage 1
            // gives 2_2_1.
            _root.Find("Bg/Build_2").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + GameInfo.Instance().myPasture.CityWall.Lv
                + "_" + (int)GameInfo.Instance().myPasture.CityWall.Damage);
            _root.Find("Bg/Build_3").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/3_" + GameInfo.Instance().myPasture.Fence.Lv);
            _root.Find("Bg/Build_4").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/4_" + GameInfo.Instance().myPasture.WareHouse.Lv);
            _root.Find("Bg/Build_5").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/5_" + GameInfo.Instance().myPasture.Meadow.Lv);
            // Level 0 shows 0%. Otherwise the attack fraction is truncated to a whole percentage
            // and 100 is added, so Attack 0.25 shows 125%.
            _root.Find("Bg/Build_1/num").GetComponent<Text>().text = GameInfo.Instance().myPasture.BigGun.Lv == 0 ? "0%": ((int)(GameInfo.Instance().myPasture.BigGun.Attack * 100) + 100) + "%";
            _root.Find("Bg/Build_2/num").GetComponent<Text>().text = GameInfo.Instance().myPasture.CityWall.Durability.ToString();
            // Fractions become whole percentages by truncation: 0.155 shows 15%.
            _root.Find("Bg/Build_3/num").GetComponent<Text>().text = ((int)(GameInfo.Instance().myPasture.Fence.PreventSteal * 100)).ToString() + "%";
            _root.Find("Bg/Build_4/num").GetComponent<Text>().text = ((int)(GameInfo.Instance().myPasture.WareHouse.Defense * 100)).ToString() + "%";
            _root.Find("Bg/Build_5/num").GetComponent<Text>().text = ((int)(GameInfo.Instance().myPasture.Meadow.ProductionSpeed * 100)).ToString() + "%";

            // The pasture picture uses the level of the passed controller's pasture, while the
            // level label below reads myPasture.
            _root.Find("Bg/pasture").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/1_" + pastureController.pasture.Lv + "_1_1");
            _root.Find("Bg/pasture/lv").GetComponent<Text>().text = "Lv." + GameInfo.Instance().myPasture.Lv.ToString();
            _root.Find("Bg/pasture_Name").GetComponent<Text>().text = GameInfo.Instance().myPasture.NickName;

            _root.Find("Bg/pastureDur/num").GetComponent<Text>().text = GameInfo.Instance().myPasture.Durability.ToString();
            // Each meadow level adds 10%, and damage lowers the multiplier. Meadow.Lv 2 with
            // Damage 0 gives 1.2 × 3 × 0.5 × 100 = 180; level 0 with Damage 2 gives 1 × 1 × 50 =
            // 50.
            float profitUpNum = (1 + GameInfo.Instance().myPasture.Meadow.Lv * 0.1f) * (3 - (int)GameInfo.Instance().myPasture.Damage) * 0.5f * 100;
            _root.transform.Find("Bg/profitUp/num").GetComponent<Text>().text = profitUpNum.ToString("G7") + "%";
            // At 100% or more the first return badge is used, and below 100% the second; 180 picks
            // the first and 50 the second.
            if (profitUpNum >= 100)
            {
                _root.Find("Bg/profitUp").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/PastureInfo/rate of return_1");
            }
            else
            {
                _root.Find("Bg/profitUp").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/PastureInfo/rate of return_2");
            }

            // The shield sprite is picked by the integer damage state.
            _root.Find("Bg/pastureDur").GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/PastureImg/PastureInfo/Shield_" + (int)GameInfo.Instance().myPasture.Damage);
            // Base wool profit for the pasture level and damage is raised by the truncated
            // production percentage. ProductionSpeed 0.155 becomes 15, giving a factor of 1.15. G7
            // keeps at most seven significant digits before the unit suffix.
            _root.Find("Bg/profitWool/num").GetComponent<Text>().text = (Constant.WoolProfit(GameInfo.Instance().myPasture.Lv, GameInfo.Instance().myPasture.Damage)
                * (1 + ((int)(GameInfo.Instance().myPasture.Meadow.ProductionSpeed * 100) * 0.01f))).ToString("G7") + "羊毛/时";
        }
    }
}
