/*
 * Fixed catalog of server requests. Each static instance pairs a dot-separated route string with
 * the ordered names of the values its request carries, and the private constructor limits callers
 * to these instances. MessageManager passes an instance, together with the caller's values, to
 * PomeloMsg. The ON_ constants are bare event-name strings with no parameter list.
 */
using UnityEngine;

namespace Shearing
{
    public class MessageType
    {
        private string messageType;
        private string[] param;

        /// <summary>
        /// These are plain strings rather than MessageType objects, so they carry no parameter
        /// names, and unlike the routes below they contain no dots.
        /// </summary>
        public const string ON_MAIL = "onMail";
        public const string ON_CHAT = "onChat";
        public const string ON_ATTACK = "onAttack";
        public const string ON_STEAL = "onSteal";
        public const string ON_FRIEND = "onFriend";
        public const string ON_AGREE = "onAgree";

        /// <summary>
        /// params lets a route with no values be declared with just its string, which leaves an
        /// empty array rather than null.
        /// </summary>
        private MessageType(string messageType, params string[] args)
        {
            this.messageType = messageType;
            param = args;
        }

        public string GetMessageType()
        {
            return messageType;
        }

        /// <summary>
        /// Returns the stored array itself, so a write into it changes that route for every later
        /// request.
        /// </summary>
        public string[] GetParams()
        {
            return param;
        }

        /// <summary>
        /// Each field is one shared instance, built once when the class is first used. The routes
        /// begin with connector, wool, friend or chat.
        /// </summary>
        public static MessageType LOGIN_UC = new MessageType("connector.userHandler.UCGameLogin", "sid");//新增与接口对接的登陆
        /// <summary>
        /// LOGIN and RESET_PASSWORD share the account and password pair; REGISTER extends it with
        /// sex and url.
        /// </summary>
        public static MessageType LOGIN = new MessageType("connector.userHandler.login", "account", "password");
        public static MessageType REGISTER = new MessageType("connector.userHandler.register", "account", "password", "sex", "url");
        public static MessageType RESET_PASSWORD = new MessageType("connector.userHandler.resetPassword", "account", "password");
        public static MessageType RESET_PASSWORDREQUEST = new MessageType("connector.userHandler.resetPasswordRequest", "account");
        /// <summary>
        /// Takes no names, so the request carries only its route.
        /// </summary>
        public static MessageType SET_RANDOMNAME = new MessageType("connector.userHandler.setRandomName");
        public static MessageType GET_ASSET_BUNDLEINFO = new MessageType("connector.entryHandler.getAssetBundleInfo");
        public static MessageType RESEND_CODE = new MessageType("connector.userHandler.resendCode", "account");
        /// <summary>
        /// VERIFY_CODE and VERIFYSETPASSWOR both start with account and then verifyCode; the latter
        /// adds password.
        /// </summary>
        public static MessageType VERIFY_CODE = new MessageType("connector.userHandler.verifyCode", "account", "verifyCode");
        public static MessageType UPDATE_NICKNAME = new MessageType("connector.userHandler.updateNickname", "nickName");
        public static MessageType REQUEST_CODE = new MessageType("connector.userHandler.requestCode", "account", "type");
        public static MessageType VERIFYSETPASSWOR = new MessageType("connector.userHandler.verifySetPassword", "account", "verifyCode", "password");//2017-8-1 2.0新增
        public static MessageType UPDATE_PERSONAL_INFO = new MessageType("connector.userHandler.updatePersonalInfo", "nickName", "sex");//2017-8-11 2.9新增

        public static MessageType ENTER = new MessageType("connector.entryHandler.enter", "token");
        public static MessageType GET_SERVER_TIME = new MessageType("connector.entryHandler.getServerTime");
        public static MessageType LOG_OUT = new MessageType("connector.entryHandler.logOut");

