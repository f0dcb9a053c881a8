/*
 * Shows one attack-log entry in the mail list and lets the player jump to the attacker's pasture.
 * OnInitial instantiates the item prefab under the given parent and fills it from the MailMsg. The
 * prop type picks the verb and which icon shows. The revenge button requests the attacker's
 * pasture by operatorPastureId and rebuilds a Pasture with its five building levels. It then hides
 * the parent UI_MailPanel and asks MapSceneManager to move the map there. The pasture popup opens
 * only if a controller for that nickname exists afterwards.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using SimpleJson;
namespace Shearing
{
    /// <summary>
    /// 单个邮件ui
    /// </summary>
    public class UI_MailItem : UIBase
    {
        public MailMsg mailMsg;
        Transform _parent;
        MapSceneManager mapSceneManager;
        private Text text_attack;
        /// <summary>
        /// Only stores the references. The view is built later, when Initial runs OnInitial.
        /// </summary>
        public UI_MailItem(MailMsg mailMsg, Transform parent, MapSceneManager mapSceneManager)
        {
            this.mailMsg = mailMsg;
            _parent = parent;
            this.mapSceneManager = mapSceneManager;
        }
        protected override void OnInitial()
        {
            if(_root == null)
            {
                // Instantiated under the parent passed in, which for UI_MailPanel is the scroll
                // view content.
                _root = (UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Mail/UI_MailItem"),_parent)).transform;
            }
            _root.Find("Bg/enemyNickName").GetComponent<Text>().text = mailMsg.enemyNickName;
            _root.Find("Bg/propImage").GetComponent<Image>().sprite = Resources.Load<Sprite>(mailMsg.propImagePath);
            text_attack = _root.Find("Bg/attack").GetComponent<Text>();
            _root.Find("Bg/damage").GetComponent<Text>().text = mailMsg.damageNum.ToString();
            _root.Find("Bg/time").GetComponent<Text>().text = mailMsg.time;
            _root.Find("RevengeBtn").GetComponent<Button>().onClick.AddListener(OnRevengeBtnClick);
            // A type that is neither Pasture nor Personal leaves the verb text and both icons as
            // the prefab has them.
            if (mailMsg.type == PropType.Pasture)
            {
                text_attack.text = "袭击了";
                _root.Find("Bg/WoolImage").gameObject.SetActive(false);
                _root.Find("Bg/ShieldImage").gameObject.SetActive(true);
            }
            else if (mailMsg.type == PropType.Personal)
            {
                text_attack.text = "偷取了";
                _root.Find("Bg/WoolImage").gameObject.SetActive(true);
                _root.Find("Bg/ShieldImage").gameObject.SetActive(false);
            }
        }

        void OnRevengeBtnClick()
        {
            AudioManager.PlayBtnClick();
            // The request argument is the attacker's pasture id. The callback receives a status
            // code and a list of JSON objects.
            MessageManager.Instance().SendMessage(MessageType.GET_PASTUREINFO, (code, list) =>
            {
                if(code == 200)
                {

                    //构造该牧场的数据
                    JsonObject info = list[0];

                    int level = Convert.ToInt32(info["level"]);
                    float longitude = Convert.ToSingle(info["longitude"]);
                    float latitude = Convert.ToSingle(info["latitude"]);
                    int durability = Convert.ToInt32(info["durability"]);
                    int pastureId = Convert.ToInt32(info["id"].ToString());
                    string nickName = info["nickName"].ToString();
                    // The buildings field arrives as a JSON string and is deserialized separately.
                    JsonObject buildings = null;
                    if (info["buildings"] != null)
                    {
                        buildings = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(info["buildings"].ToString());
                    }
                    // Each level defaults to 1 when buildings is absent or lacks its key.
                    int bigGunLevel = 1;
                    int cityWallLevel = 1;
                    int fenceLevel = 1;
                    int wareHouseLevel = 1;
                    int meadowLevel = 1;

                    if (buildings != null)
                    {
                        // Keys "1" to "5" map in order to big gun, city wall, fence, warehouse and
                        // meadow. For example, {"2":"3"} gives a wall of level 3 and level 1 for
                        // the rest.
                        if (buildings.TryGetValue("1", out var e))
                        {
                            bigGunLevel = Convert.ToInt32(e.ToString());
                        }
                        if (buildings.TryGetValue("2", out var e2))
                        {
                            cityWallLevel = Convert.ToInt32(e2.ToString());
                        }
                        if (buildings.TryGetValue("3", out var e3))
                        {
                            fenceLevel = Convert.ToInt32(e3.ToString());
                        }
                        if (buildings.TryGetValue("4", out var e4))
                        {
                            wareHouseLevel = Convert.ToInt32(e4.ToString());
                        }
                        if (buildings.TryGetValue("5", out var e5))
                        {
                            meadowLevel = Convert.ToInt32(e5.ToString());
                        }
                    }
                    Pasture pasture = new Pasture(level, nickName, new Vector2(longitude, latitude), durability,
                        new BigGun(bigGunLevel), new CityWall(cityWallLevel), new Fence(fenceLevel), new WareHouse(wareHouseLevel), new Meadow(meadowLevel), pastureId);

                    (GetParent() as UI_MailPanel).Hide();
                    // The map-move method is chosen by the current page. The two calls differ only
                    // in the third numeric argument (2 vs 1.5). Any other page state hides the
                    // panel and does nothing more.
                    if (GameInfo.Instance().curPageState == PageState.MY_POSITION)
                    {
                        mapSceneManager.ChangeMapToEnemyPositionPos(pasture, () => 
                        {
                            // Looks the controller up by nickname once the map move finishes. Null
                            // here is reported to the player as the target overlapping their own
                            // pasture.
                            var pastureController = mapSceneManager.GetPastureController(pasture.NickName);
                            if (pastureController == null)
                            {
                                CommonPageManager.ShowErrorMessage("该牧场和你的牧场位置重叠了！", 1f);
                                return;
                            }
                            // The popup lives on the grandparent UI, one level above the mail
                            // panel.
                            GetParent().GetParent().FindChild<UI_PastureUICtrl>().ShowPopup(pastureController);
                        }, 4f, 2.5f, 2f, 3f);
                    }
                    else if (GameInfo.Instance().curPageState == PageState.MY_PASTURE)
                    {
                        mapSceneManager.ChangeMapToEnemyPositionPas(pasture, () => 
                        {
                            var pastureController = mapSceneManager.GetPastureController(pasture.NickName);
                            if (pastureController == null)
                            {
                                CommonPageManager.ShowErrorMessage("该牧场和你的牧场位置重叠了！", 1f);
                                return;
                            }
                            GetParent().GetParent().FindChild<UI_PastureUICtrl>().ShowPopup(pastureController);
                        }, 4f, 2.5f, 1.5f, 3f);
                    }


                }
                else
                {
                    // Any non-200 code is shown as this single message and nothing else changes.
                    CommonPageManager.ShowErrorMessage("复仇目标使用道具已隐藏，无法复仇", 1f);
                }

            },new string[] { mailMsg.operatorPastureId.ToString() });
        }
    }
}
