/*
 * Integer result codes shared by server replies and by MessageManager, which itself reports
 * RECEIVE_FAILED when a send fails and treats CONNECTION_FAILED and SESSION_MISSING as a lost
 * session. The private constructor keeps the class to constants only.
 */
using UnityEngine;

namespace Shearing
{
    public class ResultCode
    {
        /// <summary>
        /// -1 also marks a push inside MessageManager's handlers.
        /// </summary>
        public const int INVALID_CODE = -1;
        public const int SUCCESS = 200;
        public const int FAILED = 500;
        /// <summary>
        /// 900 is also STEAL_FAILED_DOG, so a check for either code matches both, and a switch
        /// cannot list both as cases.
        /// </summary>
        public const int DESTROY_FAILED_SHILED = 900;      //破坏失败系统提示
        public const int STEAL_FAILED = 2001;               // 偷取失败
        public const int STEAL_FAILED_NULL = 2002;          // 偷取野地下崽空魔法反馈
        public const int STEAL_FAILED_DOG = 900;            // 有牧羊犬存在
        public const int ITEM_MAKEING = 3001;               // 制作中

        public const int CONNECTION_FAILED = 2;  //连接失败
        public const int RECEIVE_FAILED = 3;     //接受失败
        public const int RECEIVE_TIMEOUT = 4;     //接受超时

        public const int NO_USER = 101; //账号错误
        public const int WRONG_PSWD = 102; //密码错误
        public const int EXSISTED_USER = 103; //用户已存在
        public const int DONT_EXSIST = 104; //不存在

        public const int FIND_NEW_ZONE = 201;

        public const int SESSION_MISSING = 700;
        public const int DATA_ERROR = 800;

        private ResultCode() { }

    }
}
