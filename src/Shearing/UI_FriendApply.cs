/*
 * Shows one incoming friend request in the friends panel and sends the answer to the server. The
 * constructor turns experience into a level. OnInitial builds the row at the top of the panel's
 * apply list, and its two buttons call OnAgreeApplyClick with "true" or "false". When the server
 * answers with 200 or 800, the row shrinks and is destroyed.
 */
using Shearing;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// 好友申请面板
    /// </summary>
    public class UI_FriendApply : UIBase
    {
        public string nickName;
        private int lv;
        private UI_FriendsPanel friendsPanel;

        public UI_FriendApply(string friendNickName,int exp,UI_FriendsPanel friendsPanel)
        {
            this.nickName = friendNickName;
            lv = Constant.ExpToLv(exp);
            this.friendsPanel = friendsPanel;
        }

        protected override void OnInitial()
        {
            if(_root == null)
            {
                _root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Friend/UI_Friend_Apply"), friendsPanel.applyContentRoot).transform;
            }
            // RemoveApplyInfo finds the row by the nickname.
            _root.name = nickName;
             // The newest request is shown first.
             _root.SetAsFirstSibling();

            _root.Find("Image/Text_nickName").GetComponent<Text>().text = nickName;
            _root.Find("Text_lv").GetComponent<Text>().text = "Lv." + lv;

            _root.Find("Btn_agree").GetComponent<Button>().onClick.AddListener(() =>
            {
                // The answer travels as the string "true" or "false" and is compared as a string
                // in the reply handler.
                OnAgreeApplyClick("true");
            });
            _root.Find("Btn_refuse").GetComponent<Button>().onClick.AddListener(() =>
             {
                 OnAgreeApplyClick("false");
             });
        }

        private void OnAgreeApplyClick(string agree)
        {
            AudioManager.PlayBtnClick();
            // The panel is told to drop the request before the server replies, so this happens
            // even when the reply later fails.
            friendsPanel.RemoveApplyInfo(nickName);
            MessageManager.Instance().SendMessage(MessageType.AGREE_FRIEND, (int code, List<JsonObject> list) =>
            {
                // Only a 200 reply to an agreement shows the tip and reloads the friend list; a
                // refused request with 200 just removes the row.
                if (code == 200)
                {
                    if(agree == "true")
                    {
                        CommonPageManager.ShowTipMessage("添加好友成功");
                        //刷新我的好友面板
                        friendsPanel.GetMyFriendsInfo();
                    }
                    // Scale is reset to one so the 0.3 second shrink always starts from full size.
                    _root.transform.localScale = Vector3.one;
                    _root.transform.DOScale(0, 0.3f).OnComplete(() =>
                    {
                        Object.Destroy(_root.gameObject);
                    });
                }
                else if (code == 800)
                {
                    // 800 removes the row the same way but with no tip or reload; any other code
                    // leaves the row in place.
                    _root.transform.localScale = Vector3.one;
                    _root.transform.DOScale(0, 0.3f).OnComplete(() =>
                    {
                        Object.Destroy(_root.gameObject);
                    });
                }
            }, nickName, agree);
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        public void RefreshData(int lv,string name)
        {
            // Only the fields change; the level label and root name set in OnInitial are not
            // rewritten here.
            this.lv = lv;
            nickName = name;
        }
    }
}
