/*
 * Drives the main UI's switch between the position view and the pasture view, and the countdown on
 * the nearby-pasture search button. OnInitial wires up the buttons and asks the server for the
 * last rescan time. OnChangeViewButtonClick covers the screen with clouds, asks UI_Main to change
 * the view, uncovers the screen again, then runs one of two slide animations that swap the plain
 * and "2" button sets. A search click compares the synced clock with a 120-minute cooldown and
 * starts ShowTimer, a per-frame coroutine that makes the button usable again when it reaches zero.
 * Each branch is chosen from GameInfo's curPageState.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// Built with the MapSceneManager whose nearby pastures the search button refreshes; OnInitial
    /// fills the button and sprite fields that every other member reads.
    /// </summary>
    public class UI_ChangeViewCtrl : UIBase
    {
        /// <summary>
        /// Its icon names the view the click leads to: the pasture sprite while in the position
        /// view, the position sprite while in the pasture view.
        /// </summary>
        private Button btn_changeview;
        /// <summary>
        /// Depends on the pasture level, so UpdateInfo reloads it when asked.
        /// </summary>
        private Sprite myPastureSprite;
        private Sprite myPositionSprite;
        private Button btn_seek;
        private Text text_timer;
        private MapSceneManager _mapSceneManager;
        /// <summary>
        /// Rescan time reported by the server; it is compared against TimerSystem's synced clock
        /// rather than the device clock.
        /// </summary>
        private DateTime lastRefreshTime;
        /// <summary>
        /// Counted in minutes: compared with TotalMinutes and multiplied by 60 to get seconds,
        /// giving 7200.
        /// </summary>
        private const float refreshTime = 120f;

        /// <summary>
        /// Each menu button exists twice. The plain set is enabled after switching to the pasture
        /// view and the "2" set after switching to the position view.
        /// </summary>
        private Button btn_Mail;
        private Button btn_Mail2;
        private Button btn_Shop;
        private Button btn_Shop2;
        private Button btn_Friends;
        private Button btn_Friends2;
        private Button btn_Rank;
        private Button btn_Rank2;
        private Button btn_Set;
        private Button btn_Set2;
        private Button btn_Backpack;
        private Button btn_Backpack2;
        private Button btn_SignIn;
        private Button btn_SignIn2;
        private Button btn_Task;
        private Button btn_Task2;
        private Button btn_Move;

        /// <summary>
        /// Parent of the "cloud" and "cloud1" images that cover the map during a view change; it is
        /// looked up with UITool, not under the parent's root.
        /// </summary>
        private Transform changeViewAnim;

        public UI_ChangeViewCtrl(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;
        }

        /// <summary>
        /// Set only after the server answers the rescan-time request with code 200; until then a
        /// search click never triggers a refresh.
        /// </summary>
        private bool hasSyncRefreshTime = false;
        
        protected override void OnInitial()
        {
            // Transform.Find returns null for a missing child name, so a renamed button makes the
            // chained GetComponent call throw here.
            btn_changeview = GetParent().Root.Find("Btn_ChangeView").GetComponent<Button>();
            myPositionSprite = Resources.Load<Sprite>("Textures/MainUI/home_position");
            // The sprite path ends with the level number, for example level 3 gives
            // "Textures/MainUI/home_pasture3".
            myPastureSprite = Resources.Load<Sprite>("Textures/MainUI/home_pasture" + GameInfo.Instance().myPasture.Lv);
            
            btn_Mail = GetParent().Root.Find("Btn_Mail").GetComponent<Button>();
            btn_Mail2 = GetParent().Root.Find("Btn_Mail2").GetComponent<Button>();
            btn_Shop = GetParent().Root.Find("Btn_Shop").GetComponent<Button>();
            btn_Shop2 = GetParent().Root.Find("Btn_Shop2").GetComponent<Button>();
            btn_Friends = GetParent().Root.Find("Btn_Friends").GetComponent<Button>();
            btn_Friends2 = GetParent().Root.Find("Btn_Friends2").GetComponent<Button>();
            btn_Rank = GetParent().Root.Find("Btn_Rank").GetComponent<Button>();
            btn_Rank2 = GetParent().Root.Find("Btn_Rank2").GetComponent<Button>();
            btn_Move = GetParent().Root.Find("Btn_Remove").GetComponent<Button>();//移动按钮
            btn_Set = GetParent().Root.Find("Btn_Setting").GetComponent<Button>();
            btn_Set2 = GetParent().Root.Find("Btn_Setting2").GetComponent<Button>();
            btn_Backpack = GetParent().Root.Find("Btn_Backpack").GetComponent<Button>();
            btn_Backpack2 = GetParent().Root.Find("Btn_Backpack2").GetComponent<Button>();
            btn_SignIn = GetParent().Root.Find("Btn_SignIn").GetComponent<Button>();
            btn_SignIn2 = GetParent().Root.Find("Btn_SignIn2").GetComponent<Button>();
            btn_Task = GetParent().Root.Find("Btn_Task").GetComponent<Button>();
            btn_Task2 = GetParent().Root.Find("Btn_Task2").GetComponent<Button>();
            
            changeViewAnim = UITool.FindUIGO("ChangeViewAnim").transform;            

            // Starts with the pasture icon, which is the one shown while the position view is
            // active.
            btn_changeview.GetComponent<Image>().overrideSprite = myPastureSprite;
            btn_changeview.onClick.AddListener(() => { OnChangeViewButtonClick(); });
            btn_seek = GetParent().Root.Find("Btn_Seek").GetComponent<Button>();
            text_timer = GetParent().Root.Find("Btn_Seek/Bg/Text").GetComponent<Text>();
            // The label stays empty and its background hidden until the server's rescan time
            // arrives.
            text_timer.text = String.Empty;
            text_timer.transform.parent.gameObject.SetActive(false);
            btn_seek.onClick.AddListener(OnSeekBtnClick);
            
            // The reply arrives later through a callback, so the search button's interactable
            // state is only set then.
            UpdateTimeText();
        }
        
        //按钮点击震动
        public void ShockAnim()
        {
            // Only the button set visible in the current page state is shaken: the plain set in
            // the pasture view, the "2" set in the position view.
            if(GameInfo.Instance().curPageState == PageState.MY_PASTURE)
                btn_Backpack.transform.DOShakePosition(0.5f,5,10,45);
            else
                btn_Backpack2.transform.DOShakePosition(0.5f,5,10,45);
        }
        
        /// <summary>
        /// 切换视角按钮
        /// </summary>
        /// <param name="action"></param>
        public void OnChangeViewButtonClick(Action action = null)
        {
            AudioManager.PlayBtnClick();
            //1、显示云动画 2、弹出按钮
            var seq = DOTween.Sequence();
            if(GameInfo.Instance().curPageState == PageState.MY_POSITION){
                // "cloud" moves to x = -230 and "cloud1" to x = +230 over 0.5 s so the two meet
                // over the map; DebrisParent is hidden only once the tween completes.
                seq.Append(changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-230, 0, 0), 0.5f)
                    .OnStart(() =>
                    {
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(230, 0, 0), 0.5f);
                    }).OnComplete(() =>
                {
                    GameObject.Find("MapTerrain").transform.Find("DebrisParent").gameObject.SetActive(false);
                }));
                AudioManager.PlayEffect("转场音效2");
                // Blocks a second click from starting another transition until UI_Main calls back.
                btn_changeview.enabled = false;
                ((UI_Main) GetParent()).ChangeViewToMyPasture(() =>
                {
                    btn_changeview.enabled = true;
                    btn_seek.enabled = false;
                    // After a 0.65 s delay the clouds slide out to (-1260, -810) and (1260, 810)
                    // over 0.5 s. When the tween starts, the icon swaps and the plain buttons are
                    // disabled, so they can't be clicked until ChangeViewToPastureBtnAnim
                    // re-enables them.
                    seq.Append(changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-1260, -810, 0), 0.5f).SetDelay(0.65f).OnStart(() =>
                    {
                        btn_changeview.GetComponent<Image>().overrideSprite = myPositionSprite;
                        btn_seek.gameObject.SetActive(false);
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(1260, 810, 0), 0.5f);
                        btn_Set.enabled = false;
                        btn_Backpack.enabled = false;
                        btn_SignIn.enabled = false;
                        btn_Task.enabled = false;
                        btn_Mail.enabled = false;
                        btn_Shop.enabled = false;
                        btn_Friends.enabled = false;
                        btn_Rank.enabled = false;
                        btn_Move.enabled = false;
                        btn_Move.gameObject.SetActive(false);
                        }).OnComplete(() =>
                    {
                        ChangeViewToPastureBtnAnim();
                        // The slide sequences have only been started at this point, so the
                        // caller's action runs while the buttons are still moving.
                        if (action != null) action.Invoke();
                    }));
                });
            }
            else if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
                // Mirror of the branch above: DebrisParent is shown while the screen is covered,
                // and the other transition sound plays.
                seq.Append(changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-230, 0, 0), 0.5f)
                    .OnStart(() =>
                    {
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(230, 0, 0), 0.5f);
                    }).OnComplete(() =>
                {
                    GameObject.Find("MapTerrain").transform.Find("DebrisParent").gameObject.SetActive(true);
                }));
                AudioManager.PlayEffect("转场音效1");
                btn_changeview.enabled = false;
                ((UI_Main) GetParent()).ChangeViewToMyPosition(() =>
                {
                    btn_changeview.enabled = true;
                    // Same uncovering timing as the pasture branch. Here the search and move
                    // buttons are shown, and the "2" set stays disabled until
                    // ChangeViewToPosBtnAnim finishes its slides.
                    seq.Append(changeViewAnim.Find("cloud").GetComponent<RectTransform>().DOAnchorPos(new Vector3(-1260, -810, 0), 0.5f).SetDelay(0.65f).OnStart(() =>
                    {
                        btn_changeview.GetComponent<Image>().overrideSprite = myPastureSprite;
                        btn_seek.gameObject.SetActive(true);
                        btn_seek.enabled = true;
                        changeViewAnim.Find("cloud1").GetComponent<RectTransform>().DOAnchorPos(new Vector3(1260, 810, 0), 0.5f);
                        btn_Set2.enabled = false;
                        btn_Backpack2.enabled = false;
                        btn_SignIn2.enabled = false;
                        btn_Task2.enabled = false;
                        btn_Mail2.enabled = false;
                        btn_Shop2.enabled = false;
                        btn_Friends2.enabled = false;
                        btn_Rank2.enabled = false;
                        btn_Move.enabled = true;
                        btn_Move.gameObject.SetActive(true);
                    }).OnComplete(() =>
                    {
                        ChangeViewToPosBtnAnim();
                        if (action != null) action.Invoke();
                    }));
                });
            }
        }

        /// <summary>
        /// 切换到牧场对应的按钮动画
        /// </summary>
        private void ChangeViewToPastureBtnAnim()
        {
            // The two sequences play side by side. Inside each one the tweens run in turn at 0.1 s
            // apiece, so a side takes 0.8 s. The plain set slides in first (left edge to x = 60,
            // right edge to x = -60), then the "2" set slides out to the opposite sign. Only the
            // plain set is enabled again, once its side has finished.
            var seqLeft = DOTween.Sequence();
            var seqRight = DOTween.Sequence();
            seqLeft.Append(btn_Set.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Backpack.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_SignIn.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Task.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Set2.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_Backpack2.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_SignIn2.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_Task2.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.OnComplete(() =>
            {
                btn_Set.enabled = true;
                btn_Backpack.enabled = true;
                btn_SignIn.enabled = true;
                btn_Task.enabled = true;
            });
            seqRight.Append(btn_Mail.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Shop.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Friends.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Rank.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Mail2.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Shop2.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Friends2.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Rank2.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.OnComplete(() =>
            {
                btn_Mail.enabled = true;
                btn_Shop.enabled = true;
                btn_Friends.enabled = true;
                btn_Rank.enabled = true;
            });
        }
        /// <summary>
        /// 切换到牧场位置的按钮动画
        /// </summary>
        private void ChangeViewToPosBtnAnim()
        {
            // Same timing and offsets as ChangeViewToPastureBtnAnim with the two sets swapped, so
            // only the "2" buttons end up enabled.
            var seqLeft = DOTween.Sequence();
            var seqRight = DOTween.Sequence();
            seqLeft.Append(btn_Set2.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Backpack2.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_SignIn2.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Task2.GetComponent<RectTransform>().DOAnchorPosX(60, 0.1f));
            seqLeft.Append(btn_Set.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_Backpack.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_SignIn.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.Append(btn_Task.GetComponent<RectTransform>().DOAnchorPosX(-60, 0.1f));
            seqLeft.OnComplete(() =>
            {
                btn_Set2.enabled = true;
                btn_Backpack2.enabled = true;
                btn_SignIn2.enabled = true;
                btn_Task2.enabled = true;
            });
            seqRight.Append(btn_Mail2.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Shop2.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Friends2.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Rank2.GetComponent<RectTransform>().DOAnchorPosX(-60,0.1f));
            seqRight.Append(btn_Mail.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Shop.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Friends.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.Append(btn_Rank.GetComponent<RectTransform>().DOAnchorPosX(60,0.1f));
            seqRight.OnComplete(() =>
            {
                btn_Mail2.enabled = true;
                btn_Shop2.enabled = true;
                btn_Friends2.enabled = true;
                btn_Rank2.enabled = true;
            });
        }

        /// <summary>
        /// Only acts in the position view after a successful sync; it refreshes nearby pastures
        /// once the cooldown has passed.
        /// </summary>
        private void OnSeekBtnClick()
        {
            AudioManager.PlayBtnClick();
            // Cleared at once. The refresh path sets enabled back and relies on interactable =
            // false to block clicks during the cooldown.
            btn_seek.enabled = false;
            if (hasSyncRefreshTime && GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                // For example, a rescan 150 minutes ago gives 150 > 120 and refreshes. At exactly
                // 120 minutes the strict comparison does not refresh.
                if ((TimerSystem.Instance().GetSyncTime() - lastRefreshTime).TotalMinutes > refreshTime)
                {
                    _mapSceneManager.RefreshPasturesNearMyPosition();
                    btn_seek.enabled = true;
                    btn_seek.interactable = false;
                    // 7200 s is refreshTime × 60, so the countdown starts over from the full
                    // cooldown.
                    TaskHelper.StartCoroutine(ShowTimer(text_timer, 7200));
                }
                else
                {
                    //刷新时间不足2小时
                }
            }
            else if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
            }
        }

        //更新寻找附近的牧场的时间状态
        private void UpdateTimeText()
        {
            GetLastRefreshTime((lastRefreshTime) =>
            {
                this.lastRefreshTime = lastRefreshTime;
                // For example, a rescan 30 minutes ago gives 120×60 − 1800 = 5400 s left, so the
                // button stays locked and the countdown starts.
                float remainSeconds = refreshTime*60 - (float) (TimerSystem.Instance().GetSyncTime() - lastRefreshTime).TotalSeconds;
                if (remainSeconds > 0)
                {
                    btn_seek.interactable = false;
                    TaskHelper.StartCoroutine(ShowTimer(text_timer, remainSeconds));
                }
                else if (remainSeconds <= 0)
                {
                    text_timer.transform.parent.gameObject.SetActive(false);
                    text_timer.text = String.Empty;
                    btn_seek.interactable = true;
                }
            });
        }

        private void GetLastRefreshTime(Action<DateTime> onResult)
        {
            // Only code 200 is handled. Any other reply leaves the callback uncalled, the timer
            // background hidden and hasSyncRefreshTime false.
            MessageManager.Instance().SendMessage(MessageType.GET_LAST_RESCAN_TIME, (code, list) =>
            {
                if (code == 200)
                {
                    text_timer.transform.parent.gameObject.SetActive(true);
                    // Reads "rescanTime" from the first row; Convert.ToDateTime parses it using
                    // the current culture.
                    var lastRefreshTime = Convert.ToDateTime(list[0]["rescanTime"]);
                    hasSyncRefreshTime = true;
                    onResult.Invoke(lastRefreshTime);
                }
            });
        }
        
        /// <summary>
        /// Every caller passes text_timer, so the parameter and the field refer to the same label.
        /// The loop also stops if that label is destroyed mid-countdown.
        /// </summary>
        IEnumerator ShowTimer(Text timeText, float remainSeconds)
        {
            while (remainSeconds > 0 && timeText != null && !timeText.IsDestroyed())
            {
                text_timer.transform.parent.gameObject.SetActive(true);
                // Whole minutes plus one: 5400 s shows 91, and 59 s shows 1.
                timeText.text = String.Format("倒计时:{0:D}分钟", (int) (remainSeconds / 60) + 1);
                yield return null;
                // The elapsed frame time is subtracted after the yield, so the first frame shows
                // the full starting value.
                remainSeconds -= Time.deltaTime;
            }

            // Once the countdown has finished it hides the timer and makes the search button
            // usable again; a destroyed label is left alone.
            if (timeText != null && !timeText.IsDestroyed())
            {
                text_timer.transform.parent.gameObject.SetActive(false);
                text_timer.text = String.Empty;
                btn_seek.interactable = true;
            }
        }

        public void UpdateInfo()
        {
            // Same path rule as in OnInitial. In the pasture view the new sprite is applied only
            // at the next switch to the position view, which assigns myPastureSprite again.
            myPastureSprite = Resources.Load<Sprite>("Textures/MainUI/home_pasture"+GameInfo.Instance().myPasture.Lv);
            // The button shows its overrideSprite: the pasture icon in the position view only.
            if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                btn_changeview.image.overrideSprite = myPastureSprite;
            }
        }
    }
}
