/*
 * Links Unity and the Android activity in both directions. ShowMessage calls a Java method by name
 * on UnityPlayer's current activity, and the two private receiver methods pass incoming strings on
 * to static events. Because the events are static, subscribers can listen without holding a
 * reference to the component instance.
 */
using System;
using UnityEngine;

namespace Shearing
{
    public class AndroidHelper : MonoBehaviour
    {
        //相应安卓后台消息回调
        public static event Action<string> OnReciveAnddroidMessage;

        /// <summary>
        /// 相应安卓后台经纬度回调
        /// </summary>
        public static event Action<string> OnLocationResult;
        /// <summary>
        /// 安卓后台显示Android消息
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="seconds">显示秒数</param>
        public static void ShowMessage(string message, float seconds)
        {
            CallAndroid(AndroidFunction.SHOW_MESSAGE, message, seconds);
        }

        /// <summary>
        /// 调用安卓
        /// </summary>
        static void CallAndroid(AndroidFunction function, params object[] objs)
        {
            Debug.LogWarning("调用安卓方法：" + function.functionName);
            // The using blocks release the Java class and activity references after the single
            // call; objs becomes the Java method's argument list, here the message text and the
            // seconds.
            using (AndroidJavaClass jcPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject jo = jcPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call(function.functionName, objs);
            }
        }

        /// <summary>
        /// Unity接收安卓消息
        /// </summary>
        private void ReciveAndroidMessage(string message)
        {
            // These private receivers have no C# caller here. Unity's message dispatch finds
            // methods by name, so a sender has to match the method names and their single string
            // parameter.
            Debug.LogWarning("成功接收Android消息：" + message);
            if (OnReciveAnddroidMessage != null)
                OnReciveAnddroidMessage(message);
        }

        private void ReciveLonLat(string lonlat)
        {
            Debug.Log("Unity 成功接收地理位置信息：" + lonlat);
            // The null check skips raising the event when nothing has subscribed; the string is
            // passed on as received, without parsing.
            if (OnLocationResult != null)
                OnLocationResult(lonlat);
        }
    }

}