        public static MessageType GET_OBJECT_INFO = new MessageType("wool.shopHandler.getObjectInfo");
        public static MessageType OPEN_CHEST = new MessageType("wool.shopHandler.openChest", "chestId");
        public static MessageType GET_DAILY_MARKET_LIST = new MessageType("wool.shopHandler.getDailyMarketList");
        public static MessageType GET_DAILY_MARKET_BUY_LOG_LIST = new MessageType("wool.shopHandler.getDailyMarketBuyLogList");
        public static MessageType BUY_FROM_MARKET = new MessageType("wool.shopHandler.buyFromMarket", "objectId");
        public static MessageType CONSUME_OBJECT = new MessageType("wool.shopHandler.consumeObject", "objectId", "count");
        public static MessageType GET_FRAGMENT_MAP = new MessageType("wool.shopHandler.getFragmentOnMap");
        public static MessageType FETCH_FRAGMENT = new MessageType("wool.shopHandler.fetchFragment", "index");
        public static MessageType DECOMPOSE_OBJECT = new MessageType("wool.shopHandler.decomposeObject", "objectId", "count");//2017-8-1 2.0新增
        /// <summary>
        /// GPSSystem sends its longitude, latitude and zone id values in this same order.
        /// </summary>
        public static MessageType GPS = new MessageType("wool.userHandler.gps", "longitude", "latitude", "zoneId");
        public static MessageType RENAME = new MessageType("wool.userHandler.changeNickName", "newNickName");

        /// <summary>
        /// Sits under wool.userHandler and takes an account, unlike the friend routes below, which
        /// use nickName.
        /// </summary>
        public static MessageType GET_MY_FRIENDS = new MessageType("wool.userHandler.getMyFriends", "account");

        public static MessageType GET_USERPASTURE = new MessageType("wool.pastureHandler.getUserPasture");
        /// <summary>
        /// Both offset routes name longitude before latitude, as MOVE_PASTURE also does after its
        /// pastureId.
        /// </summary>
        public static MessageType CREATE_NEW_PASTURE = new MessageType("wool.pastureHandler.createNewPasture", "longitudeOffset", "latitudeOffset");
        public static MessageType GET_PASTUREINFO = new MessageType("wool.pastureHandler.getPastureById", "pastureId");
        /// <summary>
        /// RESCAN_NEARBY_PASTURE below uses this exact list of six names, so the same argument
        /// values fit both routes.
        /// </summary>
        public static MessageType GET_NEARBY_PASTURE = new MessageType("wool.pastureHandler.getNearbyPasture", "longitudeE", "longitudeW", "latitudeN", "latitudeS", "min", "max");
        public static MessageType RESCAN_NEARBY_PASTURE = new MessageType("wool.pastureHandler.rescanNearbyPasture", "longitudeE", "longitudeW", "latitudeN", "latitudeS", "min", "max");
        /// <summary>
        /// Routes that act on one pasture take pastureId first; UPGRADE_BUILDING adds buildingId
        /// after it.
        /// </summary>
        public static MessageType UPGRADE_PASTURE = new MessageType("wool.pastureHandler.upgradePasture", "pastureId");
        public static MessageType UPGRADE_BUILDING = new MessageType("wool.pastureHandler.upgradeBuilding", "pastureId", "buildingId");
        public static MessageType REPAIR_PASTURE = new MessageType("wool.pastureHandler.repairPasture", "pastureId");
        public static MessageType REPAIR_WALL = new MessageType("wool.pastureHandler.repairWall", "pastureId");
        public static MessageType SHEAR_PASTURE = new MessageType("wool.pastureHandler.shear", "pastureId");
        /// <summary>
        /// STEAL_PASTURE and ATTACK both end with objId, and ATTACK and MARK_PASTURE both start
        /// with ownedPastureId followed by targetPastureId.
        /// </summary>
        public static MessageType STEAL_PASTURE = new MessageType("wool.pastureHandler.steal", "pastureId", "objId");
        public static MessageType GET_USERPASTURE_LOG = new MessageType("wool.pastureHandler.getUserPastureLog", "countType", "page");
        public static MessageType MARK_PASTURE = new MessageType("wool.pastureHandler.markPasture", "ownedPastureId", "targetPastureId");
        public static MessageType REMOVE_PASTURE_MARK = new MessageType("wool.pastureHandler.removePastureMark", "pastureId");
        public static MessageType MOVE_PASTURE = new MessageType("wool.pastureHandler.movePasture", "pastureId", "longitudeOffset", "latitudeOffset");
        public static MessageType GET_LAST_RESCAN_TIME = new MessageType("wool.pastureHandler.getLastRescanTime");
        public static MessageType ATTACK = new MessageType("wool.pastureHandler.attack", "ownedPastureId", "targetPastureId", "objId");//2017-8-1 2.0牧场攻击接口修改

