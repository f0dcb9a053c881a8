/*
 * Builds a named message whose parameters are a JSON object keyed by the names its MessageType
 * lists. The first constructor pairs names with arguments by position. The second puts a whole
 * list under the type's single name. Both throw on a count mismatch.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

namespace Shearing
{
    public class PomeloMsg
    {
        private string methodName;
        private JsonObject param;

        public PomeloMsg(MessageType type, params string[] args)
        {
            methodName = type.GetMessageType();
            string[] paramNames = type.GetParams();
            // Example: a type with two parameter names and three args throws before any parameter
            // is added.
            if (paramNames.Length != args.Length)
            {
                throw new Exception("消息参数解析异常,请检查该消息类型的参数数量和传入的参数数量是否一致: "+ type.GetMessageType());
            }
            param = new JsonObject();
            for (var i = 0; i < paramNames.Length; i++)
            {
                param.Add(paramNames[i], args[i]);
            }
        }

        public PomeloMsg(MessageType type, List<string> argList)
        {
            methodName = type.GetMessageType();
            string[] paramNames = type.GetParams();
            if (paramNames.Length != 1)
            {
                throw new Exception("消息参数解析异常,请检查该消息类型的参数数量和传入的参数数量是否一致: " + type.GetMessageType());
            }

            param = new JsonObject();
            param.Add(paramNames[0], argList);
        }

        public string GetMethodName()
        {
            return methodName;
        }

        public JsonObject GetParams()
        {
            return param;
        }

        public override string ToString()
        {
            // The method name is followed directly by the parameter object's text, with no
            // separator.
            return methodName + param;
        }
    }
}
