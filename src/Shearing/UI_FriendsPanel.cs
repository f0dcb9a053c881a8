/*
 * Builds and drives a friends window on the map scene with three tabs: the friend list, incoming
 * friend applications, and a player search. OnInitial loads the prefab under the canvas if no root
 * exists yet, caches child widgets by path, wires the toggles and buttons, and then requests both
 * lists from the server through MessageManager. Server replies arrive in callbacks that reconcile
 * friendList and applyList by nickname against the rows already shown: matching rows are
 * refreshed, new ones are initialised and added, and friends missing from the reply are released.
 * Display and Hide scale the background in and out with DOTween and share hideTween, so reopening
 * during a close cancels that close. PlayRotateAnim shakes the friends button on the current page
 * in a looping sequence, and Display stops it. A successful search fills a detail block whose
 * message and add buttons are rebound after every successful search.
 */
using DG.Tweening;
using Mapbox.Utils;
using SimpleJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    /// <summary>
    /// 好友面板
    /// </summary>
    public class UI_FriendsPanel : UIBase
    {
        #region 控件
        /// <summary>
        /// Each toggle listener does its work only when its toggle turns on, so a tab switch shows
        /// one content root and hides the other two.
        /// </summary>
        private Toggle toggle_friends;
        private Toggle toggle_apply;
        private Toggle toggle_search;
        private Button btn_exit;
        private Transform friendRoot;
        private Transform applyRoot;
        private Transform searchRoot;

        /// <summary>
        /// Application rows are children of applyContentRoot named after the nickname, and
        /// RemoveApplyInfo finds them here by that name.
        /// </summary>
        public Transform friendContentRoot;
        public Transform applyContentRoot;
        private Transform searchMessageRoot;
        private GameObject bgGo;
        private GameObject noFriendTip;   // 无好友
        private GameObject noApplyTip;  // 无好友申请：
        private GameObject chatPanel;   // 聊天界面
        private GameObject msgTip;  // 好友新消息提示
        private GameObject applyTip;    // 好友申请提示

        private InputField inputField_searchID;
        private Text text_ID;
        private Text text_LV;

        private Button btn_search;
        private Button btn_Message;
        private Button btn_Apply;
        #endregion

        private MapSceneManager _mapSceneManager;

        /// <summary>
        /// Every lookup, refresh and removal on these lists matches by nickname and takes the first
        /// hit.
        /// </summary>
        public List<UI_FriendInfo> friendList = new List<UI_FriendInfo>();
        public List<UI_FriendApply> applyList = new List<UI_FriendApply>();
        /// <summary>
        /// Holds the text last submitted from the search field. It is sent as the FIND_FRIEND
        /// argument, and Display clears it.
        /// </summary>
        private string searchID;


        /// <summary>
        /// Holds the looping button-shake sequence started by PlayRotateAnim. Display kills it and
        /// resets both friends buttons' rotation when the panel opens.
        /// </summary>
        Sequence seq;
        // The running close tween; opening again kills it.
        Tweener hideTween;
        /// <summary>
        /// The map scene manager is passed on to every UI_FriendInfo built from server data.
        /// </summary>
        public UI_FriendsPanel(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;
        }

        protected override void OnInitial()
        {
            if (_root == null)
            {
                // The prefab is instantiated only when no root was set, so a root that already
                // exists is reused. The panel starts hidden either way.
                _root = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Friend/UI_FriendsPanel"), UITool.CanvasGo.transform).transform;
            }
            _root.gameObject.SetActive(false);

            bgGo = _root.Find("Bg").gameObject;
            btn_exit = _root.Find("Bg/Btn_exit").GetComponent<Button>();
            // The exit button runs the animated Hide rather than deactivating the root directly.
            btn_exit.onClick.AddListener(Hide);

            toggle_friends = _root.Find("Bg/ToggleGroup/Toggle_Friends").GetComponent<Toggle>();
            toggle_apply = _root.Find("Bg/ToggleGroup/Toggle_Apply").GetComponent<Toggle>();
            toggle_search = _root.Find("Bg/ToggleGroup/Toggle_Search").GetComponent<Toggle>();

            toggle_friends.onValueChanged.AddListener(OnFriendToggleChanged);
            toggle_apply.onValueChanged.AddListener(OnApplyToggleChanged);
            toggle_search.onValueChanged.AddListener(OnSearchToggleChanged);

            friendRoot = _root.Find("Bg/Panel/FriendsPanel");
            applyRoot = _root.Find("Bg/Panel/ApplyForPanel");
            searchRoot = _root.Find("Bg/Panel/SearchPanel");

            // The friend and application rows are placed under these scroll-view Content
            // transforms.
            friendContentRoot = _root.Find("Bg/Panel/FriendsPanel/Scroll View/Viewport/Content");
            applyContentRoot = _root.Find("Bg/Panel/ApplyForPanel/Scroll View/Viewport/Content");

            noFriendTip = _root.Find("Bg/Panel/FriendsPanel/Tip").gameObject;
            noApplyTip = _root.Find("Bg/Panel/ApplyForPanel/Tip").gameObject;

            msgTip = _root.Find("Bg/ToggleGroup/Toggle_Friends/Image_tip").gameObject;
            applyTip = _root.Find("Bg/ToggleGroup/Toggle_Apply/Image_tip").gameObject;

            // Both badges start hidden and are shown only by PlayRotateAnim, types 1 and 2.
            msgTip.SetActive(false);
            applyTip.SetActive(false);

            // The panel opens on the friends tab, and the search result block stays hidden until a
            // search succeeds.
            friendRoot.gameObject.SetActive(true);
            applyRoot.gameObject.SetActive(false);
            searchRoot.gameObject.SetActive(false);

            chatPanel = _root.Find("Bg/ChatPanel").gameObject;

            searchMessageRoot = searchRoot.Find("SearchInfo");

            searchMessageRoot.gameObject.SetActive(false);

            inputField_searchID = searchRoot.Find("InputField_ImportID").GetComponent<InputField>();
            btn_search = searchRoot.Find("Btn_search").GetComponent<Button>();

            // text_ID holds the nickname of the found player, and OnApplyButtonClick sends that
            // text as the request target.
            text_ID = searchRoot.Find("SearchInfo/Img_PlayerNickName/TextID").GetComponent<Text>();
            text_LV = searchRoot.Find("SearchInfo/Text_lv").GetComponent<Text>();
            btn_Message = searchRoot.Find("SearchInfo/Btn_message").GetComponent<Button>();
            btn_Apply = searchRoot.Find("SearchInfo/Btn_add").GetComponent<Button>();

            // btn_Message and btn_Apply get no listeners here; they are bound each time a search
            // returns 200.
            btn_search.onClick.AddListener(OnSearchButtonClick);


            // Both requests go out at once, and their replies are handled independently in
            // callbacks, so either list may be filled first.
            GetMyFriendsInfo();
            GetApplyInfo();

        }
        // 好友Toggle
        private void OnFriendToggleChanged(bool isOn)
        {
            if (isOn == true)
            {
                AudioManager.PlayBtnClick();
                // Viewing the friends tab clears the new-message badge on its toggle.
                msgTip.SetActive(false);
                friendRoot.gameObject.SetActive(true);
                applyRoot.gameObject.SetActive(false);
                searchRoot.gameObject.SetActive(false);

            }
        }
        // 申请Toggle
        private void OnApplyToggleChanged(bool isOn)
        {
            if (isOn == true)
            {
                AudioManager.PlayBtnClick();
                // Viewing the applications tab clears the new-application badge on its toggle.
                applyTip.SetActive(false);
                friendRoot.gameObject.SetActive(false);
                applyRoot.gameObject.SetActive(true);
                searchRoot.gameObject.SetActive(false);
            }
        }
        // 搜索toggle
        private void OnSearchToggleChanged(bool isOn)
        {
            if (isOn == true)
            {
                // The search tab has no badge, so it only swaps the visible roots.
                AudioManager.PlayBtnClick();
                friendRoot.gameObject.SetActive(false);
                applyRoot.gameObject.SetActive(false);
                searchRoot.gameObject.SetActive(true);

            }
        }
        /**
         * 获取好友列表
         */
        public void GetMyFriendsInfo()
        {
            // Requests the friend list for the current account. Only a 200 reply changes anything;
            // any other code leaves the shown rows as they are.
            MessageManager.Instance().SendMessage(MessageType.GET_MY_FRIENDS, (code, list) =>
            {
                if (code == 200)
                {
                    // A fresh UI_FriendInfo is built for every entry, but none is initialised yet.
                    // Only the ones with new nicknames are later initialised and kept.
                    List<UI_FriendInfo> tmpFriendList = new List<UI_FriendInfo>();
                    //搞出新的好友列表
                    for (int i = 0; i < list.Count; i++)
                    {
                        JsonObject friendJson = list[i];
                        //是否在线
                        bool onLine;
                        // Online state is a string comparison with "1", so any other value counts
                        // as offline.
                        if (friendJson["isOnline"].ToString() == "1")
                        {
                            onLine = true;
                        }
                        else
                        {
                            onLine = false;
                        }
                        string nickName = friendJson["nickName"].ToString(); //昵称
                        int exp = System.Convert.ToInt32(friendJson["exp"].ToString());    //经验
                        int lv = Convert.ToInt32(friendJson["level"].ToString());

                        // The coordinates are converted straight from the raw JSON values, while
                        // most other fields go through ToString first.
                        float longitude = Convert.ToSingle(friendJson["longitude"]);     //经度
                        float latitude = Convert.ToSingle(friendJson["latitude"]);      //纬度
                        int id = Convert.ToInt32(friendJson["id"].ToString());    //id

                        int durability = Convert.ToInt32(friendJson["durability"]);      //血量
                        //建筑等级1-5
                        JsonObject buildings = null;
                        // The buildings field is itself JSON text, which is parsed a second time
                        // into a map from building-type key to level.
                        if (friendJson["buildings"] != null)
                        {
                            buildings = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(friendJson["buildings"].ToString());
                        }
                        //大炮:{1,1}
                        int bigGunLevel = 1; //大炮等级
                        //城墙:{2,1}
                        int CityWallLevel = 1; //城墙等级
                        // 围栏:{3,1}
                        int FenceLevel = 1; //围栏等级
                        //仓库:{4,1}
                        int wareHouseLevel = 1;//仓库等级
                        //草地:{5,1}
                        int MeadowLevel = 1; //草地等级
                        if (buildings != null)
                        {
                            System.Object keyLevel;
                            if (buildings.TryGetValue("1", out keyLevel))
                            {
                                bigGunLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("2", out keyLevel))
                            {
                                CityWallLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("3", out keyLevel))
                            {
                                FenceLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("4", out keyLevel))
                            {
                                wareHouseLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("5", out keyLevel))
                            {
                                MeadowLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                        }

                        // The map position is stored as Vector2 with x = longitude and y =
                        // latitude.
                        Pasture pasture = new Pasture(lv, nickName, new Vector2(longitude, latitude), durability,
                            new BigGun(bigGunLevel), new CityWall(CityWallLevel), new Fence(FenceLevel), new WareHouse(wareHouseLevel),
                            new Meadow(MeadowLevel), id);
                        // Each row receives this panel and the shared chat panel object.
                        UI_FriendInfo info = new UI_FriendInfo(exp, pasture, onLine, _mapSceneManager, this, chatPanel);
                        tmpFriendList.Add(info);
                    }

                    //筛选出先前列表不存在的 后面生成
                    List<UI_FriendInfo> addFriendsList = new List<UI_FriendInfo>();
                    // A nickname already shown is refreshed in place with the new level, pasture
                    // and online flag. The freshly built object for that nickname is then dropped
                    // without Initial being called.
                    for (int i = 0; i < tmpFriendList.Count; i++)
                    {
                        if (friendList.Where(p => p.GetNickname() == tmpFriendList[i].GetNickname()).FirstOrDefault() == null)
                        {
                            addFriendsList.Add(tmpFriendList[i]);
                        }
                        else
                        {
                            friendList.Where(p => p.GetNickname() == tmpFriendList[i].GetNickname()).FirstOrDefault().RefreshData(tmpFriendList[i].lv,tmpFriendList[i].pasture,tmpFriendList[i].onLine);
                        }
                    }
                    //添加
                    for (int i = 0; i < addFriendsList.Count; i++)
                    {
                        // Initial is called before the row joins friendList, so every listed row
                        // has already been set up.
                        addFriendsList[i].Initial();
                        friendList.Add(addFriendsList[i]);
                    }
                    //对比生成之后的列表和新列表
                    List<UI_FriendInfo> removeFriendsList = new List<UI_FriendInfo>();
                    // This pass runs after the additions, so new rows are always found in
                    // tmpFriendList. Only nicknames the server no longer returns are collected.
                    // For example, if {A,B} are shown and the reply is {B,C}, then B is refreshed,
                    // C is added and A is removed.
                    for (int i = 0; i < friendList.Count; i++)
                    {
                        if (tmpFriendList.Where(p => p.GetNickname() == friendList[i].GetNickname()).FirstOrDefault() == null)
                        {
                            removeFriendsList.Add(friendList[i]);
                        }
                    }
                    //删除
                    for (int i = 0; i < removeFriendsList.Count; i++)
                    {
                        // Removals are collected first and applied afterwards, so friendList is
                        // not changed while it is being scanned. RemoveFriendInfo also releases
                        // the row and updates noFriendTip.
                        RemoveFriendInfo(removeFriendsList[i].GetNickname());
                    }
                    //提示
                    if (friendList.Count > 0)
                    {
                        noFriendTip.SetActive(false);
                    }
                    else
                    {
                        noFriendTip.SetActive(true);
                    }
                }
            }, GameInfo.Instance().account);
        }
        /**
         * 获取好友申请列表
         */
        public void GetApplyInfo()
        {
            // Requests pending applications. Unlike the friend request, no account argument is
            // passed.
            MessageManager.Instance().SendMessage(MessageType.GET_FRIEND_LOG, (code, list) =>
            {
                if (code == 200)
                {
                    // Applications are only added or refreshed here. An application missing from
                    // the reply keeps its row, and rows go away only through RemoveApplyInfo.
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Null entries in the reply are skipped.
                        if (list[i] != null)
                        {
                            string nickName = list[i]["nickName"].ToString();
                            int exp = Convert.ToInt32(list[i]["exp"].ToString());
                            // The object is built on every pass but used only when the nickname is
                            // not already listed.
                            UI_FriendApply _apply = new UI_FriendApply(nickName, exp, this);
                            if (applyList.Where(p => p.nickName == nickName).FirstOrDefault() != null)
                            {
                                // An existing row is refreshed with the level derived from exp by
                                // Constant.ExpToLv.
                                applyList.Where(p => p.nickName == nickName).FirstOrDefault().RefreshData(Constant.ExpToLv(exp),nickName);
                            }
                            else
                            {
                                _apply.Initial();
                                applyList.Add(_apply);
                            }
                        }
                    }
                    //提示
                    if (applyList.Count > 0)
                    {
                        noApplyTip.SetActive(false);
                    }
                    else
                    {
                        noApplyTip.SetActive(true);
                    }
                }
            });
        }
        //搜索
        private void OnSearchButtonClick()
        {
            AudioManager.PlayBtnClick();

            searchID = inputField_searchID.text;
            // An empty field shows an error and sends no request.
            if (!string.IsNullOrEmpty(searchID))
            {
                //根据input输入校验并通过服务器返回是否是好友
                MessageManager.Instance().SendMessage(MessageType.FIND_FRIEND, (code, list) =>
                {

                    if (code == 200)
                    {
                        // Only the first returned record is used.
                        JsonObject jsonObject = list[0];

                        // The pasture receives the server's level field, while the label shows the
                        // level computed from exp.
                        int lv = Convert.ToInt32(jsonObject["level"]);
                        string nickName = jsonObject["nickName"].ToString();
                        int exp = Convert.ToInt32(jsonObject["exp"]);

                        int searchLv = Constant.ExpToLv(exp);

                        //搜索结果也需要显示具体的地块信息
                        //建筑等级1-5
                        JsonObject buildings = null;
                        if (jsonObject["buildings"] != null)
                        {
                            buildings = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(jsonObject["buildings"].ToString());
                        }
                        //大炮:{1,1}
                        int bigGunLevel = 1; //大炮等级
                        //城墙:{2,1}
                        int CityWallLevel = 1; //城墙等级
                        // 围栏:{3,1}
                        int FenceLevel = 1; //围栏等级
                        //仓库:{4,1}
                        int wareHouseLevel = 1;//仓库等级
                        //草地:{5,1}
                        int MeadowLevel = 1; //草地等级
                        if (buildings != null)
                        {
                            System.Object keyLevel;
                            if (buildings.TryGetValue("1", out keyLevel))
                            {
                                bigGunLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("2", out keyLevel))
                            {
                                CityWallLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("3", out keyLevel))
                            {
                                FenceLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("4", out keyLevel))
                            {
                                wareHouseLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                            if (buildings.TryGetValue("5", out keyLevel))
                            {
                                MeadowLevel = Convert.ToInt32(keyLevel.ToString());
                            }
                        }

                        // The block fades to 0 over 0.3 s, its tip, buttons and labels are set
                        // when that fade completes, and then it fades back to 1. The
                        // searchMessageRoot object must carry a CanvasGroup for this.
                        searchMessageRoot.GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(() =>
                        {
                            searchMessageRoot.gameObject.SetActive(true);
                            // The checks run in order: an existing friend takes precedence over
                            // the self check, and only a player who is neither gets the add
                            // button.
                            if (HasFriend(nickName) == true)
                            {
                                //UI反应
                                searchRoot.Find("SearchInfo/Text_tip").gameObject.SetActive(true);
                                searchRoot.Find("SearchInfo/Text_tip").GetComponent<Text>().text = "已经是好友";                                
                                searchRoot.Find("SearchInfo/Btn_add").gameObject.SetActive(false);
                            }
                            else if (nickName == GameInfo.Instance().nickName)
                            {
                                searchRoot.Find("SearchInfo/Text_tip").gameObject.SetActive(true);
                                searchRoot.Find("SearchInfo/Text_tip").GetComponent<Text>().text = "本人";
                                searchRoot.Find("SearchInfo/Btn_add").gameObject.SetActive(false);
                            }
                            else
                            {
                                searchRoot.Find("SearchInfo/Text_tip").gameObject.SetActive(false);
                                searchRoot.Find("SearchInfo/Btn_add").gameObject.SetActive(true);
                            }

                            // The labels are set inside the fade callback, so text_ID changes only
                            // after the fade-out completes.
                            text_ID.text = nickName;
                            text_LV.text = "Lv." + searchLv.ToString();

                            searchMessageRoot.GetComponent<CanvasGroup>().DOFade(1, 0.3f);

                        });
                        // The search reply supplies no position, durability or id, so these are
                        // zero. Only the level, name and building levels come from the server.
                        Pasture _searchPasture = new Pasture(lv, nickName, new Vector2(0, 0), 0,
                                new BigGun(bigGunLevel), new CityWall(CityWallLevel), new Fence(FenceLevel), new WareHouse(wareHouseLevel),new Meadow(MeadowLevel), 0);


                        // Clearing the listeners before rebinding makes each click act only on the
                        // latest result, instead of handlers piling up across searches.
                        btn_Message.onClick.RemoveAllListeners();
                        btn_Apply.onClick.RemoveAllListeners();


                        btn_Message.onClick.AddListener(() =>
                        {
                            // The pasture captured from this search is shown through the parent's
                            // pasture controller and its other-pasture view.
                            GetParent().FindChild<UI_PastureUICtrl>().FindChild<UI_OtherPastureInfo>().ShowOtherPastureInfo(_searchPasture);
                        });
                        // The apply handler is rebound with each successful search and reads
                        // text_ID when clicked.
                        btn_Apply.onClick.AddListener(OnApplyButtonClick);
                    }
                }, searchID);
            }
            else
            {
                // The error message is shown for an empty field only; server failures on search
                // show nothing.
                CommonPageManager.ShowErrorMessage("玩家ID不能为空！");
            }

        }
        private void OnApplyButtonClick()
        {
            // The request goes to the player the search result shows, not to the last searched
            // name or whatever the input field holds now.
            MessageManager.Instance().SendMessage(MessageType.APPLY_FRIEND, (code, list) =>
            {
                // On success the add button is hidden and the tip reads as applied, so this result
                // cannot be applied to again from this view. On failure the button stays available
                // for another try.
                if (code == 200)
                {
                    CommonPageManager.ShowTipMessage("好友请求已发送");
                    searchRoot.Find("SearchInfo/Text_tip").gameObject.SetActive(true);
                    searchRoot.Find("SearchInfo/Text_tip").GetComponent<Text>().text = "已经申请";
                    searchRoot.Find("SearchInfo/Btn_add").gameObject.SetActive(false);
                    //UI反应
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("好友请求失败");
                }
            }, text_ID.text);
        }
        /// <summary>
        /// IsActive drops at once, but the root stays active until the 0.5 s shrink finishes. The
        /// exit button is disabled in the meantime so repeated clicks cannot restart the close.
        /// </summary>
        public override void Hide()
        {
            AudioManager.PlayBtnClick();

            IsActive = false;
            btn_exit.interactable = false;
            // If the root is already inactive, only the flags change and no tween starts.
            if (_root != null && _root.gameObject.activeSelf == true)
            {
                // The scale is reset to full before shrinking, so the close always starts from
                // scale 1.
                bgGo.transform.localScale = Vector3.one;
                // Any earlier close tween is killed so that only one close can finish and
                // deactivate the root.
                hideTween.Kill();
                hideTween = bgGo.transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    // Setting hideTween to null marks that no close is in progress, which Display
                    // checks.
                    hideTween = null;
                    btn_exit.interactable = true;
                    _root.gameObject.SetActive(false);
                    return;
                });
            }
        }
        public override void Display()
        {
            AudioManager.PlayBtnClick();

            //清除先前输入的信息
            searchID = string.Empty;
            inputField_searchID.text = string.Empty;
            searchMessageRoot.gameObject.SetActive(false);

            // The friend list is refreshed on every open, but applications are fetched only in
            // OnInitial and through later calls.
            GetMyFriendsInfo();
            IsActive = true;
            // The open animation runs when the root is hidden, or when a close is still running
            // (hideTween not null). In that case the close is cancelled, and the panel scales up
            // again from zero.
            if (_root != null && (_root.gameObject.activeSelf == false || hideTween != null))
            {
                hideTween.Kill();
                hideTween = null;
                btn_exit.interactable = true;

                // Both buttons are reset because the shake may have run on either one, depending
                // on the page at the time.
                if (seq != null)
                {
                    seq.Kill();
                    GetParent().Root.Find("Btn_Friends").transform.localEulerAngles = Vector3.zero;
                    GetParent().Root.Find("Btn_Friends2").transform.localEulerAngles = Vector3.zero;
                }

                _root.gameObject.SetActive(true);


                // The background starts at zero scale and grows to 1 over 0.5 s with an
                // overshooting ease.
                bgGo.transform.localScale = Vector3.zero;

                bgGo.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            }

        }

        /// <summary>
        /// Type 1 also shows the message badge, type 2 shows the application badge, and any other
        /// value only shakes. noApplyTip is hidden before the open check, so it is cleared even
        /// when nothing else happens.
        /// </summary>
        public void PlayRotateAnim(int type)
        {
            noApplyTip.SetActive(false);

            // While the panel is open, no shake starts and no badge is shown.
            if (_root.gameObject.activeSelf == true)
            {
                return;
            }

            Transform btn;
            // The button that shakes is the one shown on the page: Btn_Friends in the pasture
            // view, Btn_Friends2 in the position view.
            if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
                btn = GetParent().Root.Find("Btn_Friends").transform;
            }
            else
            {
                btn = GetParent().Root.Find("Btn_Friends2").transform;
            }

            // Killing the previous sequence keeps a single shake loop running on one button.
            seq.Kill();
            seq = DOTween.Sequence();

            // One cycle rotates to 15° over 0.1 s, to -15° over 0.2 s, and back to 0 over 0.1 s,
            // then waits 0.3 s, for 0.7 s in total. SetLoops(-1) repeats it until Display kills
            // it.
            seq.Append(btn.DORotate(new Vector3(0, 0, 15), 0.1f));
            seq.Append(btn.DORotate(new Vector3(0, 0, -15), 0.2f));
            seq.Append(btn.DORotate(new Vector3(0, 0, 0), 0.1f));
            seq.AppendInterval(0.3f);
            seq.SetLoops(-1);
            switch (type)
            {
                case 0:
                    break;
                case 1:
                    //收到消息
                    msgTip.SetActive(true);
                    break;
                case 2:
                    //收到申请
                    applyTip.SetActive(true);
                    break;
                default:
                    break;

            }


        }

        /// <summary>
        /// Adds an application row without checking for duplicates; HasApplyInfo provides that
        /// check by nickname.
        /// </summary>
        public void AddApplyInfo(string nickName, int exp)
        {
            UI_FriendApply _application = new UI_FriendApply(nickName, exp, this);
            _application.Initial();

            applyList.Add(_application);
        }

        /// <summary>
        /// Removes the first list entry with this nickname, then shrinks the row named after it
        /// over 0.3 s and destroys it. The row is looked up by name again when the tween completes.
        /// </summary>
        public void RemoveApplyInfo(string nickName)
        {
            applyList.Remove(applyList.Where(friend => friend.nickName == nickName).FirstOrDefault());
            applyContentRoot.Find(nickName).DOScale(Vector3.zero, 0.3f).OnComplete(() => MonoBehaviour.Destroy(applyContentRoot.Find(nickName).gameObject));
        }
        /// <summary>
        /// Releases the first row with this nickname, removes that row from the list, and updates
        /// the empty tip from the remaining count.
        /// </summary>
        public void RemoveFriendInfo(string nickName)
        {
            friendList.Where(friend => friend.GetNickname() == nickName).FirstOrDefault().Release();
            friendList.Remove(friendList.Where(friend => friend.GetNickname() == nickName).FirstOrDefault());
            if (friendList.Count > 0)
            {
                noFriendTip.SetActive(false);
            }
            else
            {
                noFriendTip.SetActive(true);
            }
        }

        /// <summary>
        /// Reports whether the shown list holds this nickname. The search result uses it to choose
        /// between the friend tip and the add button.
        /// </summary>
        public bool HasFriend(string nickName)
        {
            return friendList.Where(friend => friend.GetNickname() == nickName).FirstOrDefault() != null;
        }
        /// <summary>
        /// Reports whether an application with this nickname is currently listed.
        /// </summary>
        public bool HasApplyInfo(string nickName)
        {
            return applyList.Where(friend => friend.nickName == nickName).FirstOrDefault() != null;
        }
    }
}