        public static MessageType GET_CHECKOUT_STATUS = new MessageType("wool.checkoutHandler.getCheckoutStatus");
        public static MessageType CHECKOUT = new MessageType("wool.checkoutHandler.checkout");

        /// <summary>
        /// Takes the same objectId and count pair as CONSUME_OBJECT and DECOMPOSE_OBJECT.
        /// </summary>
        public static MessageType JUNCTION = new MessageType("wool.shopHandler.junction", "objectId", "count");//2017-8-1 2.0新增合成
        public static MessageType GET_JUNCTION_STATE = new MessageType("wool.shopHandler.getJunctionState");//2017-8-1 2.0新增 获取合成状态

        /// <summary>
        /// The redeem route and its status route both take only currentLevel.
        /// </summary>
        public static MessageType REDEEM = new MessageType("wool.upgradeAwardHandler.redeem", "currentLevel");//2017-8-10 2.9 升级大奖兑换
        public static MessageType GET_REDEEMED_STATU = new MessageType("wool.upgradeAwardHandler.getRedeemedStatu", "currentLevel");//2017-8-10 2.9 获取领取状态

        public static MessageType GET_USER_BUFF = new MessageType("wool.buffHandler.getUserBuff");
        public static MessageType GET_PASTURE_BUFF = new MessageType("wool.buffHandler.getPastureBuff");
        public static MessageType USE_USER_BUFF = new MessageType("wool.buffHandler.useUserBuff", "buffId");
        /// <summary>
        /// The pasture buff needs both buffId and pastureId, in that order, while the user buff
        /// needs only buffId.
        /// </summary>
        public static MessageType USE_PASTURE_BUFF = new MessageType("wool.buffHandler.usePastureBuff", "buffId", "pastureId");

        /// <summary>
        /// Each friend.friendHandler route that takes a value starts with nickName, and only
        /// AGREE_FRIEND adds a second one, agreed.
        /// </summary>
        public static MessageType AGREE_FRIEND = new MessageType("friend.friendHandler.agreeFriend", "nickName", "agreed");
        public static MessageType APPLY_FRIEND = new MessageType("friend.friendHandler.applyFriend", "nickName");
        public static MessageType FIND_FRIEND = new MessageType("friend.friendHandler.find", "nickName");
        public static MessageType DELETE_FRIEND = new MessageType("friend.friendHandler.deleteFriend", "nickName");
        public static MessageType GET_FRIEND_LOG = new MessageType("friend.friendHandler.getFriendLog");

        public static MessageType GET_QUEST_STATUS = new MessageType("wool.questHandler.getQuestStatus");
        public static MessageType QUEST_ISFINISH = new MessageType("wool.questHandler.questIsFinshed", "questId");
        public static MessageType FINISH_QUEST = new MessageType("wool.questHandler.finishQuest", "questId", "progress");

        public static MessageType CHAT_SENDMSG = new MessageType("chat.chatHandler.sendPrivateMessage", "nickName", "message");

        /// <summary>
        /// The four rank routes take no values and differ only by their route string.
        /// </summary>
        public static MessageType RANK_EXP = new MessageType("wool.rankHandler.rankByExp");
        public static MessageType RANK_WOOL = new MessageType("wool.rankHandler.rankByWool");
        public static MessageType RANK_ATTACK = new MessageType("wool.rankHandler.rankByAttack");
        public static MessageType RANK_STEAL = new MessageType("wool.rankHandler.rankBySteal");
    }
}
