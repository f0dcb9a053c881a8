/*
 * Confirmation dialog for moving the player's pasture, shown and hidden with scale tweens. Init
 * loads the prefab, caches its images and wires the confirm and cancel buttons. Display sets both
 * level images from the pasture's current level and grows the dialog in. Confirming requires at
 * least 1000 wool, asks once more, and then asks MapSceneManager to move the pasture, hiding the
 * dialog only when the reply code is 200.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;

namespace Shearing
{
    /// <summary>
    /// 移动牧场
    /// </summary>
    public class UI_MovePasturePanel : UIBase
    {
        private MapSceneManager _mapSceneManager;

        private Button btn_cancel;                  //关闭
        private Image img_before;                   //移动前牧场等级
        private Image img_after;                    //移动后牧场等级
        private Image mask;                         //遮罩
        private GameObject bgGo;                    //界面主物体
        public UI_MovePasturePanel(MapSceneManager _mapSceneManager)
        {
            this._mapSceneManager = _mapSceneManager;
        }

        protected override void OnInitial()
        {
            //绑定组件
            Init();
        }

        private void Init()
        {
            if (this._root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_MovePasturePanel");
                this._root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
                // The prefab starts inactive, so the first Display, which checks activeSelf, runs
                // its opening animation.
                this._root.gameObject.SetActive(false);
            }
            bgGo = _root.Find("Bg").gameObject;
            // The mask is the Image on the root itself. Display switches it on, and it is switched
            // off only when the hide tween finishes.
            mask = _root.GetComponent<Image>();
            img_before = this._root.Find("Bg/Image_before").GetComponent<Image>();
            img_after = this._root.Find("Bg/Image_after").GetComponent<Image>();

            btn_cancel = this._root.Find("Bg/Btn_cancel").GetComponent<Button>();
            _root.Find("Bg/Btn_confirm").GetComponent<Button>().onClick.AddListener(OnRemovalPastureClick);
            _root.Find("Bg/Btn_cancel").GetComponent<Button>().onClick.AddListener(Hide);

        }

        //确认迁移
        private void OnRemovalPastureClick()
        {
            AudioManager.PlayBtnClick();

            //羊毛数量不够迁移牧场
            if (GameInfo.Instance().Wool < 1000)
            {
                CommonPageManager.ShowErrorMessage("羊毛数量不够！", 1);
                return;
            }
            //弹出确认窗口
            CommonPageManager.ShowErrorMessage("是否要迁移牧场位置？", 1, (go) =>//点击确认
            {
                _mapSceneManager.MovePasture((code) =>
                {
                    // Any other code leaves the dialog open, so the player can try again or
                    // cancel.
                    if (code == 200)
                    {
                        this.Hide();
                    }
                });
            }, (go) =>//点击取消
            {
                this.Hide();
            });
        }

        //隐藏
        public override void Hide()
        {
            AudioManager.PlayBtnClick();
            this.IsActive = false;
            // When the dialog is already hidden, only the sound plays and IsActive is cleared.
            if (this._root != null && this._root.gameObject.activeSelf)
            {
                bgGo.transform.localScale = Vector3.one;
                // The cancel button, which itself calls Hide, is disabled for the 0.5 second
                // shrink so it cannot start a second tween. The completion callback enables it
                // again.
                btn_cancel.interactable = false;
                //撤销动画
                bgGo.transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    this.btn_cancel.interactable = true;
                    this._root.gameObject.SetActive(false);
                    mask.enabled = false;
                });
            }
        }
        /// <summary>
        /// 显示UI
        /// </summary>
        public override void Display()
        {
            AudioManager.PlayBtnClick();
            this.IsActive = true;
            //等级显示
            img_before.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Move/" + GameInfo.Instance().myPasture.Lv);
            img_after.overrideSprite = Resources.Load<Sprite>("Textures/PastureImg/Move/" + GameInfo.Instance().myPasture.Lv);

            if (this._root != null && !this._root.gameObject.activeSelf)
            {
                this._root.gameObject.SetActive(true);
                mask.enabled = true;
                // Scale starts at zero so the OutBack tween grows the dialog to full size over 0.5
                // seconds.
                bgGo.transform.localScale = Vector3.zero;
                bgGo.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            }
        }
    }
}
