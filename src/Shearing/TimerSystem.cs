/*
 * Keeps a clock offset from the server so callers can read time aligned to the server. Initial
 * starts a coroutine that sends a time request every ten seconds. The reply callback sets the
 * offset from the server time and an estimated one-way delay. Until a reply succeeds, GetSyncTime
 * returns local time, because offset starts at zero.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

namespace Shearing
{
    public class TimerSystem : IGameSystem
    {

        private static TimerSystem _instance;
        private TimeSpan offset = new TimeSpan();//时间差

        public static TimerSystem Instance()
        {
            if (_instance == null)
            {
                _instance = new TimerSystem();
            }

            return _instance;
        }

        public DateTime GetSyncTime()
        {
            return DateTime.Now + offset;
        }

        /// <summary>
        /// 校准服务器时间
        /// </summary>
        private void GetOffset()
        {
            DateTime currentTime = DateTime.Now;
            MessageManager.Instance().SendMessage(MessageType.GET_SERVER_TIME, (code, list) =>
            {
                if (code == ResultCode.SUCCESS)
                {
                    DateTime serverTime = Convert.ToDateTime(list[0]["time"]);
                    // This assumes the server stamped its time halfway through the round trip.
                    // Example: sent at 12:00:00.000, reply at 12:00:00.200, server says
                    // 12:00:00.500. The midpoint is 12:00:00.100, so the offset is +400 ms.
                    offset = serverTime - (currentTime + new TimeSpan(0,0,0,0,(int)(DateTime.Now - currentTime).TotalMilliseconds/2));
                }
                else if (code == ResultCode.FAILED)
                {
                    Debug.Log("请求失败");
                }
            });
        }

        /// <summary>
        /// 去服务器获取时间
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator GetServerTimer(int intervalSeconds)
        {
            while (true)
            {
                // Each pass sends a fresh request without waiting for the previous reply.
                GetOffset();
                // Asks for a new offset every intervalSeconds for as long as the coroutine
                // runs.
                yield return new WaitForSeconds(intervalSeconds);
            }
        }

        public override void Initial()
        {
            TaskHelper.StartCoroutine(GetServerTimer(10));
        }

        public override void Update()
        {

        }

        public override void Release()
        {
        }
    }
}
