/*
 * Handles the player level-up reward: a reminder on the experience bar's award button and a popup
 * listing the claimed items. OnInitial creates the popup when _root is unset, finds the award
 * button under the parent's Slider_Exp, asks the server whether the current level's reward is
 * available, and subscribes PlayAwardRemindAnim to player-info changes. Clicking the award button
 * hides the reminder and sends REDEEM. On success the popup opens with one row per returned item,
 * and its confirm button closes the popup, removes the rows and applies the count from any
 * objectId 1 entry to GameInfo.Wool.
 */
using System;
using UnityEngine;
using SimpleJson;
using UnityEngine.UI;
using DG.Tweening;

namespace Shearing
{
    /// <summary>
    /// 玩家升级弹出框
    /// </summary>
    public class UI_PlayerLvUpPopup : UIBase
    {
        Button btn_GetAward;
        Button btn_ok;
        Transform bgTrans;
        Image Img_Award;
        Animator animator;
        /// <summary>
        /// Endless spin of Bg/Img_light, started on each successful redeem and killed when the
        /// popup closes.
        /// </summary>
        Tweener lightTween;

        /// <summary>
        /// Count taken from the reward entry whose objectId is 1. It is written to GameInfo.Wool on
        /// close, and zero means there is nothing to apply.
        /// </summary>
        int woolNum;

        public UI_PlayerLvUpPopup()
        {
        }
        protected override void OnInitial()
        {
            // Instantiates the prefab only when _root has not already been set.
            if (_root == null)
                _root = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_LvUpPopup"), UITool.CanvasGo.transform).transform;
            btn_GetAward = GetParent().Root.Find("Slider_Exp/Btn_GetAward").GetComponent<Button>();
            btn_GetAward.onClick.AddListener(OnLvUpAwardClick);
            Img_Award = btn_GetAward.transform.Find("Img_Award").GetComponent<Image>();
            animator = btn_GetAward.gameObject.GetComponent<Animator>();
            btn_ok = _root.Find("Bg/Bg/Btn_sure").GetComponent<Button>();
            // The popup stays hidden until a redeem succeeds.
            _root.gameObject.SetActive(false);
            bgTrans = _root.Find("Bg");
            GetMsg();
            GameInfo.Instance().OnPlayerInfoChanged += PlayAwardRemindAnim;

        }

        void GetMsg()
        {
            MessageManager.Instance().SendMessage(MessageType.GET_REDEEMED_STATU, (code, result) =>
            {
                if (code == 200)
                {
                    // The reminder is switched on only for a 200 reply whose first row has
                    // IsRedeemed true; any other reply leaves the button as it is.
                    if (Convert.ToBoolean(result[0]["IsRedeemed"]))
                    {
                        animator.enabled = true;
                        btn_GetAward.enabled = true;
                        AudioManager.PlayEffect("dingding");

                    }
                }
            }, GameInfo.Instance().PlayerLevel.ToString());
        }

        protected override void OnDestroy()
        {
            GameInfo.Instance().OnPlayerInfoChanged -= PlayAwardRemindAnim;
        }

        void PlayAwardRemindAnim(TypeInfo typeInfo)
        {
            // Only player-level changes switch the reminder on; other TypeInfo values are ignored.
            if (typeInfo == TypeInfo.PlayerLv)
            {
                animator.enabled = true;
                btn_GetAward.enabled = true;
                AudioManager.PlayEffect("dingding");

            }
        }

