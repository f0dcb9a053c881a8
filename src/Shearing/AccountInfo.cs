/*
 * Plain holder for the account name and password that AccountRecorder serializes to JSON.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 用户账号信息
    /// </summary>
    public class AccountInfo
    {
        public string account { get; set; }
        public string password { get; set; }
    }
}
