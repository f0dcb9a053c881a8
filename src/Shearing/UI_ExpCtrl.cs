/*
 * Shows the player's level and experience bar, using nodes under the parent's Slider_Exp child, so
 * the parent's root must exist before initialization. PlayAnimation reads the previously shown
 * level from the label and fills the bar once per level gained, resetting it to empty after each
 * fill. It then tweens the bar to leftExp divided by the experience the current level needs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace Shearing
{
    public class UI_ExpCtrl : UIBase
    {
        private Slider slider_exp;

        private ScrollerNumberText text_lv;

        private ScrollerNumberText text_exp;

        public UI_ExpCtrl()
        {

        }

        protected override void OnInitial()
        {
            _root = GetParent().Root.Find("Slider_Exp");
            slider_exp = _root.GetComponent<Slider>();
            text_lv = _root.Find("Btn_GetAward/Text").GetComponent<ScrollerNumberText>();
            text_exp = GetParent().Root.Find("Slider_Exp/num").GetComponent<ScrollerNumberText>();

            int lv = GameInfo.Instance().PlayerLevel;
            text_lv.text = lv.ToString();

            slider_exp.value = GameInfo.Instance().leftExp / ((float)Constant.LvNeedExp( GameInfo.Instance().PlayerLevel));
            text_exp.text = GameInfo.Instance().leftExp + " / " + Constant.LvNeedExp(GameInfo.Instance().PlayerLevel);
        }

        public void PlayAnimation()
        {
            int lastlv = Convert.ToInt32(text_lv.text);

            int  curlv = GameInfo.Instance().PlayerLevel;

            text_lv.SetValue(curlv.ToString(), 0);

            text_exp.text = GameInfo.Instance().leftExp + " / " + Constant.LvNeedExp(GameInfo.Instance().PlayerLevel);

            int levelsGained = curlv - lastlv;


            // The level-up fills share one second. Going from level 3 to 5 plays two 0.5 s fills,
            // and with no level gained only the final 0.3 s tween runs.
            Sequence sequence = DOTween.Sequence();

            for(int i = 0; i < levelsGained; i++)
            {
                sequence.Append(slider_exp.DOValue(1, 1f/levelsGained).OnComplete(delegate
                {
                    slider_exp.value = 0;
                }));
            }

            float value = GameInfo.Instance().leftExp / ((float)Constant.LvNeedExp(curlv));

            sequence.Append(slider_exp.DOValue(value, 0.3f));
        }
    }

    
}
