using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// 左上角的金羊毛 和 白羊毛框
    /// </summary>
    public class UI_WoolCtrl : UIBase
    {
        private ScrollerNumberText text_goldWool;
        private ScrollerNumberText text_whiteWool;

        public UI_WoolCtrl()
        {

        }

        protected override void OnInitial()
        {
            text_goldWool = GetParent().Root.Find("GoldWoolframe/Text").GetComponent<ScrollerNumberText>();
            text_whiteWool = GetParent().Root.Find("WhiteWoolframe/Text").GetComponent<ScrollerNumberText>();
            // Set directly on init, without the scrolling animation.
            text_whiteWool.text = GameInfo.Instance().Wool.ToString();
        }

        public void PlayAnimation(TypeInfo typeInfo)
        {
            if (typeInfo == TypeInfo.Wool)
            {
                // A delay of 0: the counter starts scrolling to the current wool value at once.
                text_whiteWool.SetValue(GameInfo.Instance().Wool.ToString(), 0f);
            }
        }
    }
}
