/*
 * Holds one client connection that reaches the game server in two steps: it connects to the gate
 * at Constant.IP and Constant.port, asks gate.gateHandler.queryEntry for a host and port, closes
 * that link and connects again to the returned entry. Send queues requests until that second
 * handshake completes, then the queue is flushed and later requests go straight out. m_connectLock
 * keeps a second connect from starting while one is running, and m_ready marks when requests can
 * go out; each handled network state change clears both. Exceptional disconnects and errors are
 * passed on through the two events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pomelo.DotNetClient;
using SimpleJson;

namespace Shearing
{
    public class PomeloConnection
    {
        private static PomeloConnection m_instance;

        private PomeloClient m_pclient;
        private JsonObject m_user;

        /// <summary>
        /// Requests made before the connection is ready, in arrival order; the list itself is the
        /// lock that Send and the flush in LoginToServer share.
        /// </summary>
        private List<KeyValuePair<PomeloMsg, Action<JsonObject>>> m_waitingMessages = new List<KeyValuePair<PomeloMsg, Action<JsonObject>>>();
        private bool m_ready;

        private static object m_lockObj = new object();
        /// <summary>
        /// Static, so it is shared by every PomeloConnection and records whether one exists, not
        /// which one.
        /// </summary>
        private static bool m_hasCreated = false;

        public event Action OnNetWorkDisconnectedWithException = () => { };
        public event Action OnNetWorkError = () => { };
        public static PomeloConnection instance;

        /// <summary>
        /// A second connection is refused while one exists (instance stays on that one); after
        /// Dispose a new one may be built.
        /// </summary>
        public PomeloConnection()
        {           
            if (m_hasCreated)
            {
                Debug.LogError("PomeloConnection不能重复创建!");
                return;
            }
        
            instance = this;
            m_pclient = new PomeloClient();
            m_pclient.NetWorkStateChangedEvent += OnNetWorkStateChanged;
            m_hasCreated = true;
        }

        /// <summary>
        /// Works on the connection held in the static instance, which need not be this object.
        /// </summary>
        public void interrupt()
        {
            //关掉网络
            PomeloConnection.instance.m_pclient.disconnectInitialtively();
        }


        public void ActiveConnection()
        {
            //打开网络      
            PomeloConnection.instance.InitPomeloClient(TestReconnect);
        }

        public void TestReconnect(bool isSuccess)
        {
            if (isSuccess)
            {
                Debug.Log("连接服务器成功");
            }
            else
            {
                Debug.Log("连接服务器失败");
            }
        }

        /// <summary>
        /// Set when InitPomeloClient starts and cleared on each failure path, on success, and in
        /// OnNetWorkStateChanged.
        /// </summary>
        private bool m_connectLock;

        public void InitPomeloClient( Action<bool> onResult)
        {
            // A call made while a connect runs fails at once through onResult(false) and leaves
            // the running connect untouched.
            if (m_connectLock)
            {
                Debug.LogError("错误！！上一次连接还没完成，不应该开始下一次连接，请检查此处！！");
                onResult(false);
                return;
            }

            m_connectLock = true;
        
            m_pclient.initClient(Constant.IP, Constant.port, () =>
            {
                var handshakeSent = m_pclient.connect(m_user, (handshake) =>
                {
                    JsonObject msg = new JsonObject();
                    m_pclient.request("gate.gateHandler.queryEntry", msg, (data) =>
                    {
                        // Only a success code moves on; the gate link is closed first because the
                        // same client object is then reused for the entry server.
                        if (Convert.ToInt32(data["code"]) == ResultCode.SUCCESS)
                        {
                            m_pclient.disconnectInitialtively();
                            // A result that is not a JsonObject, or that lacks host or port,
                            // throws here before the second connect starts, so the lock is
                            // released and the caller is told of the failure.
                            try
                            {
                                JsonObject entry = (JsonObject)data["result"];
                                LoginToServer(entry, onResult);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                                m_connectLock = false;
                                onResult(false);
                            }
                        }
                        else
                        {
                            m_connectLock = false;
                            onResult(false);
                        }
                    });
                });
                // When connect reports that the handshake was not sent, the lock is freed and the
                // caller is told of the failure here.
                if (!handshakeSent)
                {
                    m_connectLock = false;
                    onResult(false);
                }
            });
        }

        private void LoginToServer(JsonObject entry, Action<bool> onResult)
        {
            var host = entry["host"].ToString();
            int port = Convert.ToInt32(entry["port"]);

            m_pclient.initClient(host, port, () =>
            {
                var handshakeSent = m_pclient.connect(m_user, (handshake) =>
               {
                   // Ready must be set before the flush so that Send sends instead of adding to
                   // the list being enumerated. The lock is cleared before onResult, so the
                   // callback may start another connect. Holding the queue meanwhile makes a Send
                   // from another thread wait until the queued requests are sent.
                   lock (m_waitingMessages)
                   {
                       m_ready = true;
                       m_connectLock = false;
                       onResult(true);

                       foreach (var msg in m_waitingMessages)
                       {
                           Send(msg.Key, msg.Value);
                       }
                       m_waitingMessages.Clear();
                   }

               });
                if (!handshakeSent)
                {
                    m_connectLock = false;
                    onResult(false);
                }
            });
        }

        /// <summary>
        /// Every state handled here clears both flags, so queued requests wait again and a new
        /// connect is allowed; only DISCONNECTED_WITH_EXCEPTION and ERROR notify listeners.
        /// </summary>
        private void OnNetWorkStateChanged(NetWorkState state)
        {
            if (state == NetWorkState.DISCONNECTED_WITH_EXCEPTION)
            {
                m_connectLock = false;
                m_ready = false;
                OnNetWorkDisconnectedWithException();
            }
            else if (state == NetWorkState.DISCONNECTED)
            {
                m_connectLock = false;
                m_ready = false;
            }
            else if (state == NetWorkState.ERROR)
            {
                m_connectLock = false;
                m_ready = false;
                OnNetWorkError();
            }
            else if (state == NetWorkState.TIMEOUT)
            {
                m_ready = false;
                m_connectLock = false;
            }else if(state == default(NetWorkState))
            {
                m_ready = false;
                m_connectLock = false;
            }
        }

        public void Send(PomeloMsg message, Action<JsonObject> onResult)
        {
            lock (m_waitingMessages)
            {
                if (m_ready)
                {
                    m_pclient.request(message.GetMethodName(), message.GetParams(), (obj) =>
                    {
                        onResult(obj);
                    });
                }
                else
                {
                    // Queued requests are flushed in the order they were sent, each one once,
                    // even when the same PomeloMsg is queued twice.
                    m_waitingMessages.Add(new KeyValuePair<PomeloMsg, Action<JsonObject>>(message, onResult));
                }
            }
        }

        public void Listen(string eventName, Action<JsonObject> onResult)
        {
            // Unlike Send, the handler is registered at once, whether or not the connection is
            // ready.
            m_pclient.on(eventName, (obj) => { onResult(obj); });
        }

        public void Dispose()
        {
            // Queued requests are dropped without their callbacks being called, and both events go
            // back to no-op handlers, detaching every subscriber.
            m_waitingMessages.Clear();
            m_pclient.NetWorkStateChangedEvent -= OnNetWorkStateChanged;

            OnNetWorkDisconnectedWithException = () => { };
            OnNetWorkError = () => { };

            m_pclient.Dispose();
            // Clearing the static flag lets a new PomeloConnection be built; instance still points
            // here until then.
            m_hasCreated = false;
        }
    }
}
