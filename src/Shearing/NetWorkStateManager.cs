using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


namespace Shearing
{
    public class NetWorkStateManager
    {

        public static bool IsNetWorkHasError
        {
            get { return isNetWorkHasError; }
            set { isNetWorkHasError = value; }
        }
        private static bool isNetWorkHasError = false;

        private GameObject connectingPage;
        private PomeloConnection m_pomeloConnection;
        private static int connectCount;
        private float firstErrorTime = 0f;  //时间
        private float maxTime = 4f;//最大时间

        public NetWorkStateManager(PomeloConnection connection)
        {
            m_pomeloConnection = connection;
        }

        public void Initial()
        {
            m_pomeloConnection.OnNetWorkDisconnectedWithException += OnNetWorkDisconnectedWithException;
            m_pomeloConnection.OnNetWorkError += OnNetWorkError;
            m_pomeloConnection.InitPomeloClient(ConnectServiceCallback);
        }

        public void Release()
        {
            m_pomeloConnection.OnNetWorkDisconnectedWithException -= OnNetWorkDisconnectedWithException;
            m_pomeloConnection.OnNetWorkError -= OnNetWorkError;
        }

        /// <summary>
        /// Reconnect is deferred to the next loop rather than started from inside the disconnect
        /// event.
        /// </summary>
        private void OnNetWorkDisconnectedWithException()
        {
            TaskHelper.DoTasksInNextLoop(() =>
            {
                m_pomeloConnection.InitPomeloClient(ConnectServiceCallback);
            });
        }

        /// <summary>
        /// Runs once per connect attempt. The connecting page is destroyed one loop later, but the
        /// field is cleared at once so a second callback cannot destroy it again.
        /// </summary>
        private void ConnectServiceCallback(bool isSuccess)
        {
            if (connectingPage != null)
            {
                GameObject page = connectingPage;
                TaskHelper.DoTasksInNextLoop(() =>
                {
                    GameObject.Destroy(page);
                });
                connectingPage = null;
            }

            if (isSuccess)
            {
                GameInfo.Instance().connectSucc = true;
                connectCount = 0;
            }

        }

        private void OnNetWorkError()
        {
            TaskHelper.DoTasksInNextLoop(() =>
            {
                // A connectCount of 0 marks the first error of a run, so firstErrorTime holds when that
                // run began.
                if (connectCount == 0)
                {
                    firstErrorTime = Time.time;
                }

                // Retries go on silently until errors have lasted more than maxTime seconds. For
                // example, with the first error at 10s, an error at 14.5s shows the dialog
                // instead. A connect that succeeds, or confirming the dialog, starts a new run.
                if (Time.time - firstErrorTime > maxTime)
                {
                    CommonPageManager.ShowErrorMessage("请检查网络，确定后重新连接服务器", 1f, (_) =>
                    {
                        m_pomeloConnection.InitPomeloClient(ConnectServiceCallback);
                        connectCount = 0;
                    }, null, null);
                    return;
                }

                m_pomeloConnection.InitPomeloClient(ConnectServiceCallback);
                connectCount++;
            });
        }
    }
}
