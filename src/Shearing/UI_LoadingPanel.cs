/*
 * Shows the loading screen with a timed progress bar, then reveals the parent UI and opens the
 * first dialog. OnInitial starts the LoadingSlider coroutine. It moves the bar to 90% on a fixed
 * schedule and then waits on the LoadComplete flag, which LoadMapCallback sets when the map module
 * reports Finished. Waiting stops at maxLoadTime even if that flag never arrives. The bar then
 * fills and the panel hides, handing over to either the set-name panel or the daily panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Mapbox.Unity.Map;
using DG.Tweening;
namespace Shearing
{
    /// <summary>
    /// 加载界面
    /// </summary>
    public class UI_LoadingPanel : UIBase
    {
        private PastureController pastureController;
        private Slider slider;
        private bool LoadComplete;
        private float startTime;
        //最长加载时间
        float maxLoadTime = 8f;
        protected override void OnInitial()
        {
            if (_root == null)
            {
                _root = UITool.FindUIGO("UI_LoadingPanel").transform;
            }
            slider = _root.Find("Slider").GetComponent<Slider>();
            TaskHelper.StartCoroutine(LoadingSlider());
        }

        /// <summary>
        /// 地图加载状态回调，加载完成时标记完成
        /// </summary>
        /// <param name="State"></param>
        public void LoadMapCallback(ModuleState State)
        {
            if (State == ModuleState.Finished)
            {
                LoadComplete = true;
            }
        }
        IEnumerator LoadingSlider()
        {
            startTime = Time.time;
            slider.DOValue(0.9f, 0.9f * maxLoadTime);
            // At 8 s this waits 7.2 s, so about 0.8 s of the budget remains for the completion
            // check below.
            yield return new WaitForSeconds(0.9f * maxLoadTime);
            while (!LoadComplete)
            {
                // Time is measured from startTime, which includes the first 7.2 s. Because of
                // that, the loop waits at most about 0.8 s more before filling anyway.
                if (Time.time - startTime >= maxLoadTime)
                {
                    break;
                }
                yield return null;
            }
            // The last 10% takes 0.8 s, so the panel hides after roughly 8 to 8.8 s in total.
            slider.DOValue(1, 0.1f * maxLoadTime);
            yield return new WaitForSeconds(0.1f * maxLoadTime);
            _root.gameObject.SetActive(false);
            GetParent().Root.gameObject.SetActive(true);
            // A missing nickname, or one still equal to the account, counts as unnamed.
            if (GameInfo.Instance().nickName == null || GameInfo.Instance().nickName == GameInfo.Instance().account)
            {
                GetParent().FindChild<UI_SetNamePanel>().ShowPanel(true);
            }
            // The daily panel only opens once a name is set, so it never stacks on top of the
            // set-name panel.
            else if (GetParent().FindChild<UI_DailyPanel>().isSignIn && GameInfo.Instance().nickName != GameInfo.Instance().account)
            {
                GetParent().FindChild<UI_DailyPanel>().ShowDailyPanel();
                GetParent().FindChild<UI_DailyPanel>().SetNormalizedPosition();
            }

        }
    }
}