        /// <summary>
        /// 领取奖励
        /// </summary>
        void OnLvUpAwardClick()
        {
            // The reminder is hidden before the request; a refused request asks for the status
            // again, which brings the reminder back while the reward is still unclaimed.
            CloseAnim();

            AudioManager.PlayBtnClick();


            MessageManager.Instance().SendMessage(MessageType.REDEEM, (code, list) =>
            {
                if (code == 200)
                {
                    _root.gameObject.SetActive(true);
                    // SetLoops(-1) repeats forever, and FastBeyond360 makes the -360 target a full
                    // turn every 5 seconds.
                    lightTween = _root.Find("Bg/Img_light").DORotate(new Vector3(0, 0, -360), 5, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear);
                    bgTrans.localScale = Vector3.zero;
                    bgTrans.DOScale(new Vector3(1, 1, 1), 0.3f);
                    int level = Convert.ToInt32(list[0]["receivedLevel"]);
                    // objectList arrives as a JSON string, so it is parsed again into an array of
                    // item objects.
                    JsonArray objectList = (JsonArray)SimpleJson.SimpleJson.DeserializeObject(list[0]["objectList"].ToString());
                    foreach (JsonObject obj in objectList)
                    {
                        int objectId = Convert.ToInt32(obj["objectId"]);
                        int count = Convert.ToInt32(obj["count"]);
                        ShowAwardPage(level, objectId, count);

                        if (objectId == 1)
                        {
                            woolNum = count;
                        }
                    }
                    // Clearing first leaves exactly one close listener, even after several
                    // redeems.
                    btn_ok.onClick.RemoveAllListeners();
                    //添加关闭弹出框时的监听
                    btn_ok.onClick.AddListener(() =>
                    {
                        bgTrans.DOScale(Vector3.zero, 0.3f).onComplete = () =>
                        {
                            if (lightTween != null)
                            {
                                lightTween.Kill();
                            }
                            _root.gameObject.SetActive(false);
                            Transform content = bgTrans.Find("Bg/Scroll View/Viewport/Content");
                            //将生成的列表子物体全部去除
                            for (int i = 0; i < content.childCount; i++)
                            {
                                // Destroy takes effect at the end of the frame, so childCount does
                                // not shrink during this loop and every row is removed.
                                UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
                            }
                            if (woolNum != 0)
                            {
                                Debug.Log("升级获得羊毛：" + (woolNum - GameInfo.Instance().Wool));
                                // The received count becomes the new total, not an addition to it.
                                GameInfo.Instance().Wool = woolNum;
                                woolNum = 0;
                            }
                        };
                    });
                }
                else
                {
                    GetMsg();
                }
            }, GameInfo.Instance().PlayerLevel.ToString());
        }
        void ShowAwardPage(int lv, int objectId, int count)
        {
            //生成当前等级奖励的子物体
            GameObject go = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_LvUpAward"), bgTrans.Find("Bg/Scroll View/Viewport/Content"));
            // Enum.Parse turns the numeric string into the PropertyID with that value.
            PropertyID propertyId = (PropertyID)System.Enum.Parse(typeof(PropertyID), objectId.ToString());
            int num = 0;
            // For a held property the row shows count minus the held amount: holding 5 and
            // receiving 8 shows 3, and non-Wool entries then store 8. A property not yet held is
            // added with count, and its row shows the full count.
            if (GameInfo.Instance().myProperty.ContainsKey(propertyId))
            {
                if (propertyId == PropertyID.Wool)
                {
                    num = GameInfo.Instance().myProperty[propertyId].num;
                }
                else
                {
                    num = GameInfo.Instance().myProperty[propertyId].num;
                    GameInfo.Instance().myProperty[propertyId].num = count;
                }
            }
            else
            {
                GameInfo.Instance().myProperty.Add(propertyId, new Property(propertyId, count));
            }
            go.transform.Find("Img_PropID").GetComponent<Image>().overrideSprite = Resources.Load<Sprite>(Property.GetConstProperty(propertyId).imgPath);
            go.transform.Find("Text_count").GetComponent<Text>().text = (count - num).ToString();
        }

        /// <summary>
        /// Turns the reminder off: hides Img_Award, stops the animator, disables the button and
        /// resets its rotation to zero.
        /// </summary>
        void CloseAnim()
        {
            Img_Award.gameObject.SetActive(false);
            animator.enabled = false;
            btn_GetAward.enabled = false;
            btn_GetAward.gameObject.transform.eulerAngles = new Vector3(0, 0, 0);
        }


    }
}
