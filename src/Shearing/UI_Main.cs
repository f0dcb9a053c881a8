/*
 * Builds the main map-screen HUD and routes server broadcasts and player-info changes to its child
 * panels. The constructor creates every child panel and controller and registers each with
 * AddChild. OnInitial then loads or reuses the root prefab, subscribes to GameInfo changes and
 * five MessageManager broadcasts, and wires paired buttons to the child panels' open methods;
 * OnDestroy removes those same subscriptions. Attack and steal broadcasts change the player's
 * pasture and wool in GameInfo and add mail entries, and friend broadcasts feed the friends panel.
 * The two ChangeViewTo methods move the map and record the page state that UI_MyGPS reads every
 * frame.
 */
using DG.Tweening;
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// UI_Main
    /// </summary>
    public class UI_Main : UIBase
    {
        private MapSceneManager _mapSceneManager;               //地图场景管理器
        private UI_ExpCtrl expController;                       //经验控制器
        private UI_WoolCtrl woolController;                     //羊毛控制器
        private UI_ChangeViewCtrl changeViewController;         //变换视图窗口控制器
        private UI_BackpackPanel backpackPanel;                 //背包窗口

        private UI_ShopPanel shopPanel;                         //商店窗口
        private UI_MyGPS myGps;                                 //自身定位
        private UI_SetPanel setPanel;                           //设置窗口
        private UI_DailyPanel dailyPanel;                       //每日签到窗口

        private UI_SetNamePanel setNamePanel;                   //设置昵称窗口
        private UI_MailPanel mailPanel;                         //查看邮件
        private UI_MovePasturePanel movePasturePanel;           //移动牧场
        private UI_PlayerLvUpPopup playerLvUpPopup;             //玩家升级窗口

        private UI_NoviceGuide noviceGuide;                     //新手引导
        private UI_RankPanel rankPanel;                         //排行

        private UI_BuffPanel buffInfo;                          //效果面板
        private UI_FactoryPanel factoryPanel;                   //工厂
        private UI_PastureUICtrl pastureUICtrl;                 //野外牧场
        private UI_LoadingPanel loadingPanel;                   //加载页面
        private UI_FriendsPanel friendsPanel;                   //好友页面
        private UI_TaskPanel taskPanel;                         //任务页面
        private UI_BeginnerGuide ui_beginnerGuide;              //新手引导

        /// <summary>
        /// Every child is built here, before any instance method such as OnInitial can run, so the
        /// button listeners wired there bind to existing objects. Children that work on the map all
        /// receive the same MapSceneManager.
        /// </summary>
        public UI_Main(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;

            expController = new UI_ExpCtrl();
            woolController = new UI_WoolCtrl();
            changeViewController = new UI_ChangeViewCtrl(_mapSceneManager);

            shopPanel = new UI_ShopPanel();
            movePasturePanel = new UI_MovePasturePanel(_mapSceneManager);
            setNamePanel = new UI_SetNamePanel();
            playerLvUpPopup = new UI_PlayerLvUpPopup();
            noviceGuide = new UI_NoviceGuide();
            factoryPanel = new UI_FactoryPanel();
            buffInfo = new UI_BuffPanel();

            backpackPanel = new UI_BackpackPanel();
            myGps = new UI_MyGPS(_mapSceneManager);
            pastureUICtrl = new UI_PastureUICtrl(_mapSceneManager);
            setPanel = new UI_SetPanel();
            dailyPanel = new UI_DailyPanel();
            mailPanel = new UI_MailPanel(_mapSceneManager);
            loadingPanel = new UI_LoadingPanel();
            friendsPanel = new UI_FriendsPanel(_mapSceneManager);
            rankPanel = new UI_RankPanel();
            taskPanel = new UI_TaskPanel();
            ui_beginnerGuide = new UI_BeginnerGuide(_mapSceneManager);

            //添加子UI
            AddChild(backpackPanel);                           //背包
            AddChild(expController);                           //经验
            AddChild(woolController);                          //羊毛
            AddChild(changeViewController);                    //切换视图
            AddChild(shopPanel);                               //商店
            AddChild(pastureUICtrl);                           //野外牧场
            AddChild(myGps);                                   //GPS
            AddChild(noviceGuide);                             //新手引导
            AddChild(setPanel);                                //设置面板
            AddChild(dailyPanel);                              //每日签到
            AddChild(setNamePanel);                            //设置昵称界面
            AddChild(factoryPanel);                            //工厂
            AddChild(buffInfo);
            AddChild(mailPanel);
            AddChild(movePasturePanel);
            AddChild(playerLvUpPopup);
            AddChild(loadingPanel);
            AddChild(friendsPanel);
            AddChild(rankPanel);
            AddChild(taskPanel);
            AddChild(ui_beginnerGuide);
        }

        //初始化
        protected override void OnInitial()
        {
            // A root that is already assigned is reused; otherwise the prefab is instantiated
            // under the shared canvas.
            if (this._root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Main");
                this._root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            }

            // Moving this root to the front and then moving Anim to the front leaves Anim first
            // and this HUD second among the canvas's children, so Unity draws Anim behind the HUD
            // and both behind every later sibling.
            this._root.SetAsFirstSibling();

            UITool.FindUIGO("Anim").transform.SetAsFirstSibling();

            // This subscription and the five listeners below are removed by the same names in
            // OnDestroy. Any listener added here needs a matching removal there, or its handler
            // stays subscribed after this UI is destroyed.
            GameInfo.Instance().OnPlayerInfoChanged += PlayAnim;

            //注册消息监听
            MessageManager.Instance().RegisterListener("onAttack", OnGetAttackMsg);
            MessageManager.Instance().RegisterListener("onSteal", OnGetStealMsg);
            MessageManager.Instance().RegisterListener("onFriend", OnGetFriendMsg);
            MessageManager.Instance().RegisterListener("onAgree", OnAgreeFriendMsg);
            MessageManager.Instance().RegisterListener("onChat", OnChatMsg);


            //设置面板
            this._root.Find("Btn_Setting").GetComponent<Button>().onClick.AddListener(setPanel.OpenSetPanel);
            this._root.Find("Btn_Setting2").GetComponent<Button>().onClick.AddListener(setPanel.OpenSetPanel);
            //打开背包
            this._root.Find("Btn_Backpack").GetComponent<Button>().onClick.AddListener(backpackPanel.Display);
            this._root.Find("Btn_Backpack2").GetComponent<Button>().onClick.AddListener(backpackPanel.Display);
            //每日签到
            this._root.Find("Btn_SignIn").GetComponent<Button>().onClick.AddListener(dailyPanel.ShowDailyPanel);
            this._root.Find("Btn_SignIn2").GetComponent<Button>().onClick.AddListener(dailyPanel.ShowDailyPanel);
            //任务
            this._root.Find("Btn_Task").GetComponent<Button>().onClick.AddListener(taskPanel.OpenTaskPanel);
            this._root.Find("Btn_Task2").GetComponent<Button>().onClick.AddListener(taskPanel.OpenTaskPanel);

            //邮件
            this._root.Find("Btn_Mail").GetComponent<Button>().onClick.AddListener(mailPanel.Display);
            this._root.Find("Btn_Mail2").GetComponent<Button>().onClick.AddListener(mailPanel.Display);
            //打开商店
            this._root.Find("Btn_Shop").GetComponent<Button>().onClick.AddListener(shopPanel.OnShopButtonClick);
            this._root.Find("Btn_Shop2").GetComponent<Button>().onClick.AddListener(shopPanel.OnShopButtonClick);
            //打开好友
            this._root.Find("Btn_Friends").GetComponent<Button>().onClick.AddListener(friendsPanel.Display);
            this._root.Find("Btn_Friends2").GetComponent<Button>().onClick.AddListener(friendsPanel.Display);
            //打开排行
            this._root.Find("Btn_Rank").GetComponent<Button>().onClick.AddListener(rankPanel.Display);
            this._root.Find("Btn_Rank2").GetComponent<Button>().onClick.AddListener(rankPanel.Display);
            //移动牧场
            this._root.Find("Btn_Remove").GetComponent<Button>().onClick.AddListener(movePasturePanel.Display);
        }



        /// <summary>
        /// 切换视图道当前位置
        /// </summary>
        public void ChangeViewToMyPosition(Action onResult)
        {
            // The page state is written only inside the completion callback, so UI_MyGPS keeps the
            // avatar hidden until the map change has finished. onResult may be null. The four
            // numbers are passed straight through and differ from ChangeViewToMyPasture only in
            // the third.
            _mapSceneManager.ChangeMapToMyPosition(() =>
            {
                GameInfo.Instance().curPageState = PageState.MY_POSITION;        //更新当前页面状态
                if (onResult != null)
                {
                    onResult();
                }

            }, 4f, 2.5f, 2f, 3f);
        }

        /// <summary>
        /// 切换到我的牧场
        /// </summary>
        /// <param name="onResult"></param>
        public void ChangeViewToMyPasture(Action onResult)
        {
            // Same pattern as ChangeViewToMyPosition, but it sets MY_PASTURE, which makes UI_MyGPS
            // hide the avatar on its next ready GPS update.
            _mapSceneManager.ChangeMapToMyPasture(() =>
            {
                GameInfo.Instance().curPageState = PageState.MY_PASTURE;         //更新当前页面状态
                if (onResult != null)
                {
                    onResult();
                }

            }, 4f, 2.5f, 1.5f, 3f);
        }

        protected override void OnDestroy()
        {
            //游戏信息变化时
            GameInfo.Instance().OnPlayerInfoChanged -= PlayAnim;
            //注销消息监听
            MessageManager.Instance().UnRegisterListener("onAttack", OnGetAttackMsg);
            MessageManager.Instance().UnRegisterListener("onSteal", OnGetStealMsg);
            MessageManager.Instance().UnRegisterListener("onFriend", OnGetFriendMsg);
            MessageManager.Instance().UnRegisterListener("onAgree", OnAgreeFriendMsg);
            MessageManager.Instance().UnRegisterListener("onChat", OnChatMsg);
        }

        //收到攻击广播
        private void OnGetAttackMsg(JsonObject obj)
        {
            // The log line and the sound happen for every attack broadcast, before the check that
            // it concerns this player's pasture.
            Debug.LogWarning("收到攻击广播：" + obj.ToString());

            AudioManager.PlayEffect("被打音效", false);
            // All seven fields are read before the pasture check, so even a broadcast about
            // another pasture is parsed in full.
            int damage = Convert.ToInt32(obj["damage"]);//牧场伤害
            int wallDamage = Convert.ToInt32(obj["wallDamage"]);//城墙伤害
            string nickName = obj["nickName"].ToString();//攻击者昵称
            string time = obj["time"].ToString();
            int objId = Convert.ToInt32(obj["objId"]);//被攻击的牧场ID
            int pastureId = Convert.ToInt32(obj["pastureId"]);//被攻击者牧场
            int operatorPastureId = Convert.ToInt32(obj["operatorPastureId"]);//攻击者牧场

            // Ids are compared by their text form. A broadcast for any other pasture changes
            // nothing beyond the log and sound above.
            if (pastureId.ToString() == GameInfo.Instance().myPasture.Id.ToString())//是自己牧场ID
            {
                this.mailPanel.PlayRotateAnim();
                MailMsg msg = new MailMsg(nickName, objId, damage, time, operatorPastureId);
                this.mailPanel.AddMailInfo(msg);
                // Damage is subtracted from both durabilities before the map marker and building
                // panel are refreshed. For example, pasture durability 100 and damage 30 leave 70.
                GameInfo.Instance().myPasture.Durability -= damage;
                GameInfo.Instance().myPasture.CityWall.Durability -= wallDamage;
                _mapSceneManager.UpdateMyPastureInfo(pastureId);
                this.pastureUICtrl.FindChild<UI_BuildingPanel>().RefreshUI(true);

                // The follow-up messages run as a coroutine, so this handler returns at once
                // instead of waiting out the delay.
                TaskHelper.StartCoroutine(ShowAttackedMessages(nickName));
            }
        }
        /// <summary>
        /// 延迟时间显示
        /// </summary>
        /// <param name="name">昵称</param>
        /// <returns></returns>
        private IEnumerator ShowAttackedMessages(string name)
        {
            CommonPageManager.ShowErrorMessage("牧场被<color=#00FFEAFF>" + name + "</color>攻击"
                , 1);
            yield return new WaitForSeconds(2f);
            // Durability is read after the two-second wait, so it includes any other attacks that
            // arrived meanwhile. Only a value of exactly 0 shows the second message.
            if (GameInfo.Instance().myPasture.Durability == 0)
            {
                CommonPageManager.ShowErrorMessage("牧场完全损坏，捣乱和攻击获得的收益下降50%！", 1);
            }
        }

        //被偷羊毛
        private void OnGetStealMsg(JsonObject obj)
        {
            Debug.LogWarning("收到偷取广播：" + obj.ToString());

            // As with attacks, the sound and log happen before the ownership check.
            AudioManager.PlayEffect("被打音效", false);
            int stealAmount = Convert.ToInt32(obj["stealAmount"]);//偷取数量
            string nickName = obj["nickName"].ToString();//偷取者
            string time = obj["time"].ToString();//时间
            int objId = Convert.ToInt32(obj["objId"]);//牧场ID
            int pastureId = Convert.ToInt32(obj["pastureId"]);//被偷者牧场
            int operatorPastureId = Convert.ToInt32(obj["operatorPastureId"]);//偷取者牧场ID


            if (pastureId.ToString() == GameInfo.Instance().myPasture.Id.ToString())
            {
                this.mailPanel.PlayRotateAnim();
                // The stolen amount fills the same MailMsg slot that attack mail uses for damage.
                MailMsg msg = new MailMsg(nickName, objId, stealAmount, time, operatorPastureId);
                this.mailPanel.AddMailInfo(msg);
                // Wool is reduced locally by the stolen amount. For example, 1500 wool and a theft
                // of 200 leave 1300.
                GameInfo.Instance().Wool -= stealAmount;
                CommonPageManager.ShowErrorMessage("牧场被<color=#00FFEAFF>" + nickName + "</color>捣乱",1);
            }
        }

        //收到好友请求的广播
        private void OnGetFriendMsg(JsonObject obj)
        {
            Debug.LogWarning("收到好友请求广播" + obj.ToString());

            // The sound, the icon animation and the toast all run before the duplicate checks, so
            // a repeated request still notifies the player.
            AudioManager.PlayEffect("dingding", false);
            friendsPanel.PlayRotateAnim(2);
            string nickName = obj["nickName"].ToString();
            int exp = Convert.ToInt32(obj["exp"]);
            CommonPageManager.ShowErrorMessage("收到<color=#00FFEAFF>" + nickName + "</color>的好友申请！",1);

            // A nickname that is already pending or already a friend is not added again. Only a
            // new one reaches AddApplyInfo, together with the sender's exp.
            if (friendsPanel.HasApplyInfo(nickName))
                return;
            if (friendsPanel.HasFriend(nickName))
                return;

            friendsPanel.AddApplyInfo(nickName,exp);
        }

        //收到好友同意或者拒绝的广播
        private void OnAgreeFriendMsg(JsonObject obj)
        {
            Debug.LogWarning("收到好友同意或者拒绝的广播" + obj.ToString());

            AudioManager.PlayEffect("dingding", false);
            friendsPanel.PlayRotateAnim(0);
            string nickName = obj["nickName"].ToString();
            // The agreed field is compared as text against three literal values. Any other value
            // only plays the sound and animation above.
            if (obj["agreed"].ToString() == "true")
            {
                CommonPageManager.ShowErrorMessage("<color=#E6FF4BFF>" + nickName + "</color>同意了你的好友申请！",1);
                // Acceptance reloads the whole friend list through GetMyFriendsInfo rather than
                // adding a single entry.
                friendsPanel.GetMyFriendsInfo();
            }
            else if (obj["agreed"].ToString() == "false")
            {
                CommonPageManager.ShowErrorMessage("<color=#E6FF4BFF>" + nickName + "</color>拒绝了你的好友申请！",1);

            }
            else if (obj["agreed"].ToString() == "delete")
            {
                CommonPageManager.ShowErrorMessage("<color=#E6FF4BFF>" + nickName + "</color>和你恩断义绝！",1);
                // Removal is by nickname, the same key this class uses to find friends in the chat
                // handler.
                friendsPanel.RemoveFriendInfo(nickName);
            }
        }

        //收到好友聊天的广播
        private void OnChatMsg(JsonObject obj)
        {
            Debug.LogWarning("收到好友聊天的广播" + obj.ToString());

            AudioManager.PlayEffect("dingding", false);
            friendsPanel.PlayRotateAnim(1);
            string nickName = obj["nickName"].ToString();//好友昵称
            string msg = obj["msg"].ToString();//聊天信息
            string time = obj["time"].ToString();//聊天信息时间
            // A nickname with no row in the loaded friend list is skipped. DateTime.Parse throws
            // on a time string it can't parse.
            friendsPanel.friendList.Where(p => p.GetNickname() == nickName).FirstOrDefault()?.ui_chatPanel.AddFriendChat(msg, DateTime.Parse(time).ToShortTimeString());
            // Looks up the same first matching row again and calls GetNewMsg on it; a missing row
            // is skipped here too.
            friendsPanel.friendList.Where(p => p.GetNickname() == nickName).FirstOrDefault()?.GetNewMsg();
        }

        /// <summary>
        /// 玩家升级监听
        /// </summary>
        /// <param name="typeInfo"></param>
        private void PlayAnim(TypeInfo typeInfo)
        {
            // Exp goes to the experience controller. Wool and GoldWool share the wool controller,
            // which receives the type so it can tell them apart. Any other value is ignored.
            switch (typeInfo)
            {
                case TypeInfo.Exp:
                    expController.PlayAnimation();
                    break;
                case TypeInfo.Wool:
                case TypeInfo.GoldWool:
                    woolController.PlayAnimation(typeInfo);
                    break;
            }
        }
    }
}
