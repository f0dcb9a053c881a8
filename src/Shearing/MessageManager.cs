/*
 * Singleton that sends requests over a PomeloConnection and turns replies and server pushes into
 * MessageHandler objects, queued under m_lockObj, so the callbacks that fill the queue never run
 * game code directly. Update, called each frame by GameManager, runs the queued handlers in
 * arrival order and then empties the queue, which puts every reply and push callback on the frame
 * loop. Replies coded CONNECTION_FAILED or SESSION_MISSING take a relogin path instead of reaching
 * the caller's callback. Listener callbacks are kept per event name, and the connection is told to
 * listen to a name only the first time that name is registered.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using System.Threading;

namespace Shearing
{
    public class MessageManager : IGameSystem
    {
        /// <summary>
        /// One queued callback: either a request reply carrying a code and a result list, or a push
        /// carrying one object for one listener. HandleMessage picks the path by code.
        /// </summary>
        public class MessageHandler
        {
            //解析对应的信息
            private List<JsonObject> m_results;
            private JsonObject m_result;
            private int m_code;
            //处理过返回给消息的object对象
            private Action<int, List<JsonObject>> m_messageAction;
            private Action<JsonObject> m_listenerAction;

            //消息连接丢失
            /// <summary>
            /// Shared by all handlers and cleared after each Update's batch, so replies that lose
            /// the connection in the same frame start one relogin between them.
            /// </summary>
            public static List<int> reloginCodes = new List<int>();
            /// <summary>
            /// Set true after a relogin succeeds; nothing in this code sets it back to false.
            /// </summary>
            public static bool reconnection = false;
            //用于处理消息通信后返回的jsonobject结果
            public MessageHandler(int code, List<JsonObject> results, Action<int, List<JsonObject>> messageAction)
            {
                m_code = code;
                m_results = results;
                m_messageAction = messageAction;
            }

            //用于处理监听返回的jsonobject结果
            public MessageHandler(JsonObject result, Action<JsonObject> listenerAction)
            {
                // -1 marks a push and sends HandleMessage to the listener branch; it is the same
                // value as ResultCode.INVALID_CODE.
                m_code = -1;
                m_result = result;
                m_listenerAction = listenerAction;
            }


            public void HandleMessage()
            {
                if (m_code == -1)
                {
                    m_listenerAction(m_result);
                }
                else if (m_code == ResultCode.CONNECTION_FAILED || m_code == ResultCode.SESSION_MISSING)
                {
                    // A second reply with the same code in one batch is skipped. The two codes are
                    // tracked separately, so a 2 and a 700 in the same batch each start their own
                    // relogin.
                    if (!reloginCodes.Contains(m_code))
                    {
                        // With no sid a signed-in client resets its session and goes back to the
                        // login scene (the 700 of its own logout then finds it signed out);
                        // otherwise it logs in again with the sid.
                        if (string.IsNullOrEmpty(GameInfo.Instance().uc_sid))
                        {
                            if (GameInfo.Instance().HasLogined())
                            {
                                SceneStateManager.SetNextSceneStateAsync(new LoginSceneState());
                                GameInfo.Instance().LogOut();
                            }
                        }
                        else
                        {
                            GameInfo.Instance().Login_UC(code =>
                            {
                                if (code == ResultCode.SUCCESS)
                                {
                                    reconnection = true;
                                    UnityEngine.Debug.Log("断线重连成功");
                                }
                            });
                        }
                        reloginCodes.Add(m_code);
                    }
                }
                else
                {
                    // Every other code, including failures such as 500 or RECEIVE_FAILED, reaches
                    // the sender's callback with the parsed results; the two relogin codes never
                    // do.
                    m_messageAction(m_code, m_results);
                }

            }
        }

        //本地连接
        private PomeloConnection m_pomeloConnection;
        private NetWorkStateManager m_netWorkStateManager;
        /// <summary>
        /// Filled by connection callbacks and test threads and drained by Update; each add and each
        /// drain holds m_lockObj.
        /// </summary>
        private List<MessageHandler> m_messageHandlers;
        private static MessageManager m_instance;

        /// <summary>
        /// Also guards m_messageListeners. C# locks are re-entrant, so a handler run inside Update
        /// may call RegisterListener on the same thread.
        /// </summary>
        private object m_lockObj = new object();
        #region 析构与构造函数

        private MessageManager()
        {
            m_pomeloConnection = new PomeloConnection();
            m_netWorkStateManager = new NetWorkStateManager(m_pomeloConnection);
            m_messageHandlers = new List<MessageHandler>();
        }
        public static MessageManager Instance()
        {
            if (m_instance == null)
                m_instance = new MessageManager();

            return m_instance;
        }
        #endregion
        public override void Initial()
        {
            m_netWorkStateManager.Initial();
        }

        public override void Update()
        {
            // Handlers run while the lock is held, so a reply or push that arrives during the
            // batch waits for the lock and lands in the next frame's batch.
            lock (m_lockObj)
            {
                if (m_messageHandlers.Count != 0)
                {
                    foreach (MessageHandler messageHandler in m_messageHandlers)
                    {
                        messageHandler.HandleMessage();
                    }
                    m_messageHandlers.Clear();
                    // Clearing here limits the relogin check to one batch, so a failure in the
                    // next frame can start another relogin.
                    MessageHandler.reloginCodes.Clear();
                }
            }
        }
        public override void Release()
        {
            // The singleton is cleared only when it is this instance, which lets the next Instance
            // call build a fresh manager with a new connection.
            if (m_instance == this)
                m_instance = null;
            // The state manager is released before the connection it was built on is disposed.
            m_netWorkStateManager.Release();
            //关闭当前的连接
            m_pomeloConnection.Dispose();
        }

        #region 向服务器发送消息
        #region 第一种参数
        /// <summary>
        /// messageType是请求路由
        /// </summary>
        /// <param name="messageType"></param>
        public void SendMessage(MessageType messageType, Action<int, List<JsonObject>> onResult, params string[] args)
        {
            // Errors from building or sending a message are logged, and onResult gets
            // RECEIVE_FAILED in the next loop, as no reply will come.
            try
            {
                PomeloMsg pomeloMessage = new PomeloMsg(messageType, args);
                Send(pomeloMessage, onResult);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                TaskHelper.DoTasksInNextLoop(() => onResult(ResultCode.RECEIVE_FAILED, new List<JsonObject>()));
            }

        }
        #endregion
        #region 第二种参数
        public void SendMessage(MessageType messageType, Action<int, List<JsonObject>> onResult, List<string> argList)
        {
            // Differs from the params overload only in the argument container handed to PomeloMsg.
            try
            {
                PomeloMsg pomeloMessage = new PomeloMsg(messageType, argList);
                Send(pomeloMessage, onResult);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                TaskHelper.DoTasksInNextLoop(() => onResult(ResultCode.RECEIVE_FAILED, new List<JsonObject>()));
            }
        }
        #endregion
        #region 测试专用，不连接服务端，返回指定结果
        /// <summary>
        /// 仅用于客户端测试，不会真正连接服务端，testResult是指定返回结果
        /// </summary>
        /// <param name="testCode"></param>
        /// <param name="testResult"></param>
        public void SendMessageForTest(MessageType messageType, int testCode, List<JsonObject> testResult, Action<int, List<JsonObject>> onResult, params string[] args)
        {
            // Unlike SendMessage, an exception from building the message propagates to the caller.
            PomeloMsg pomeloMessage = new PomeloMsg(messageType, args);

            // A new thread waits 50 ms and then queues the given code and results, so onResult
            // runs on the first Update after that, through HandleMessage. A testCode of 2 or 700
            // therefore takes the relogin path instead of reaching onResult.
            Thread procThread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(50);

                lock (m_lockObj)
                {
                    
                    m_messageHandlers.Add(new MessageHandler(testCode, testResult, onResult));
                }
            }));
            procThread.Start();
        }

        /// <summary>
        /// 仅用于客户端测试，不会真正连接服务端，testResult是指定返回结果
        /// </summary>
        /// <param name="testCode"></param>
        /// <param name="testResult"></param>
        public void SendMessageForTest(MessageType messageType, int testCode, List<JsonObject> testResult, Action<int, List<JsonObject>> onResult, List<string> argList)
        {
            PomeloMsg pomeloMessage = new PomeloMsg(messageType, argList);

            // Same delayed queueing as the params overload.
            Thread procThread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(50);

                lock (m_lockObj)
                {
                    m_messageHandlers.Add(new MessageHandler(testCode, testResult, onResult));
                }
            }));
            procThread.Start();
        }
        #endregion

        #region 发送消息
        private void Send(PomeloMsg message, Action<int, List<JsonObject>> onResult)
        {
            // The reply callback only parses and queues the reply; the sender's onResult waits for
            // Update.
            m_pomeloConnection.Send(message, reply =>
            {
                // Convert.ToInt32 accepts whatever numeric type the parser produced, so 200 stored
                // as a long or as a double both give 200.
                int code = Convert.ToInt32(reply["code"]);
                List<JsonObject> results = new List<JsonObject>();
                //数据处理
                if (reply.ContainsKey("result") && reply["result"] != null)
                {
                    // Types are compared exactly, not by inheritance, so the JsonArray branch and
                    // the plain List<object> branch each take only their own type. For example, a
                    // result holding two objects in a JsonArray gives a results list of two items.
                    if (reply["result"].GetType() == typeof(JsonObject))
                    {
                        results.Add((JsonObject)reply["result"]);
                    }
                    else if (reply["result"].GetType() == typeof(JsonArray))
                    {
                        JsonArray array = (JsonArray)reply["result"];
                        foreach (object item in array)
                        {
                            // Each element is cast, so an element that is not a JsonObject, such
                            // as a number, throws inside this callback before anything is queued.
                            results.Add((JsonObject)item);
                        }
                    }
                    else if (reply["result"].GetType() == typeof(List<object>))
                    {
                        List<object> array = (List<object>)reply["result"];
                        foreach (object item in array)
                        {
                            results.Add((JsonObject)item);
                        }
                    }
                    else
                    {
                        // An unknown result type is only logged; the caller still gets the code
                        // with an empty list.
                        UnityEngine.Debug.Log(reply["result"].GetType());
                        UnityEngine.Debug.LogError("返回消息无法解析! :" + reply["result"].ToString());
                    }
                }
                lock (m_lockObj)
                {
                    m_messageHandlers.Add(new MessageHandler(code, results, onResult));
                }
            });
        }
        #endregion
        #endregion

        #region 处理服务器监听消息推送
        Dictionary<string, List<Action<JsonObject>>> m_messageListeners = new Dictionary<string, List<Action<JsonObject>>>();

        /// <summary>
        /// 注册监听方法
        /// <para>参数1(eventName)：监听消息路由</para>
        /// <para>参数2(onResult)：监听消息返回值处理方法 传入参数是服务器返回</para>
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="onResult"></param>
        public void RegisterListener(string eventName, Action<JsonObject> onResult)
        {
            // The server is listened to only once per event name, and more handlers share that one
            // subscription. The lock keeps pushes on the network thread from reading meanwhile.
            lock (m_lockObj)
            {
                if (!m_messageListeners.ContainsKey(eventName))
                {
                    Listen(eventName);

                    m_messageListeners.Add(eventName, new List<Action<JsonObject>>());
                }
                // The same delegate registered twice is kept twice and runs twice per push.
                m_messageListeners[eventName].Add(onResult);
            }
        }

        /// <summary>
        /// 注销监听（取消处理方法）
        /// <para>参数1(eventName)：监听消息路由</para>
        /// <para>参数2(onResult)：监听消息返回值处理方法 传入参数是服务器返回</para>
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="onResult"></param>
        public void UnRegisterListener(string eventName, Action<JsonObject> onResult)
        {
            lock (m_lockObj)
            {
                // List.Remove drops only the first matching entry. The event name and its server
                // subscription stay even when the list is left empty, so registering again later
                // does not call Listen a second time.
                if (m_messageListeners.ContainsKey(eventName) && m_messageListeners[eventName].Contains(onResult))
                {
                    m_messageListeners[eventName].Remove(onResult);
                }
            }
        }

        #region 服务器监听消息

        private void Listen(string eventName)
        {
            m_pomeloConnection.Listen(eventName, push =>
            {
                UnityEngine.Debug.Log("收到服务器的推送消息：" + push.ToString());
                // The listener dictionary is read on the network thread under the same lock that
                // guards its changes on the main thread.
                lock (m_lockObj)
                {
                    if (m_messageListeners.ContainsKey(eventName))
                    {
                        try
                        {
                            // The push is turned into a string and parsed again into a JsonObject.
                            // One that does not parse to an object is logged and dropped for all
                            // its listeners.
                            JsonObject result = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(push.ToString());
                            // One handler is queued for each listener present at this moment, so a
                            // listener removed before the next Update still gets this push, and
                            // one added after it does not.
                            foreach (Action<JsonObject> action in m_messageListeners[eventName])
                            {
                                m_messageHandlers.Add(new MessageHandler(result, action));
                            }
                        }
                        catch (Exception)
                        {
                            UnityEngine.Debug.Log("监听内容解析出错：" + push.ToString());
                        }
                    }
                }
            });
        }
        #endregion

        #endregion
    }
}
