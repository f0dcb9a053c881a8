/*
 * Named constant for a Java method that AndroidHelper calls on the current Android activity; the
 * private constructor keeps SHOW_MESSAGE the only instance.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 安卓工具类调用方法
    /// </summary>
    public class AndroidFunction
    {
        private AndroidFunction(string functionName)
        {
            this.functionName = functionName;
        }
        public static AndroidFunction SHOW_MESSAGE = new AndroidFunction("ShowAndroidMessage");
        public string functionName { get; private set; }
    }
}
