/*
 * Shows one friend in the friends list and handles its actions. The constructor stores the
 * friend's pasture, level and online flag. OnInitial builds the row under the panel's friend
 * content, paints it as online or offline, wires the chat, profile, locate and delete buttons, and
 * creates a UI_ChatPanel for this friend under the shared chat panel. RefreshData and GetNewMsg
 * repaint the row later, and OnDestroy plays the removal animation. OnInitial must run first,
 * since every later method uses the root, buttons and chat panel it sets.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using Shearing;

namespace Shearing
{
    /// <summary>
    /// 单个好友的面板
    /// </summary>
    public class UI_FriendInfo : UIBase
    {
        /// <summary>
        /// Level is derived from experience once in the constructor; RefreshData takes an already
        /// computed level instead.
        /// </summary>
        public int lv;
        /// <summary>
        /// Source of the nickname used to name the chat, find the map controller and address the
        /// delete request.
        /// </summary>
        public Pasture pasture;
        /// <summary>
        /// Set only by the constructor and GetNewMsg; RefreshData uses its own argument and does
        /// not store it here.
        /// </summary>
        public bool onLine;

        private Animator anim;
        private MapSceneManager mapSceneManager;
        private UI_FriendsPanel ui_friendsPanel;
        /// <summary>
        /// Created in OnInitial, one per friend row.
        /// </summary>
        public UI_ChatPanel ui_chatPanel;

        private Button btn_info;
        private Button btn_gps;
        private Button btn_delete;
        private Button btn_chat;
        private Text text_state;
        private Image img_name;
        /// <summary>
        /// Parent object shared by all chat panels; each row adds its own UI_ChatPanel beneath it.
        /// </summary>
        private GameObject chatPanel;

        public UI_FriendInfo(int exp ,Pasture pasture,bool onLine, MapSceneManager mapSceneManager, UI_FriendsPanel friendsPanel, GameObject chatPanel)
        {
            this.lv = Constant.ExpToLv(exp);
            this.pasture = pasture;
            this.onLine = onLine;
            this.mapSceneManager = mapSceneManager;
            this.ui_friendsPanel = friendsPanel;
            this.chatPanel = chatPanel;
        }

        /// <summary>
        /// 刷新好友信息
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="pasture"></param>
        /// <param name="onLine"></param>
        public void RefreshData(int lv, Pasture pasture, bool onLine)
        {
            this.lv = lv;
            this.pasture = pasture;
            _root.Find("Text_lv").GetComponent<Text>().text = "Lv." + lv;

            // Online rows move to the top of the list and get a usable chat button; offline rows
            // keep their place and the chat button is made non-interactable.
            if (onLine)
            {
                text_state.text = "<color=#FF9918FF>在线</color>";
                img_name.overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_online");
                btn_chat.interactable = true;
                btn_chat.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_chat_online");
                _root.SetAsFirstSibling();
            }
            else
            {
                text_state.text = "<color=#60606087>离线</color>";
                img_name.overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_offline");
                btn_chat.interactable = false;
                btn_chat.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_chat_offline");
            }
        }

        protected override void OnInitial()
        {
            if (_root == null)
            {
                _root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Friend/UI_Friend_Info"),ui_friendsPanel.friendContentRoot).transform;
            }
            //获取按键
            btn_info = _root.Find("Btn_message").GetComponent<Button>();
            btn_gps = _root.Find("Btn_gps").GetComponent<Button>();
            btn_delete = _root.Find("Btn_delete").GetComponent<Button>();
            btn_chat = _root.Find("Btn_chat").GetComponent<Button>();
            text_state = _root.Find("Text_state").GetComponent<Text>();
            img_name = _root.Find("Image_name").GetComponent<Image>();
            // The chat button's Animator starts disabled; GetNewMsg turns it on and OpenChatPanel
            // turns it off again.
            anim = btn_chat.GetComponent<Animator>();
            anim.enabled = false;

            _root.Find("Image_name/Text_nickName").GetComponent<Text>().text = pasture.NickName;
            _root.Find("Text_lv").GetComponent<Text>().text = "Lv." + lv;
            // Same painting as RefreshData; when several online rows are built in turn, the last
            // one built ends up first.
            if (onLine)
            {
                text_state.text = "<color=#FF9918FF>在线</color>";
                img_name.overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_online");
                btn_chat.interactable = true;
                btn_chat.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_chat_online");
                _root.SetAsFirstSibling();
            }
            else
            {
                text_state.text = "<color=#60606087>离线</color>";
                img_name.overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_offline");
                btn_chat.interactable = false;
                btn_chat.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_chat_offline");
            }

            //添加按键事件
            btn_chat.onClick.AddListener(OpenChatPanel);
            btn_info.onClick.AddListener(OnMessageClick);
            btn_gps.onClick.AddListener(OnMoveClick);
            btn_delete.onClick.AddListener(OnDeleteClick);

            // Initialised at once so OpenChatPanel can display it straight away.
            ui_chatPanel = new UI_ChatPanel(pasture.NickName,chatPanel.transform);
            ui_chatPanel.Initial();
        }

        /// <summary>
        /// 打开聊天面板
        /// </summary>
        public void OpenChatPanel()
        {
            AudioManager.PlayBtnClick();
            anim.enabled = false;
            ui_chatPanel.Display();
        }

        /// <summary>
        /// 打开好友资料
        /// </summary>
        private void OnMessageClick()
        {
            AudioManager.PlayBtnClick();
            // Goes through the friends panel's parent to the pasture UI controller's
            // UI_OtherPastureInfo to show this friend's pasture.
            ui_friendsPanel.GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_OtherPastureInfo>().ShowOtherPastureInfo(pasture);
        }

        /// <summary>
        /// 一键导航到相关的牧场地图位置
        /// </summary>
        private void OnMoveClick()
        {
            AudioManager.PlayBtnClick();
            // The friends panel is hidden before the map moves; if the page state is neither
            // MY_POSITION nor MY_PASTURE, nothing else happens.
            ui_friendsPanel.Hide();
            if(GameInfo.Instance().curPageState == PageState.MY_POSITION)
            {
                // In both branches the callback runs after the map change and looks up the
                // friend's pasture controller by nickname.
                mapSceneManager.ChangeMapToEnemyPositionPos(pasture, () =>
                 {
                     // A missing controller is reported as the friend's pasture overlapping the
                     // player's own, and no popup is shown.
                     if (mapSceneManager.GetPastureController(pasture.NickName) == null)
                     {
                         CommonPageManager.ShowErrorMessage("该牧场和你的牧场位置重叠了！", 1f);
                         return;
                     }
                     ui_friendsPanel.GetParent().FindChild<UI_PastureUICtrl>().ShowPopup(mapSceneManager.GetPastureController(pasture.NickName));
                 }, 4f, 2.5f, 2f, 3f);
            }
            else if(GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
                // Differs from the MY_POSITION call only in the third number, 1.5 instead of 2.
                mapSceneManager.ChangeMapToEnemyPositionPas(pasture, () =>
                 {
                     if (mapSceneManager.GetPastureController(pasture.NickName) == null)
                     {
                         CommonPageManager.ShowErrorMessage("该牧场和你的牧场位置重叠了！", 1f);
                         return;
                     }
                     ui_friendsPanel.GetParent().FindChild<UI_PastureUICtrl>().ShowPopup(mapSceneManager.GetPastureController(pasture.NickName));
                 }, 4f, 2.5f, 1.5f, 3f);
            }
        }

        /// <summary>
        /// 点击删除好友
        /// </summary>
        private void OnDeleteClick()
        {
            // With a null nickname the delete button does nothing, not even the click sound.
            if (pasture.NickName != null)
            {
                AudioManager.PlayBtnClick();
                // Opens a confirmation dialog; the first callback confirms and sends DELETE_FRIEND
                // with the nickname, and the second only plays the click sound.
                CommonPageManager.ShowErrorMessage("是否删除好友", 0.8f, (GameObject go) =>
                 {
                     AudioManager.PlayBtnClick();
                     MessageManager.Instance().SendMessage(MessageType.DELETE_FRIEND, (int code, List<JsonObject> list) =>
                     {
                         if (code == 200)
                         {
                             // On 200 the friends panel handles the removal; any other code shows
                             // a failure message and keeps the row.
                             ui_friendsPanel.RemoveFriendInfo(pasture.NickName);
                         }
                         else
                         {
                             CommonPageManager.ShowErrorMessage("删除失败", 1f);
                         }
                     }, pasture.NickName);
                 }, (GameObject go) =>
                 {
                     AudioManager.PlayBtnClick();
                 });
            }
        }

        protected override void OnDestroy()
        {
            // Buttons are switched off first, so the row cannot be clicked during its 0.5 second
            // shrink.
            btn_chat.interactable = false;
            btn_delete.enabled = false;
            btn_info.enabled = false;
            btn_gps.enabled = false;

            _root.transform.localScale = Vector3.one;
            _root.transform.DOScale(Vector3.zero, 0.5f).OnComplete(() =>
            {
                // After the shrink, the row and this friend's chat panel root are both destroyed,
                // and then the success message appears.
                Object.Destroy(_root.gameObject);
                Object.Destroy(ui_chatPanel.Root.gameObject);
                CommonPageManager.ShowErrorMessage("删除好友成功", 1f);
            });
        }
        /// <summary>
        /// 获取好友名称
        /// </summary>
        /// <returns></returns>
        public string GetNickname()
        {
            return pasture.NickName;
        }

        /// <summary>
        /// 收到新消息
        /// </summary>
        public void GetNewMsg()
        {
            // A new message marks the friend online, moves the row to the top and turns on the
            // chat button's Animator until OpenChatPanel switches it off.
            anim.enabled = true;
            onLine = true;
            _root.SetAsFirstSibling();
            text_state.text = "<color=#FF9918FF>在线</color>";
            img_name.overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_online");
            btn_chat.interactable = true;
            btn_chat.GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("Textures/Friend/friends_chat_online");
        }
    }
}
