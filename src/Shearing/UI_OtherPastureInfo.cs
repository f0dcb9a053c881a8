/*
 * Shows a popup describing another player's pasture, passed in as a Pasture object. OnInitial
 * loads the prefab under the canvas when no root exists, caches the texts, images and close
 * button, and wires closing. ShowOtherPastureInfo activates the popup, slides it in from the left,
 * and fills the level, name, pasture picture and five building icons with their level labels. Only
 * levels are shown here, not building stats.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_OtherPastureInfo : UIBase
    {
        #region UI

        private Text Text_PastureLv;
        private Text Text_PastureName;
        private Text Text_DegreeDamage_Num;
        private Button Btn_info_close;

        #endregion
        private Transform bgGo;
        private Image Image_meadow;
        private Image Image_citywall;
        private Image Image_biggun;
        private Image Image_fence;
        private Image Image_warehouse;
        // The running slide; each slide kills the other first.
        private Tweener slideTween;
        protected override void OnInitial()
        {
            if (_root == null)
            {
                GameObject ui = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Popup/UI_OtherPastureInfo");
                _root = GameObject.Instantiate(ui, UITool.CanvasGo.transform).transform;
            }
            _root.gameObject.SetActive(false);
            Text_PastureLv = _root.transform.Find("Bg/Text_Lv").GetComponent<Text>();
            Text_PastureName = _root.transform.Find("Bg/Text_Name").GetComponent<Text>();
            Btn_info_close = _root.transform.Find("Bg/Btn_close").GetComponent<Button>();
            bgGo = _root.transform.Find("Bg");

            Image_meadow = _root.transform.Find("Bg/Image_meadow").GetComponent<Image>();
            Image_citywall = _root.transform.Find("Bg/Image_citywall").GetComponent<Image>();
            Image_biggun = _root.transform.Find("Bg/Image_biggun").GetComponent<Image>();
            Image_fence = _root.transform.Find("Bg/Image_fence").GetComponent<Image>();
            Image_warehouse = _root.transform.Find("Bg/Image_warehouse").GetComponent<Image>();
            Btn_info_close.onClick.AddListener(() =>
            {
                AudioManager.PlayBtnClick();
                if (_root != null)
                {
                    // Disabled while the panel slides out; only the opening tween's completion
                    // enables it again.
                    Btn_info_close.interactable = false;
                    RectTransform rectTransform = bgGo.GetComponent<RectTransform>();
                    rectTransform.anchoredPosition = Vector2.zero;
                    rectTransform.localScale = Vector3.one;
                    // Killing an unfinished opening slide stops its OnComplete from re-enabling
                    // the button during the slide-out.
                    slideTween.Kill();
                    // Slides from x 0 to 1280 over 0.4 seconds and then deactivates the root.
                    slideTween = rectTransform.DOAnchorPosX(1280, 0.4f).OnComplete(() =>
                    {
                        _root.gameObject.SetActive(false);
                    });
                }
            });
        }
        public void ShowOtherPastureInfo(Pasture pasture)
        {
            AudioManager.PlayBtnClick();
            _root.gameObject.SetActive(true);
            _root.SetAsLastSibling();
            RectTransform rectTransform = bgGo.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.localScale = Vector3.one;
            // Killing a running slide-out stops its OnComplete from deactivating the popup that is
            // now being reopened.
            slideTween.Kill();
            // From() starts at x -1280 and ends at the reset position 0, so the panel slides in
            // from the left.
            slideTween = rectTransform.DOAnchorPosX(-1280, 0.4f).From().OnComplete(() => 
            {
                Btn_info_close.interactable = true;
            });
            Text_PastureLv.text = "Lv." + pasture.Lv;
            Text_PastureName.text = pasture.NickName.ToString();
            // The pasture picture path is built from the pasture level with a fixed _1_0 suffix,
            // so level 2 gives 1_2_1_0.
            _root.transform.Find("Bg/Image_Intact").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Pasture/1_" + pasture.Lv + "_1_0");
            
            // Each icon joins a building number and its level, so meadow level 3 gives 5_3. The
            // label beneath puts the building name before the same level.
            Image_meadow.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/5_" + pasture.Meadow.Lv);
            Image_meadow.transform.Find("Text").GetComponent<Text>().text = "草场 Lv." + pasture.Meadow.Lv;
            // The wall icon always takes a fixed _1 suffix, because no damage state is read from
            // the passed pasture.
            Image_citywall.overrideSprite= Resources.Load<Sprite>("Textures/PastureImg/UpIcon/2_" + pasture.CityWall.Lv + "_1");
            Image_citywall.transform.Find("Text").GetComponent<Text>().text = "城墙 Lv." + pasture.CityWall.Lv;
            Image_fence.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/UpIcon/3_" + pasture.Fence.Lv);
            Image_fence.transform.Find("Text").GetComponent<Text>().text = "稻草人 Lv." + pasture.Fence.Lv;
            Image_warehouse.overrideSprite= Resources.Load<Sprite>("Textures/PastureImg/UpIcon/4_" + pasture.WareHouse.Lv);
            Image_warehouse.transform.Find("Text").GetComponent<Text>().text = "仓库 Lv." + pasture.WareHouse.Lv;
            Image_biggun.overrideSprite= Resources.Load<Sprite>("Textures/PastureImg/UpIcon/1_" + pasture.BigGun.Lv);
            Image_biggun.transform.Find("Text").GetComponent<Text>().text = "大炮 Lv." + pasture.BigGun.Lv;

        }
    }
}
