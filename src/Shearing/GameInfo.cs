/*
 * Keeps the signed-in player's state in one lazily created shared instance: the account,
 * experience and level, the item counts, the map fragments and the pasture. Changes are announced
 * through the OnPlayerInfoChanged event. The usual call order is a Login method first, whose
 * success runs EnterGame to fill the account and experience. After that, initGameInfo sends two
 * requests, and it is the only caller that moves ReadyCount; when both replies have counted,
 * actions queued through WaitForReady run. LogOut resets this state so the same order can start
 * again. Property holds a static catalog of item templates, and owned items are copied from that
 * catalog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using SimpleJson;
using UnityEngine;
namespace Shearing
{
    public class GameInfo
    {
        /// <summary>
        /// Scene name kept on the shared instance; nothing in this file changes it after this
        /// initial value.
        /// </summary>
        public string currentScene = "0_InitialScene";
        /// <summary>
        /// LogOut sets this back to false.
        /// </summary>
        public bool isBeginner;

        /// <summary>
        /// Passed as the argument of the LOGIN_UC request in Login_UC; LogOut sets it to an empty
        /// string.
        /// </summary>
        public string uc_sid;
        public bool connectSucc;
        /// <summary>
        /// Null means no session. Login checks it, initGameInfo refuses to run while it is null,
        /// EnterGame fills it from the server reply, and LogOut clears it.
        /// </summary>
        public string account { get; private set; }
        public string nickName { get; set; }
        /// <summary>
        /// Difference between the last two values assigned to Exp. It can be negative when
        /// experience is lowered.
        /// </summary>
        public int addExp { get; set; }
        private int exp;
        /// <summary>
        /// Stores the change as addExp first and does nothing more when it is zero. Otherwise it
        /// saves the value, recomputes the level and fires TypeInfo.Exp. For example, going from 40
        /// to 70 gives addExp 30; assigning 70 again gives 0 and fires no event.
        /// </summary>
        public int Exp { get{ return exp; } set { addExp = value - exp;if (addExp != 0) {exp = value; GetLvByExp(exp); if (OnPlayerInfoChanged != null) OnPlayerInfoChanged(TypeInfo.Exp);}} }
        private string password;

        /// <summary>
        /// Starts at 1 and is put back to 1 by LogOut and by GetLvByExp when experience is zero.
        /// </summary>
        private int playerLevel = 1;
        public int PlayerLevel { get{ return playerLevel; }private set { playerLevel = value; } }

        /// <summary>
        /// Experience left over past the last full level, written by GetLvByExp when its loop ends.
        /// </summary>
        public int leftExp { get; private set; }
        
        /// <summary>
        /// Walks the levels from 1, subtracting Constant.LvNeedExp(level) from the remaining
        /// experience while it can pay the cost. For example, if level 1 cost 100 and level 2 cost
        /// 200, then 350 experience would reach level 3 with leftExp 50. PlayerLevel only rises
        /// here: a lower computed level leaves it unchanged. A zero input sets the level to 1 and
        /// returns without touching leftExp.
        /// </summary>
        public void GetLvByExp(int curExp)
        {
            int level = 1;
            int needNum = 0;
            if(curExp == 0)
            {
                playerLevel = 1;
                return;
            }
            int remaining = curExp;
            while(true)
            {
                needNum = Constant.LvNeedExp(level);
                if(needNum <= remaining)
                {
                    remaining = remaining - needNum;
                    level++;
                    // Only a level above the stored one counts as a level-up. The PlayerLv event
                    // then fires once for each level passed, and only when a listener is attached.
                    if(level > PlayerLevel)
                    {
                        PlayerLevel = level;
                        if (OnPlayerInfoChanged != null)
                        { 
                            Debug.Log(level+"级奖励");
                            OnPlayerInfoChanged(TypeInfo.PlayerLv);
                        }
                    }
                    
                }
                else
                {
                    leftExp = remaining;
                    break;
                }
                
            }
        }
        /// <summary>
        /// Reads and writes the count of the Wool entry in myProperty; it reads as 0 when no entry
        /// exists.
        /// </summary>
        public int Wool
        {
            get
            {
                if (myProperty.ContainsKey(PropertyID.Wool))
                    return myProperty[PropertyID.Wool].num;
                else
                    return 0;
            }
            set
            {
                // Reaching exactly the capacity for the pasture level shows a message, and the
                // value is stored anyway. This reads Instance().myPasture, so a pasture must exist
                // before Wool is assigned. The Property constructor exempts Wool from the 999 item
                // cap.
                if (value == Constant.TotalWool(Instance().myPasture.Lv))
                {
                    CommonPageManager.ShowErrorMessage("羊毛数量达到最大上限！请升级牧场");
                }
                // An existing entry is changed in place; a missing one is created through the
                // catalog-copying Property constructor.
                if (myProperty.ContainsKey(PropertyID.Wool))
                    myProperty[PropertyID.Wool].num = value;
                else
                    myProperty.Add(PropertyID.Wool, new Property(PropertyID.Wool, value));
                if (OnPlayerInfoChanged != null)
                    OnPlayerInfoChanged(TypeInfo.Wool);
            }
        }

        //攻击成功时调用
        public void PlayShearAnim()
        {
            // Fires two events without changing any value, so listeners can play the shear
            // feedback and refresh the experience display.
            if (OnPlayerInfoChanged != null)
            {
                OnPlayerInfoChanged(TypeInfo.Shear);
                OnPlayerInfoChanged(TypeInfo.Exp);
                
            }
        }

        //捣工成功时调用
        public void PlayGetWoolAnim()
        {
            if (OnPlayerInfoChanged != null){
                // Same pattern as PlayShearAnim, with the GetWool event in place of Shear.
                OnPlayerInfoChanged(TypeInfo.GetWool);
                OnPlayerInfoChanged(TypeInfo.Exp);
            }
                
        }
        /// <summary>
        /// Works like Wool, but its setter raises no change event and has no capacity check.
        /// </summary>
        public int GoldWool
        {
            get
            {
                if (myProperty.ContainsKey(PropertyID.GoldWool))
                    return myProperty[PropertyID.GoldWool].num;
                else
                    return 0;
            }
            set
            {
                if (myProperty.ContainsKey(PropertyID.GoldWool))
                    myProperty[PropertyID.GoldWool].num = value;
                else
                    myProperty.Add(PropertyID.GoldWool, new Property(PropertyID.GoldWool, value));
            }
        }

        public string currentZoneId;
        /// <summary>
        /// Set from the pasture replies in initGameInfo and DetectionAndCreation.
        /// </summary>
        public string lastShearTime;
        /// <summary>
        /// Taken from the generateTime key of the fragment map reply in EnterGame.
        /// </summary>
        public string generateTime;
        /// <summary>
        /// Built by initGameInfo or DetectionAndCreation. It stays null until one of those replies
        /// succeeds.
        /// </summary>
        public Pasture myPasture;
        /// <summary>
        /// Owned items keyed by id. Entries are created through Property(PropertyID, int), so they
        /// carry the catalog data for that id.
        /// </summary>
        public Dictionary<PropertyID, Property> myProperty = new Dictionary<PropertyID, Property>();
        /// <summary>
        /// Fragments on the map, keyed by the index the server uses, mapped to their item type.
        /// EnterGame fills it and FetchDebris removes entries.
        /// </summary>
        public Dictionary<int, PropertyID> myDebris = new Dictionary<int, PropertyID>();
        public PageState curPageState;

        public delegate void OnPlayerInfoChangedEvent(TypeInfo typeInfo);
        /// <summary>
        /// LogOut sets this to null, so every listener must subscribe again after a new login.
        /// </summary>
        public event OnPlayerInfoChangedEvent OnPlayerInfoChanged;

        private int readyCount = 0;
        /// <summary>
        /// Counts the replies from initGameInfo. Reaching exactly MaxReadyCount sets ready and runs
        /// the queued actions. LogOut writes the backing field directly, so resetting it to zero
        /// triggers nothing.
        /// </summary>
        private int ReadyCount
        {
            get
            {
                return readyCount;
            }
            set
            {
                readyCount = value;
                if (readyCount == MaxReadyCount)
                {
                    ready = true;
                    actionAfterInit();
                }
            }
        }
        /// <summary>
        /// Two is the number of initGameInfo paths that increment the count: the object info reply,
        /// and the pasture load or creation.
        /// </summary>
        private const int MaxReadyCount = 2;
        private bool ready = false;
        private bool hasLogined = false;
        private static GameInfo instance;
        /// <summary>
        /// Actions waiting for ready, added by WaitForReady and initGameInfo and emptied after they
        /// run.
        /// </summary>
        private List<System.Action> OnReadys = new List<System.Action>();

        /// <summary>
        /// Ids of nearby pastures, parsed from the nearbyPasture text in initGameInfo and cleared
        /// on logout.
        /// </summary>
        public HashSet<int> NearbyPastureMark = new HashSet<int>();

        private GameInfo()
        {
            account = null;
            password = null;
        }

        private void actionAfterInit()
        {
            // Runs the actions in the order they were queued, then clears the list so none runs
            // twice.
            foreach (var each in OnReadys)
            {
                each();
            }
            OnReadys.Clear();
        }
        public static GameInfo Instance()
        {      
            // Created on first use and kept for the life of the program. LogOut resets fields on
            // this same object rather than replacing it.
            if (instance == null)
            {
                instance = new GameInfo();                      
            }
            return instance;
        }

        public bool IsReady()
        {
            return ready;
        }

        public bool HasLogined()
        {
            return hasLogined;
        }

        #region 玩家登入相关代码

        public void WaitForReady(Action onReady)
        {
            // Once ready, the action runs at once instead of being queued, so callers get the same
            // result whether they wait or not.
            if (ready)
            {
                onReady();
                return;
            }
            OnReadys.Add(onReady);
        }
        public void Login(System.Action<int> onResult)
        {
            // A non-null account means a session already exists. The caller gets code 500 and no
            // request is sent; a lost session signs in again through Login_UC.
            if (account != null)
            {
                onResult(500);
                return;
            }
            Login_UC(onResult);
        }
        public void Login_UC(System.Action<int> onResult)
        {
            // The reply handler acts only on code 200. It takes the token from the first reply
            // object and hands it to EnterGame, which calls onResult.
            MessageManager.Instance().SendMessage(MessageType.LOGIN_UC, delegate (int code, List<JsonObject> list)
            {
                if (code == 200)
                {
                    string token = list[0]["token"].ToString();
                    EnterGame(onResult, token);
                }
            }, uc_sid);
        }
        public void Login_TelePhone(System.Action<int> onResult)
        {
            // The account is set before the request is sent, so Login reports an existing session
            // from this point on.
            account = "Test_1";
            password = "PASSWORD_PLACEHOLDER";
            MessageManager.Instance().SendMessage(MessageType.LOGIN, delegate (int code, List<JsonObject> list)
            {
                if (code == 200)
                {
                    string token = list[0]["token"].ToString();
                    EnterGame(onResult, token);
                }
                else
                if (code == 101 || code == 102)
                {
                    // Codes 101 and 102 each show their own message, and both then pass the code
                    // on to onResult.
                    switch (code)
                    {
                        case 101:
                            CommonPageManager.ShowErrorMessage("用户不存在！"); break;
                        case 102:
                            CommonPageManager.ShowErrorMessage("密码错误！"); break;
                    }
                    onResult(code);
                }
                else if (code == 800)
                {
                    CommonPageManager.ShowErrorMessage("请输入用户名和密码！"); onResult(code);
                }
                else if (code == 500)
                {
										CommonPageManager.ShowErrorMessage("数据错误，返回登录界面");
                    // The login scene is scheduled only when the active scene is 2_MapScene. In
                    // other scenes only the message is shown before onResult is called.
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "2_MapScene")
                    {
                        SceneStateManager.SetNextSceneState(new LoginSceneState());
                    }
                    onResult(code);
                }
            }, account, password);
        }

        public void EnterGame(System.Action<int> onResult, string token)
        {
            // Sends the token and, on code 200, fills the account fields from the first reply
            // object. onResult receives enterCode in every branch, and this happens before the
            // fragment map reply arrives.
            MessageManager.Instance().SendMessage(MessageType.ENTER, (int enterCode, List<JsonObject> enterReply) =>
            {

                if (enterCode == 200)
                {
                    Debug.Log("登入成功,用户信息为:" + enterReply[0].ToString());
                    JsonObject info = enterReply[0];
                    account = info["account"].ToString();
                    nickName = info["nickName"].ToString();
                    // Assigning through the Exp property, not the field, computes the level and
                    // fires the Exp and PlayerLv events.
                    Exp = Convert.ToInt32(info["exp"]);
                    hasLogined = true;
                    MessageManager.Instance().SendMessage(MessageType.GET_FRAGMENT_MAP, (int code, List<JsonObject> list) =>
                    {
                        if (code == 200)
                        {
                            // Each key of the reply except generateTime is a fragment index, and
                            // its value is a PropertyID name read with Enum.Parse. When
                            // generateTime is reached, its value is stored and the loop ends.
                            foreach (var kvp in list[0])
                            {
                                if (kvp.Key == "generateTime")
                                {
                                    generateTime = kvp.Value.ToString();
                                    break;
                                }
                                // An index already present keeps its earlier type, so a repeated
                                // reply adds no duplicates.
                                if (myDebris.ContainsKey(Convert.ToInt32(kvp.Key)) == false)
                                    myDebris.Add(Convert.ToInt32(kvp.Key), (PropertyID)Enum.Parse(typeof(PropertyID), kvp.Value.ToString()));

                            }

                        }
                    });
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("数据错误，请退出游戏重新登录！");
                }
                onResult(enterCode);
            }, token);
           
        }
        #endregion

        #region 碎片相关代码
        public void FetchDebris(string index,GameObject debris)
        {

            // TryGetValue leaves debrisType at the default PropertyID when the index is missing;
            // the next check handles that case.
            PropertyID debrisType;
            myDebris.TryGetValue(Convert.ToInt32(index), out debrisType);
            AudioManager.PlayBtnClick();
            // The collider is switched off first so further taps are ignored while the request is
            // pending. The cap branch switches it back on because the fragment stays on the map.
            debris.GetComponent<BoxCollider>().enabled = false;
            if (myDebris.ContainsKey(Convert.ToInt32(index)) == false)
            {
                CommonPageManager.ShowErrorMessage("碎片不存在");
                myDebris.Remove(Convert.ToInt32(index));
                // Shrinks the object to zero over half a second and destroys it only when the
                // tween completes, so it is not removed mid-animation.
                Sequence fetchProp = DOTween.Sequence();
                fetchProp.Append(debris.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InQuint));
                fetchProp.OnComplete(() =>
                {
                    UnityEngine.Object.Destroy(debris);
                });
                return;
            }
            else if (myProperty.ContainsKey(debrisType) == true && myProperty[debrisType].num == Property.maxNum)
            {
                CommonPageManager.ShowErrorMessage(myProperty[debrisType].propertyName + "的数量已经达到上限！");
                debris.GetComponent<BoxCollider>().enabled = true;
                return;
            }
            MessageManager.Instance().SendMessage(MessageType.FETCH_FRAGMENT, (int code, List<JsonObject> list) =>
            {
                if (code == 200)
                {
                    myDebris.Remove(Convert.ToInt32(index));
                    PropertyID property = (PropertyID)Enum.Parse(typeof(PropertyID), list[0]["objectId"].ToString());

                    // The count in the reply replaces the stored number rather than being added to
                    // it, so the server total becomes the owned count.
                    int num = Convert.ToInt32(list[0]["count"].ToString());

                    if (!myProperty.ContainsKey(property))
                        myProperty.Add(property, new Property(property, num));
                    int lastNum = myProperty[property].num;
                    myProperty[property].num = num;

                    Sequence fetchProp = DOTween.Sequence();
                    fetchProp.Append(debris.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InQuint));
                    fetchProp.OnComplete(() =>
                    {
                        UnityEngine.Object.Destroy(debris);

                    });

                }
                else if (code == 800)
                {
                    // Code 800 gets the same handling as a fragment missing locally: a message,
                    // removal from the map and the shrink-and-destroy tween.
                    CommonPageManager.ShowErrorMessage("碎片不存在");
                    myDebris.Remove(Convert.ToInt32(index));
                    Sequence fetchProp = DOTween.Sequence();
                    fetchProp.Append(debris.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InQuint));
                    fetchProp.OnComplete(() =>
                    {
                        UnityEngine.Object.Destroy(debris);
                    });
                }
            }, index);
        }
        #endregion

        #region 牧场相关代码
        /// <summary>
        /// 根据GPS地位创建牧场
        /// </summary>
        public void EstablishPasture ( System.Action onResult)
        {
            
            // The GPS state passed to the callback is not read; pasture creation starts as soon as
            // the GPS system reports.
            GPSSystem.Instance().WaitForGPS((GPSState state) =>
            {            
                DetectionAndCreation(onResult);
            });
        }

        public void DetectionAndCreation(System.Action onResult)
        {

            // Random offsets between -0.001 and 0.001 are sent with the request. Formatting them
            // with the invariant culture keeps a dot as the decimal separator on every device
            // locale.
            float resultX = UnityEngine.Random.Range(-0.001f, 0.001f);
            float resultZ = UnityEngine.Random.Range(-0.001f, 0.001f);

            MessageManager.Instance().SendMessage(MessageType.CREATE_NEW_PASTURE, (int code, List<JsonObject> pasture) =>
            {
            if (code == 200)
            {             
                        JsonObject info = pasture[0];
                        int level = Convert.ToInt32(info["level"]);
                        float longitude = Convert.ToSingle(info["longitude"]);
                        float latitude = Convert.ToSingle(info["latitude"]);
                        int durability = Convert.ToInt32(info["durability"]);
                        int pastureId = Convert.ToInt32(info["id"].ToString());
                        lastShearTime = info["lastShearTime"].ToString();
                        // A newly created pasture starts with every building at level 1, and no
                        // building data is read from this reply.
                        int bigGunLevel = 1, cityWallLevel = 1, fenceLevel = 1, wareHouseLevel = 1, meadowLevel = 1;
                        myPasture = new Pasture(level, nickName, new Vector2(longitude, latitude), durability, new BigGun(bigGunLevel), new CityWall(cityWallLevel), new Fence(fenceLevel), new WareHouse(wareHouseLevel), new Meadow(meadowLevel), pastureId);
                        myPasture.CityWall.Durability = Convert.ToInt32(info["wallDurability"]);
            }
                // onResult runs whatever the code is, so the ReadyCount++ passed from initGameInfo
                // happens even when creation fails.
                onResult();
            }, resultX.ToString(CultureInfo.InvariantCulture), resultZ.ToString(CultureInfo.InvariantCulture));

        }
        #endregion

        #region 登出之后初始化相关代码
        public void LogOut()
        {
            // The reply to the logout request is ignored, and the local reset below happens
            // without waiting for it.
            MessageManager.Instance().SendMessage(MessageType.LOG_OUT, (code, result) => { });
            hasLogined = false;
            account = null;
            // The field is written instead of ReadyCount so that resetting does not go through the
            // setter's ready check.
            readyCount = 0;
            ready = false;
            exp = 0;
            myProperty.Clear();
            myDebris.Clear();
            NearbyPastureMark.Clear();
            OnPlayerInfoChanged = null;
            playerLevel = 1;
            uc_sid = string.Empty;
            curPageState = PageState.MY_POSITION;
            AudioManager.StopAllAudio();
            isBeginner = false;
            // The platform logout is called only on Android and iPhone players.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                UCSDK.ClickLogout();
            }

        }

        /// <summary>
        /// Returns false without sending anything when no account is set; otherwise it queues the
        /// action and sends two requests whose replies can arrive in either order. Each successful
        /// path increments ReadyCount once. The queued action runs only after both have done so,
        /// which means a reply other than 200 leaves ready false.
        /// </summary>
        public bool initGameInfo(System.Action action)
        {
            if (this.account == null)
            {          
                return false;
            }
            OnReadys.Add(action);
            MessageManager.Instance().SendMessage(MessageType.GET_OBJECT_INFO, (int code, List<JsonObject> list) =>
            {
                if (code == 200)
                {
                    foreach (var item in list)
                    {
                        try
                        {
                            // objectId is read as a number and cast to the enum. Enum.IsDefined
                            // then skips numbers the enum does not name.
                            PropertyID type = (PropertyID)Convert.ToInt32(item["objectId"]);
                            if (Enum.IsDefined(typeof(PropertyID), type) == true)
                            {
                                if (myProperty.ContainsKey(type))
                                {
                                    // The entry is replaced with a fresh catalog copy rather than
                                    // edited in place. Counts above 999 are capped by the
                                    // constructor, except for the two wool types.
                                    myProperty[type] = new Property(type, Convert.ToInt32(item["count"].ToString()));
                                }
                                else
                                {
                                    myProperty.Add(type, new Property(type, Convert.ToInt32(item["count"].ToString())));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Each item has its own try, so one bad entry is logged and the rest
                            // are still loaded.
                            Debug.LogError(e);
                        }
                    }
                    ReadyCount++;
                }
            });
            
            MessageManager.Instance().SendMessage(MessageType.GET_USERPASTURE, (int code, List<JsonObject> pasture) =>
            {
                if (code == 200)
                {
                    // An empty list means the player has no pasture yet. The else branch creates
                    // one and counts readiness when creation finishes.
                    if(pasture.Count != 0)
                    {
                        JsonObject info = pasture[0];
                        lastShearTime = info["lastShearTime"].ToString();
                        int level = Convert.ToInt32(info["level"]);
                        float longitude = Convert.ToSingle(info["longitude"]);
                        float latitude = Convert.ToSingle(info["latitude"]);
                        int durability = Convert.ToInt32(info["durability"]);
                        int pastureId = Convert.ToInt32(info["id"].ToString());
                        JsonObject buildings = null;
                        if (info["buildings"] != null)
                        buildings = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(info["buildings"].ToString());

                        // The nearby ids arrive as bracketed text. The first and last characters
                        // are removed and the rest is split on commas, so "[3,7]" gives 3 and 7.
                        if(info["nearbyPasture"] != null && !info["nearbyPasture"].ToString().Equals("[]")){
                            string nearbyText = info["nearbyPasture"] as string;
                            string idList = nearbyText.Trim().Substring(1, nearbyText.Length - 2);
                            string[] ids = idList.Split(new char[] { ',' });
                            for (int i = 0; i < ids.Length; i++)
                            {
                                int value = Convert.ToInt32(ids[i]);
                                    NearbyPastureMark.Add(value);
                            }
                        }
                                    
                        int bigGunLevel = 1, cityWallLevel = 1, fenceLevel = 1, wareHouseLevel = 1, meadowLevel = 1;
                        // The buildings object maps the keys "1" to "5" to building levels. Any
                        // key that is missing keeps the default level 1.
                        if (buildings != null)
                        {
                            object value;
                            if (buildings.TryGetValue("1", out value))
                            { bigGunLevel = Convert.ToInt32(value.ToString()); }
                            if(buildings.TryGetValue("2", out value))
                            { cityWallLevel = Convert.ToInt32(value.ToString()); }
                            if (buildings.TryGetValue("3", out value))
                            { fenceLevel = Convert.ToInt32(value.ToString()); }
                            if (buildings.TryGetValue("4", out value))
                            { wareHouseLevel = Convert.ToInt32(value.ToString()); }
                            if (buildings.TryGetValue("5", out value))
                            { meadowLevel = Convert.ToInt32(value.ToString()); }
                        }
                        myPasture = new Pasture(level, nickName, new Vector2(longitude, latitude), durability,
                            new BigGun(bigGunLevel), new CityWall(cityWallLevel),
                            new Fence(fenceLevel), new WareHouse(wareHouseLevel), new Meadow(meadowLevel), pastureId);
                        myPasture.CityWall.Durability = Convert.ToInt32(info["wallDurability"]);
                        // Protection is active while the server's protectionTime is later than the
                        // local clock. For example, two hours ahead gives 2.0 and turns the shield
                        // on, while any time already passed turns it off.
                        double protectionHoursLeft = (DateTime.Parse(info["protectionTime"].ToString()) - DateTime.Now).TotalHours;
                        if (protectionHoursLeft > 0)
                        {
                            myPasture.IsShield = true;
                        }
                        else
                        { 
                            myPasture.IsShield = false;
                        }
                        ReadyCount++;
                }
                else
                {
                            
                            // Building the pasture from GPS stands in for the pasture reply here,
                            // so the readiness count still reaches two.
                            EstablishPasture ( delegate()
                            {
                                ReadyCount++;
                            });
                }
            }
            });
            return true;
        }
       
        #endregion
   
    }

    #region 物品信息

    /// <summary>
    /// Describes an item type. Template instances are built by the private constructor and stored
    /// in allProperty, while owned items are copies of those templates with their own num.
    /// </summary>
    public class Property
    {
        public string propertyName;
        public PropertyID propertyId;
        public PropType propType;
        public int value;
        public int successRate;
        public PropRarity rareLv;
        public int price;
        public string detail;
        public string imgPath;
        public int rareNum;
        public PastureAnimation animation;
        public int num; //玩家拥有数量
        public int makeTime;  //制作 所需时间
        public int needDebris;
        public int needWool;
        /// <summary>
        /// Cap on the owned count of every item except Wool and GoldWool, applied when an owned
        /// item is constructed and checked by FetchDebris.
        /// </summary>
        public const int maxNum = 999;//每种道具最大拥有值
        /// <summary>
        /// Static field initializers run in textual order, so this dictionary must stay above the
        /// item_ fields. Otherwise their constructors would find it null.
        /// </summary>
        static Dictionary<PropertyID, Property> allProperty = new Dictionary<PropertyID, Property>();


        private Property(string propertyName, PropertyID propertyId, PropType type, int value, int successRate, PropRarity rareLv, int price, string detail, string imgPath, int time, int needDebris, int needWool, int rareNum, PastureAnimation animation = null)
        {
            this.propertyName = propertyName;
            this.propertyId = propertyId;
            this.propType = type;
            this.value = value;
            this.successRate = successRate;
            this.rareLv = rareLv;
            this.price = price;
            this.detail = detail;
            this.imgPath = imgPath;
            this.needWool = needWool;
            this.needDebris = needDebris;
            this.rareNum = rareNum;
            this.makeTime = time;
            this.animation = animation;

            // A repeated id replaces the earlier template, so the last definition of an id wins.
            if (allProperty.ContainsKey(propertyId))
                allProperty[propertyId] = this;
            else
                allProperty.Add(propertyId, this);
        }
        /// <summary>
        /// Copies every catalog field of the template for the id. An id with no template gets only
        /// its id and count, leaving the name, image path and other fields at their defaults.
        /// </summary>
        public Property(PropertyID propertyId, int num)
        {
            if (allProperty.ContainsKey(propertyId))
            {
                Property property = allProperty[propertyId];
                propertyName = property.propertyName;
                this.propertyId = property.propertyId;
                this.propType = property.propType;
                this.value = property.value;
                this.successRate = property.successRate;
                this.rareLv = property.rareLv;
                this.price = property.price;
                this.detail = property.detail;
                this.imgPath = property.imgPath;
                this.needDebris = property.needDebris;
                this.makeTime = property.makeTime;
                this.needWool = property.needWool;
                this.rareNum = property.rareNum;
                this.animation = property.animation;
                // The two wool types keep any count, while other items are capped. For example,
                // 1200 worms are stored as 999, but 1200 wool stays 1200.
                if (propertyId == PropertyID.Wool || propertyId == PropertyID.GoldWool)
                {
                    this.num = num;
                }
                else
                     if (num > maxNum)
                    this.num = maxNum;
                else
                    this.num = num;
            }

            else
            {
                this.propertyId = propertyId;
                this.num = num;
            }

        }

        /// <summary>
        /// Returns the shared template itself, so changing a field on the result changes what every
        /// later copy receives. An id with no template gives null.
        /// </summary>
        public static Property GetConstProperty(PropertyID propertyId)
        {
            if (allProperty.ContainsKey(propertyId))
                return allProperty[propertyId];
            return null;
        }

        /// <summary>
        /// Resources.Load returns null when nothing is at imgPath, including for an item built
        /// without a template, whose path is null.
        /// </summary>
        public Sprite GetImage()
        {
            Sprite sprite = Resources.Load<Sprite>(imgPath);
            return sprite;
        }

        public override string ToString()
        {
            return string.Format("property ID:{0} 名称:{1} 描述:{2} 数量:{3} 图片路径:{4}", (int)propertyId, propertyName, detail, num, imgPath);
        }


        /// <summary>
        /// The arguments are, in order: name, id, type, value, success rate, rarity, price,
        /// description, image path, make time, fragments needed, wool needed, rareNum, and
        /// animation. These static fields exist only to fill allProperty when the class is first
        /// used.
        /// </summary>
        static Property item_1 = new Property("羊毛", PropertyID.Wool, PropType.Wool, 0, 0, PropRarity.Normal, 0, "白羊毛", "Textures/PropertyImage/1", 0, 0, 0, 0, null);
        static Property item_2 = new Property("金羊毛", PropertyID.GoldWool, PropType.Wool, 0, 0, PropRarity.Normal, 0, "金羊毛", "Textures/PropertyImage/2", 0, 0, 0, 0, null);

        /// <summary>
        /// For personal items, value is the extra wool named in the description and successRate is
        /// the percentage shown beside it.
        /// </summary>
        static Property item_101 = new Property("虫子", PropertyID.Worm, PropType.Personal, 100, 70, PropRarity.Normal, 120, "虫子再小也是肉(获取羊毛数量<color=#FFFF00FF>+100</color>，成功率<color=#FFFF00FF>70%</color>)", "Textures/PropertyImage/101", 30, 3, 0, 2, PastureAnimation.Animation_101);
        static Property item_102 = new Property("开水", PropertyID.HotWater, PropType.Personal, 150, 80, PropRarity.Normal, 200, "来瓶82年的开水压压惊(获取羊毛数量<color=#FFFF00FF>+150</color>，成功率<color=#FFFF00FF>80%</color>)", "Textures/PropertyImage/102", 30, 5, 0, 1, PastureAnimation.Animation_102);
        static Property item_103 = new Property("火把", PropertyID.Torch, PropType.Personal, 500, 50, PropRarity.Normal, 360, "野火烧不尽，春风吹又生(获取羊毛数量<color=#FFFF00FF>+500</color>，成功率<color=#FFFF00FF>50%</color>)", "Textures/PropertyImage/103", 30, 8, 100, 4, PastureAnimation.Animation_103);

        static Property item_104 = new Property("屠刀", PropertyID.Knife, PropType.Personal, 1000, 50, PropRarity.Rare, 1000, "功夫再高，也怕屠刀(获取羊毛数量<color=#FFFF00FF>+1000</color>，成功率<color=#FFFF00FF>100%</color>)", "Textures/PropertyImage/104", 60, 15, 150, 5, PastureAnimation.Animation_104);
        static Property item_105 = new Property("割草机", PropertyID.Mower, PropType.Personal, 1800, 60, PropRarity.Rare, 1500, "此物出征，寸草不生(获取羊毛数量<color=#FFFF00FF>+1800</color>，成功率<color=#FFFF00FF>60%</color>)", "Textures/PropertyImage/105", 60, 20, 200, 9, PastureAnimation.Animation_105);
        static Property item_106 = new Property("落叶剂", PropertyID.Defoliant, PropType.Personal, 1500, 120, PropRarity.Rare, 2000, "山僧不解数甲子，一叶落知天下秋(获取羊毛数量<color=#FFFF00FF>+1500</color>，成功率<color=#FFFF00FF>120%</color>)", "Textures/PropertyImage/106", 60, 25, 300, 7, PastureAnimation.Animation_106);

        static Property item_107 = new Property("雷电", PropertyID.Thunder, PropType.Personal, 5000, 150, PropRarity.Perfect, 10000, "随雷鸣而消散吧！(获取羊毛数量<color=#FFFF00FF>+5000</color>，成功率<color=#FFFF00FF>150%</color>)", "Textures/PropertyImage/107", 120, 50, 800, 12, PastureAnimation.Animation_107);

        /// <summary>
        /// For pasture items, value matches the durability loss written in the description, and the
        /// success rate is 0.
        /// </summary>
        static Property item_201 = new Property("迫击炮弹", PropertyID.Mortar, PropType.Pasture, 50, 0, PropRarity.Normal, 300, "一炮泯恩仇！(耐久度<color=#FFFF00FF>-50</color>)", "Textures/PropertyImage/201", 30, 5, 200, 2, PastureAnimation.Animation_201);
        static Property item_202 = new Property("榴弹", PropertyID.Grenade, PropType.Pasture, 150, 0, PropRarity.Normal, 600, "我的口径就是我的资本！(耐久度<color=#FFFF00FF>-150</color>)", "Textures/PropertyImage/202", 30, 10, 400, 5, PastureAnimation.Animation_202);
        static Property item_203 = new Property("攻城弹", PropertyID.CityBullet, PropType.Pasture, 300, 0, PropRarity.Rare, 1500, "攻城利器(耐久度<color=#FFFF00FF>-300</color>)！", "Textures/PropertyImage/203", 60, 20, 800, 7, PastureAnimation.Animation_203);
        static Property item_204 = new Property("毁灭弹", PropertyID.RuinBullet, PropType.Pasture, 750, 0, PropRarity.Rare, 5000, "看我神威，无坚不摧(耐久度<color=#FFFF00FF>-750</color>)！", "Textures/PropertyImage/204", 60, 45, 1200, 10, PastureAnimation.Animation_204);
        static Property item_205 = new Property("陨石弹", PropertyID.Aerolite, PropType.Pasture, 1500, 0, PropRarity.Perfect, 10000, "现在你知道恐龙是怎么灭绝的了吗？(耐久度<color=#FFFF00FF>-1500</color>)", "Textures/PropertyImage/205", 120, 80, 2000, 12, PastureAnimation.Animation_205);

        /// <summary>
        /// Boxes have no make time and need no fragments or wool.
        /// </summary>
        static Property item_1001 = new Property("普通宝箱", PropertyID.NormalBox, PropType.TreasureBox, 0, 0, PropRarity.Normal, 1500, "开出少量普通道具，极小概率出现<color=#EA63FFFF>雷电</color>", "Textures/PropertyImage/1001", 0, 0, 0, 4, null);
        static Property item_1002 = new Property("稀有宝箱", PropertyID.RareBox, PropType.TreasureBox, 0, 0, PropRarity.Rare, 8000, "开出大量普通道具和少量稀有道具，极小概率出现<color=#EA63FFFF>陨石</color>", "Textures/PropertyImage/1002", 0, 0, 0, 8, null);
        static Property item_1003 = new Property("无暇宝箱", PropertyID.PerfectBox, PropType.TreasureBox, 0, 0, PropRarity.Perfect, 32000, "开出大量稀有道具和部分史诗级道具，极小概率出现<color=#EA63FFFF>改名卡</color>", "Textures/PropertyImage/1003", 0, 0, 0, 12, null);

        /// <summary>
        /// Special items all give 5 * 60, which is 300, as their make time.
        /// </summary>
        static Property item_301 = new Property("防护罩", PropertyID.Shield, PropType.Special, 0, 0, PropRarity.Rare, 0, "<color=#FFFF00FF>8小时</color>内，牧场受到防护罩的保护，防止被攻击", "Textures/PropertyImage/301", 5 * 60, 50, 2000, 8, null);
        static Property item_302 = new Property("牧羊犬", PropertyID.HerdingDog, PropType.Special, 0, 0, PropRarity.Rare, 0, "<color=#FFFF00FF>8小时</color>内，牧场受到牧羊犬的保护，防止被捣乱", "Textures/PropertyImage/302", 5 * 60, 50, 2000, 8, null);
        static Property item_303 = new Property("神偷手套", PropertyID.Thief, PropType.Special, 0, 0, PropRarity.Rare, 0, "<color=#FFFF00FF>15分钟</color>内，捣乱获得的羊毛提升<color=#FFFF00FF>50%</color>", "Textures/PropertyImage/303", 5 * 60, 75, 4500, 8, null);
        static Property item_307 = new Property("超级羊饲料", PropertyID.Fodder, PropType.Special, 0, 0, PropRarity.Rare, 0, "<color=#FFFF00FF>12小时</color>内，牧场的羊毛收益增加<color=#FFFF00FF>100%</color>", "Textures/PropertyImage/307", 5 * 60, 40, 1500, 8, null);
        static Property item_309 = new Property("掠夺专家", PropertyID.Plunder, PropType.Special, 0, 0, PropRarity.Perfect, 0, "<color=#FFFF00FF>15分钟</color>内，攻击获得的羊毛提升<color=#FFFF00FF>50%</color>", "Textures/PropertyImage/309", 5 * 60, 75, 4500, 12, null);

        /// <summary>
        /// Fragment items carry no value, price or recipe; their description names the item group
        /// they are used for.
        /// </summary>
        static Property item_2001 = new Property("个人道具碎片", PropertyID.Debris_Personal, PropType.Debris, 0, 0, PropRarity.Rare, 0, "用来合成<color=#FFFF00FF>捣乱</color>道具", "Textures/PropertyImage/2001", 0, 0, 0, 12, null);
        static Property item_2002 = new Property("牧场道具碎片", PropertyID.Debris_Pasture, PropType.Debris, 0, 0, PropRarity.Rare, 0, "用来合成<color=#FFFF00FF>攻击</color>道具", "Textures/PropertyImage/2002", 0, 0, 0, 12, null);
        static Property item_2003 = new Property("特殊道具碎片", PropertyID.Debris_Special, PropType.Debris, 0, 0, PropRarity.Perfect, 0, "用来合成<color=#FFFF00FF>特殊</color>道具", "Textures/PropertyImage/2003", 0, 0, 0, 12, null);

        /// <summary>
        /// The rename card is listed in the description of item_1003 as a possible content.
        /// </summary>
        static Property item_3001 = new Property("改名卡", PropertyID.ReNameCard, PropType.ReName, 0, 0, PropRarity.Perfect, 0, "修改昵称", "Textures/PropertyImage/3001", 0, 0, 0, 12, null);
    }
    #endregion
}
