/*
 * Runs a crafting panel where the player pages through a fixed list of craftable items, sees their
 * wool and debris costs, and starts one server-side crafting job at a time. State lives in
 * makeState (None, Start, End) and curIndex, which chooses both the scroll position and the item
 * on show. At init, GetMsg asks the server for any existing job, and RefreshTime restores the
 * matching view. Starting a job runs the Timer coroutine, which queries the server through
 * GetMakeState when time runs out. A finished job plays the completion animation if the panel is
 * open, or wiggles the outside factory button if not, and OnUpdate returns the panel to None once
 * that animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SimpleJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Shearing
{
    /// <summary>
    /// Closing only hides the root, so makeState, curIndex and any running Timer coroutine carry on
    /// across openings of the panel.
    /// </summary>
    public class UI_FactoryPanel:UIBase
    {
        /// <summary>
        /// Index of the item on show, from 0 to propNumber - 1. GetPropertyID and GetIndex
        /// translate it to and from a PropertyID, and it also sets the scroll position.
        /// </summary>
        private int curIndex;
        /// <summary>
        /// OnInitial replaces this with the child count of the scroll content, so the initial 17
        /// only holds before then.
        /// </summary>
        private int propNumber = 17;
        private Image img_debris;
        private Image img_type;
        private Text text_needWool;
        private Text text_debris;
        private  Text text_timer;
        private Button btn_make;
        private Button btn_left;
        private Button btn_right;
        private Button btn_close;
        private Button btn_factory;
        private PropertyID propertyId_item;
        private PropertyID propertyId_debris;
        private GameObject infoPanel;
        private Text text_name;
        private Text text_des;
        private Animator anim;
        /// <summary>
        /// None means idle with paging allowed. Start means a job is running and the timer counts
        /// down. End means the server reports the job finished and the completion animation is
        /// pending or playing.
        /// </summary>
        private MakeState makeState;
        /// <summary>
        /// Server start time as text, parsed with DateTime.Parse in RefreshTime.
        /// </summary>
        private string makeStartTime;
        /// <summary>
        /// Item of the job the server reports; used to restore curIndex when the panel rebuilds its
        /// state.
        /// </summary>
        private PropertyID makePropertyId;
        /// <summary>
        /// Progress flames that Timer fills in order.
        /// </summary>
        private List<Image> flameImgList=new List<Image>();
        /// <summary>
        /// Kept so ShowInfoPanel can kill a running fade before starting a new one.
        /// </summary>
        private Sequence infoSeq;
        /// <summary>
        /// Looping wiggle on the factory button; it is killed when the panel opens.
        /// </summary>
        private Sequence seq;
        private string homeFactoryBtn="Textures/Factory/home_factory_btn";
        private string homeFactoryBtn1 = "Textures/Factory/home_factory_btn1";
        private string homeFactoryBtn2 = "Textures/Factory/home_factory_btn2";
        /// <summary>
        /// Keys read from the server's JSON replies in OnMakeBtnClick.
        /// </summary>
        private string count="count";
        private string objectId="objectId";

        protected override void OnInitial()
        {
            // Instantiates the prefab only when no root exists yet, then keeps it hidden until
            // OpenFactoryPage.
            if (_root == null)
                _root =
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_FactoryPanel"),
                        UITool.CanvasGo.transform).transform;
            _root.gameObject.SetActive(false);

            // The item count equals the number of children in the scroll content. The index ranges
            // in RefreshInfo and the mappings in GetIndex and GetPropertyID assume the same order.
            propNumber = _root.Find("Bg/Scroll View/Viewport/Content").childCount;
            anim = _root.Find("Bg/Anim").GetComponent<Animator>();
            text_timer = _root.Find("Bg/Time/Text").GetComponent<Text>();
            img_debris = _root.Find("Bg/debris/Image").GetComponent<Image>();
            img_type = _root.Find("Bg/Image_type").GetComponent<Image>();
            text_debris = _root.Find("Bg/debris/number/Text").GetComponent<Text>();
            text_needWool = _root.Find("Bg/wool/number/Text").GetComponent<Text>();
            btn_left = _root.Find("Bg/Btn_left").GetComponent<Button>();
            btn_right = _root.Find("Bg/Btn_right").GetComponent<Button>();
            btn_make =_root.Find( "Bg/Btn_make").GetComponent<Button>();
            btn_close = _root.Find("Bg/Btn_Close").GetComponent<Button>();
            // There are exactly five flames, and Timer's scale runs from 0 to 5 to match.
            for (int i = 0; i < 5; i++)
            {
                flameImgList.Add(_root.Find("Bg/flamePanel/flameImage" + i + "/Image").GetComponent<Image>());
            }
            // The opening button lives on the parent UI, not in this panel's prefab.
            btn_factory = GetParent().Root.Find("Btn_Factory").GetComponent<Button>();
            infoPanel = _root.Find("Bg/InfoPanel").gameObject;
            text_name= _root.Find("Bg/InfoPanel/Text_name").GetComponent<Text>();
            text_des= _root.Find("Bg/InfoPanel/Text_des").GetComponent<Text>();
            // The info panel starts invisible and only ShowInfoPanel fades it in.
            infoPanel.GetComponent<CanvasGroup>().alpha = 0;

            btn_factory.onClick.AddListener(OpenFactoryPage);
            btn_left.onClick.AddListener(MoveLeft);
            btn_right.onClick.AddListener(MoveRight);
            _root.Find("Bg/Btn_Close").GetComponent<Button>().onClick.AddListener(Close);
            btn_make.onClick.AddListener(OnMakeBtnClick);
            // Queries the server once at init, so a job started in an earlier session is picked
            // up.
            GetMsg();
        }
        /// <summary>
        /// Asks the server for the current job and maps the reply code onto makeState. 200 means
        /// finished, with list[0] carrying the item and its count. 3001 means still running, with
        /// its start time. Any other code means no job.
        /// </summary>
        private void GetMsg()
        {
            MessageManager.Instance().SendMessage(MessageType.GET_JUNCTION_STATE,
                delegate (int code, List<JsonObject> list)
                {
                    if (code == 200)
                    {
                        makeState = MakeState.End;
                        makePropertyId = (PropertyID)
                             System.Enum.Parse(typeof(PropertyID), list[0]["objectId"].ToString());
                        // The finished item's count from the server overwrites the local inventory
                        // entry, or creates it if missing.
                        if (GameInfo.Instance().myProperty.ContainsKey(makePropertyId))
                        {
                            GameInfo.Instance().myProperty[makePropertyId].num =
                                      int.Parse(list[0]["count"].ToString());
                        }
                        else
                        {
                            GameInfo.Instance().myProperty.Add(makePropertyId,
                                     new Property(makePropertyId, int.Parse(list[0]["count"].ToString())));
                        }
                    }
                    else if (code == 3001)
                    {
                        makeState = MakeState.Start;
                        makeStartTime= list[0]["startTime"].ToString();
                        makePropertyId = (PropertyID)
                            System.Enum.Parse(typeof(PropertyID), list[0]["objectId"].ToString());
                    }
                    else
                    {
                        makeState = MakeState.None;
                        makePropertyId = PropertyID.None;
                    }
                    // Runs after every reply, so the view always reflects the state just set.
                    RefreshTime();
                });
        }
        /// <summary>
        /// Shows the name and description of the item at index, with an outline color chosen by
        /// rarity. It then fades the info panel in over 0.3 s, holds it for 2 s and fades it out
        /// over 0.3 s.
        /// </summary>
        private void ShowInfoPanel(int index)
        {
            PropertyID propertyId=GetPropertyID(index);
            text_name.text = Property.GetConstProperty(propertyId).propertyName;
            text_des.text = Property.GetConstProperty(propertyId).detail;
            switch (Property.GetConstProperty(propertyId).rareLv)
            {
                case PropRarity.Normal:
                    text_name.GetComponent<Outline>().effectColor = new Color(0.612f, 0.612f, 0.612f);
                    break;
                case PropRarity.Rare:
                    text_name.GetComponent<Outline>().effectColor =new Color(0.267f, 0.478f, 0.749f);
                    break;
                case PropRarity.Perfect:
                    text_name.GetComponent<Outline>().effectColor = new Color(0.77f, 0.372f, 0.675f);
                    break;
            }
            // Killing the old sequence stops the fade from an earlier page turn from fighting the
            // new one.
            if (infoSeq != null)
                infoSeq.Kill();
            infoSeq = DOTween.Sequence();
            infoSeq.Append(infoPanel.GetComponent<CanvasGroup>().DOFade(1, 0.3f));
            infoSeq.AppendInterval(2);
            infoSeq.Append(infoPanel.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
        }
        /// <summary>
        /// Rebuilds the view from makeState after the init query.
        /// </summary>
        private void RefreshTime()
        {
            if (makeState == MakeState.Start)
            {
                // Seconds since the job started, measured by the synced server clock and truncated
                // to whole seconds by the int cast.
                int elapsed = (int)(TimerSystem.Instance().GetSyncTime() - System.DateTime.Parse(makeStartTime)).TotalSeconds;
                // curIndex is set before RefreshInfo so that propertyId_item becomes the job's
                // item. The Timer call below reads propertyId_item and relies on this.
                curIndex = GetIndex(makePropertyId);
                RefreshInfo();
                // If the job's time has already passed, no timer starts and the server is asked
                // for the finished state at once.
                if (elapsed<Property.GetConstProperty(makePropertyId).makeTime)
                    TaskHelper.StartCoroutine(Timer(Property.GetConstProperty(propertyId_item).makeTime-elapsed,
                       Property.GetConstProperty(propertyId_item).makeTime));
                else
                    GetMakeState();
            }
            else if (makeState == MakeState.End)
            {
                // A finished job found at init wiggles the factory button to signal it, and
                // opening the panel then plays the completion.
                PlayRotateAnim();
                curIndex = GetIndex(makePropertyId);
                RefreshInfo();
            }
            else if (makeState == MakeState.None)
            {
                // With no job, the panel starts on the first item.
                curIndex = 0;
                RefreshInfo();
            }
        }
        /// <summary>
        /// While the panel is visible, this watches layer 0 of the animator. Once the Factory clip
        /// passes normalizedTime 1 (one full play), the job is treated as collected: state returns
        /// to None, the idle clip restarts, paging and close unlock, the flames drain over 0.2 s,
        /// and RefreshInfo re-checks whether making is possible.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_root.gameObject.activeSelf)
            {
                AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
                if (info.IsName("Factory") && info.normalizedTime > 1)
                {
                    makeState = MakeState.None;
                    anim.Play("Idle", 0, 0);
                    btn_close.interactable = true;
                    btn_left.interactable = true;
                    btn_right.interactable = true;
                    for (int i = 0; i < flameImgList.Count; i++)
                    {
                        flameImgList[i].DOFillAmount(0, 0.2f);
                    }
                    RefreshInfo();
                }
            }
        }
        /// <summary>
        /// Shows the crafted item in the animation and plays the Factory clip. The make and close
        /// buttons stay locked until OnUpdate sees the clip end.
        /// </summary>
        private void CompleteAnimation(PropertyID propertyID)
        {
            AudioManager.PlayEffect("锻造完成",false);
            btn_make.enabled = false;
            btn_close.interactable = false;
            _root.Find("Bg/Anim/Item").GetComponent<Image>().overrideSprite = Property.GetConstProperty(propertyID).GetImage();
            anim.Play("Factory", 0, 0);
        }
        /// <summary>
        /// Counts down from leftTime and fills the five flames in proportion to progress against
        /// totalTime, then asks the server whether the job is done.
        /// </summary>
        private IEnumerator Timer(int leftTime,int totalTime)
        {
            // Remaining time is recomputed from real time on each pass rather than decremented, so
            // late frames do not make the countdown drift.
            float startTime = Time.realtimeSinceStartup;
            int startLeft = leftTime;
            // Shows an indicator on the outside factory button while the job runs; GetMakeState
            // hides it on completion.
            btn_factory.transform.Find("Image_Anim").gameObject.SetActive(true);
            while (leftTime > 0)
            {
                leftTime = startLeft - Mathf.RoundToInt(Time.realtimeSinceStartup - startTime);
                // Progress is mapped to 0..5 flames. For example, totalTime 100 and leftTime 30
                // give 5 - 1.5 = 3.5, so flames 0 to 2 are full and flame 3 tweens to half.
                float scale = 5-leftTime * 1.0f / totalTime * 5;
                for (int i = 0; i < flameImgList.Count; i++)
                {
                    if (i < Mathf.FloorToInt(scale))
                    {
                        flameImgList[i].fillAmount = 1;
                    }
                    else if(i == Mathf.FloorToInt(scale))
                    {
                        flameImgList[i].DOFillAmount(scale- Mathf.FloorToInt(scale), 1);
                    }
                }
                // Shows minutes and seconds while at least a minute remains (125 gives 2 and 5);
                // otherwise it shows seconds only.
                if (leftTime / 60 > 0)
                {
                    text_timer.text = leftTime / 60 + "<color=#FFFFFFFF>分钟</color>" + leftTime % 60 + "<color=#FFFFFFFF>秒</color>";
                }
                else
                {
                    text_timer.text = leftTime % 60 + "<color=#FFFFFFFF>秒</color>";
                }
                // Runs once a second. When leftTime reaches 0 or less, the loop ends and the
                // server is queried.
                yield return new WaitForSeconds(1);
            }
            GetMakeState();
        }
        /// <summary>
        /// Asks the server whether the running job is done. On 200 it moves to End and writes the
        /// item's count into the inventory.
        /// </summary>
        private void GetMakeState()
        {
            MessageManager.Instance().SendMessage(MessageType.GET_JUNCTION_STATE,
                 delegate (int code, List<JsonObject> list)
                 {
                     // If the server still reports 3001 (running) or any other code, it is polled
                     // again every 2 s until it reports 200.
                     if (code == 200)
                     {
                         btn_factory.transform.Find("Image_Anim").gameObject.SetActive(false);
                         makeState = MakeState.End;
                         // If the panel is hidden, the button wiggles instead. OpenFactoryPage
                         // then plays CompleteAnimation later, because makeState is End.
                         if (!_root.gameObject.activeSelf)
                         {
                             PlayRotateAnim();
                         }
                         else
                         {
                             // curIndex still points at the job's item, because paging is locked
                             // while a job runs.
                             CompleteAnimation(GetPropertyID(curIndex));
                         }
                         PropertyID propertyID=(PropertyID)
                             System.Enum.Parse(typeof(PropertyID), list[0]["objectId"].ToString());
                         if (!GameInfo.Instance().myProperty.ContainsKey(propertyID))
                         {
                             GameInfo.Instance().myProperty.Add(propertyID,
                                 new Property(propertyID,int.Parse(list[0]["count"].ToString())));
                         }
                         else
                         {
                             GameInfo.Instance().myProperty[propertyID].num = int.Parse(list[0]["count"].ToString());
                         }
                     }
                     else
                     {
                         TaskHelper.StartCoroutine(DelayGetMakeState());
                     }
                 });
        }
        /// <summary>
        /// Retry delay between GetMakeState queries.
        /// </summary>
        private IEnumerator DelayGetMakeState()
        {
            yield return new WaitForSeconds(2);
            GetMakeState();
        }
        /// <summary>
        /// Loops forever: tilt to 15°, swing to -15°, return to 0, then pause 0.2 s, so one cycle
        /// lasts 0.6 s. Any previous wiggle is killed first.
        /// </summary>
        private void PlayRotateAnim()
        {
            AudioManager.PlayEffect("dingding",false);
            Transform tran= btn_factory.transform;
            seq.Kill();
            seq = DOTween.Sequence();
            seq.Append(tran.DOLocalRotate(new Vector3(0, 0, 15), 0.1f));
            seq.Append(tran.DOLocalRotate(new Vector3(0, 0, -15), 0.2f));
            seq.Append(tran.DOLocalRotate(new Vector3(0, 0, 0), 0.1f));
            seq.AppendInterval(0.2f);
            seq.SetLoops(-1);
        }
        /// <summary>
        /// Shows the panel, scaling it in from zero with an overshoot, and scrolls to curIndex.
        /// </summary>
        public void OpenFactoryPage()
        {
            AudioManager.PlayBtnClick();
            _root.gameObject.SetActive(true);
            // Normalized scroll position; with 17 items, curIndex 8 gives 1/16 * 8 = 0.5.
            _root.Find("Bg/Scroll View").GetComponent<ScrollRect>().horizontalNormalizedPosition = 1f / (propNumber - 1) * curIndex;
            _root.Find("Bg").localScale=Vector3.zero;
            _root.Find("Bg").DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                // In End the close button stays locked for the completion animation, and OnUpdate
                // unlocks it later.
                if(makeState!=MakeState.End)
                    btn_close.interactable = true;
            });
            // Stops the wiggle and resets the button's rotation.
            if (seq != null)
            {
                seq.Kill();
                btn_factory.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            switch (makeState)
            {
                case MakeState.None:
                    RefreshInfo();
                    break;
                case MakeState.Start:
                    // Plays a looping working sound while the job runs.
                    AudioManager.PlayEffect("打铁",true);
                    break;
                case MakeState.End:
                    // A job that finished while the panel was closed plays its completion now.
                    CompleteAnimation(GetPropertyID(curIndex));
                    break;
            }
        }
        /// <summary>
        /// Starts crafting the current item. The UI locks before the request, so repeated taps
        /// cannot send duplicate jobs; a refused request unlocks it again.
        /// </summary>
        public void OnMakeBtnClick()
        {
            AudioManager.PlayBtnClick();
            btn_left.interactable = false;
            btn_right.interactable = false;
            btn_make.enabled = false;
            // Uses the locked-state sprite, the same one RefreshInfo shows while a job is busy.
            btn_make.image.sprite = Resources.Load<Sprite>(homeFactoryBtn2);
            MessageManager.Instance().SendMessage(MessageType.JUNCTION,
                  delegate (int code, List<JsonObject> list)
                  {
                      if (code == 200)
                      {
                          makeState = MakeState.Start;
                          AudioManager.PlayEffect("打铁",true);
                          // A new job starts with its full make time remaining.
                          TaskHelper.StartCoroutine(Timer(Property.GetConstProperty(propertyId_item).makeTime, Property.GetConstProperty(propertyId_item).makeTime));
                          // The reply's first entry gives the new wool total. The second gives
                          // this property's remaining count, which is also written into the debris
                          // text.
                          PropertyID propertyID=(PropertyID)System.Enum.Parse(typeof(PropertyID), list[1][objectId].ToString());
                          GameInfo.Instance().Wool = int.Parse(list[0][count].ToString());
                          GameInfo.Instance().myProperty[propertyID].num = int.Parse(list[1][count].ToString());
                          text_debris.text = list[1][count]+"<color=#C56721FF> / </color>" + Property.GetConstProperty(propertyId_item).needDebris;
                      }
                      else
                      {
                          // The job did not start: paging and the make button are unlocked again.
                          btn_left.interactable = true;
                          btn_right.interactable = true;
                          // Re-evaluates whether the make button can be enabled again.
                          RefreshInfo();
                          CommonPageManager.ShowErrorMessage("服务器无响应", 1.0f);
                      }
                  }, ((int)propertyId_item).ToString(), "1");
        }
        /// <summary>
        /// Redraws the panel for curIndex. It picks the debris kind by index range, enables the
        /// make button only when wool and that debris both cover the item's costs, and writes the
        /// cost and time texts.
        /// </summary>
        private void RefreshInfo()
        {
            propertyId_item = GetPropertyID(curIndex);
            string path=string.Empty;
            // Indices 0 to 4 use pasture debris, 5 to 11 personal debris, and 12 up to the last
            // item special debris. An index outside these leaves path empty.
            if (curIndex >= 0 && curIndex <= 4)
            {
                path = "Textures/PropertyImage/2002";
                propertyId_debris = PropertyID.Debris_Pasture;
                img_type.overrideSprite =Resources.Load<Sprite>("Textures/PropertyImage/type_2");
            }
            else if (curIndex >= 5 && curIndex <= 11)
            {
                propertyId_debris = PropertyID.Debris_Personal;
                path = "Textures/PropertyImage/2001";
                img_type.overrideSprite = Resources.Load<Sprite>("Textures/PropertyImage/type_1");
            }
            else if (curIndex >= 12 && curIndex <= propNumber - 1)
            {
                propertyId_debris = PropertyID.Debris_Special;
                path = "Textures/PropertyImage/2003";
                img_type.overrideSprite = Resources.Load<Sprite>("Textures/PropertyImage/type_3");
            }
            img_debris.overrideSprite =Resources.Load<Sprite>(path);
            // All three conditions must hold: enough wool, an inventory entry for the debris, and
            // a count of at least needDebris.
            if (GameInfo.Instance().Wool >= Property.GetConstProperty(propertyId_item).needWool && GameInfo.Instance().myProperty.ContainsKey(propertyId_debris) && GameInfo.Instance().myProperty[propertyId_debris].num >= Property.GetConstProperty(propertyId_item).needDebris)
            {
                btn_make.enabled = true;
                btn_make.image.sprite =Resources.Load<Sprite>(homeFactoryBtn);
                text_debris.text = GameInfo.Instance().myProperty[propertyId_debris].num + "<color=#C56721FF> / </color>" +
                    Property.GetConstProperty(propertyId_item).needDebris;
            }
            else
            {
                btn_make.enabled = false;
                btn_make.image.sprite = Resources.Load<Sprite>(homeFactoryBtn1);
                if (GameInfo.Instance().myProperty.ContainsKey(propertyId_debris))
                {
                    // A shortfall shows the owned count in red.
                    if (GameInfo.Instance().myProperty[propertyId_debris].num < Property.GetConstProperty(propertyId_item).needDebris)
                        text_debris.text = "<color=#FF0000>" + GameInfo.Instance().myProperty[propertyId_debris].num + "</color>" + "<color=#C56721FF> / </color>"
                                          + "<color=#FFFFFFFF>" + Property.GetConstProperty(propertyId_item).needDebris + "</color>";
                    else
                        text_debris.text = GameInfo.Instance().myProperty[propertyId_debris].num + "<color=#C56721FF> / </color>" + Property.GetConstProperty(propertyId_item).needDebris;
                }
                else
                {
                    // A missing entry for the debris kind counts as zero owned.
                    text_debris.text ="<color=#FF0000>0"+ "</color>" + "<color=#C56721FF> / </color>" + "<color=#FFFFFFFF>"
                                        + Property.GetConstProperty(propertyId_item).needDebris+ "</color>";
                }
            }

            int time = Property.GetConstProperty(propertyId_item).makeTime;
            // Make time as minutes and seconds, with each part left out when zero. For example, 90
            // gives 1 minute 30 seconds, and 60 gives only the minutes part.
            text_timer.text = (time / 60 > 0 ? time / 60 + "<color=#FFFFFFFF>分钟</color>" : string.Empty) +
                                 (time % 60 > 0 ? time % 60 + "<color=#FFFFFFFF>秒</color>" : string.Empty);
            text_needWool.text = Property.GetConstProperty(propertyId_item).needWool.ToString();
            // A busy or finished job overrides the checks above and locks paging and making.
            if (makeState == MakeState.Start || makeState == MakeState.End)
            {
                btn_left.interactable = false;
                btn_right.interactable = false;
                btn_make.enabled = false;
                btn_make.image.sprite = Resources.Load<Sprite>(homeFactoryBtn2);
            }

            // Every refresh, including each page turn, flashes the info panel.
            ShowInfoPanel(curIndex);
        }
        /// <summary>
        /// Inverse of GetPropertyID. An unknown id logs a message and falls back to index 0.
        /// </summary>
        private int GetIndex(PropertyID propertyId)
        {
            int index = 0;
            switch (propertyId)
            {
                case PropertyID.Mortar: index = 0; break;
                case PropertyID.Grenade: index = 1; break;
                case PropertyID.CityBullet: index = 2; break;
                case PropertyID.RuinBullet: index = 3; break;
                case PropertyID.Aerolite: index = 4; break;
                case PropertyID.Worm: index = 5; break;
                case PropertyID.HotWater: index = 6; break;
                case PropertyID.Torch: index = 7; break;
                case PropertyID.Knife: index = 8; break;
                case PropertyID.Mower: index = 9; break;
                case PropertyID.Defoliant: index = 10; break;
                case PropertyID.Thunder: index = 11; break;
                case PropertyID.Shield: index = 12; break;
                case PropertyID.HerdingDog: index = 13; break;
                case PropertyID.Thief: index = 14; break;
                case PropertyID.Fodder: index = 15; break;
                case PropertyID.Plunder: index = 16; break;
                default: Debug.Log("该道具不存在"); break;
            }
            return index;
        }
        /// <summary>
        /// Maps a slot index to its item, in the same order as the scroll content's children.
        /// Out-of-range indices log a message and return None.
        /// </summary>
        private PropertyID GetPropertyID(int index)
        {
            PropertyID propertyId=PropertyID.None;
            switch (index)
            {
                case 0: propertyId = PropertyID.Mortar; break;
                case 1: propertyId = PropertyID.Grenade; break;
                case 2: propertyId = PropertyID.CityBullet; break;
                case 3: propertyId = PropertyID.RuinBullet; break;
                case 4: propertyId = PropertyID.Aerolite; break;
                case 5: propertyId = PropertyID.Worm; break;
                case 6: propertyId = PropertyID.HotWater; break;
                case 7: propertyId = PropertyID.Torch; break;
                case 8: propertyId = PropertyID.Knife; break;
                case 9: propertyId = PropertyID.Mower; break;
                case 10: propertyId = PropertyID.Defoliant; break;
                case 11: propertyId = PropertyID.Thunder; break;
                case 12: propertyId = PropertyID.Shield; break;
                case 13: propertyId = PropertyID.HerdingDog; break;
                case 14: propertyId = PropertyID.Thief; break;
                case 15: propertyId = PropertyID.Fodder; break;
                case 16: propertyId = PropertyID.Plunder; break;
                default: Debug.Log("该道具不存在"); break;
            }
            return propertyId;
        }
        public void MoveRight()
        {
            AudioManager.PlayBtnClick();
            // Moving past the last item wraps to 0.
            curIndex = curIndex + 1 > propNumber - 1 ? 0 : curIndex + 1;
            _root.Find("Bg/Scroll View").GetComponent<ScrollRect>().DOHorizontalNormalizedPos(1f / (propNumber - 1) * curIndex, 0.2f);
            RefreshInfo();
        }
        public void MoveLeft()
        {
            AudioManager.PlayBtnClick();
            // Moving below 0 wraps to the last item.
            curIndex = curIndex - 1 < 0 ? propNumber - 1 : curIndex - 1;
            _root.Find("Bg/Scroll View").GetComponent<ScrollRect>().DOHorizontalNormalizedPos(1f / (propNumber - 1) * curIndex, 0.2f);
            RefreshInfo();
        }
        /// <summary>
        /// Locks the close button, then shrinks the panel from full size to 0.1 over 0.5 s and
        /// hides it. State and any running job are left as they are.
        /// </summary>
        public void Close()
        {
            AudioManager.PlayBtnClick();
            AudioManager.PlayEffect(string.Empty,false);
            btn_close.interactable = false;
            _root.Find("Bg").localScale = Vector3.one;
            _root.Find("Bg").DOScale(Vector3.one * 0.1f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                _root.gameObject.SetActive(false);
            });
        }
    }

}
