using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Shearing.NetWorkSystem
{
// 下面这个是核心代码  
public class SocketConnection
{
    private IPAddress ip;
    private Socket clientSocket;
    private static SocketConnection connection;

    private bool isConnected;

    private List<string> messages = new List<string>();

    /// <summary>
    /// The connect is started asynchronously here, so Send may be called before the link is up.
    /// </summary>
    private SocketConnection()
    {
        ip = IPAddress.Parse(Constant.IP);//IP
        clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPEndPoint point = new IPEndPoint(ip, Constant.port);//端口
        clientSocket.BeginConnect(point, connectCallBack, clientSocket);
    }
    public static SocketConnection Instance()
    {
        if (connection == null)
        {
            connection = new SocketConnection();
        }
        return connection;
    }
    public void Send(string mes)
    {
        // Until connectCallBack sets isConnected, messages are kept in the order they were sent.
        // The lock makes a send during the replay wait for it.
        lock (messages)
        {
            if (!isConnected)
            {
                messages.Add(mes);
                return;
            }
        }
        try
        {
            byte[] data = Encoding.UTF8.GetBytes(mes);
            clientSocket.Send(data);
            Debug.Log("发送成功:" + mes + "恭喜EDg");
        }
        catch (Exception)
        {
            OnClose();
        }
    }

    /// <summary>
    /// A failed connect is logged and leaves the connection unconnected, its messages held.
    /// </summary>
    public void connectCallBack(IAsyncResult iar)
    {
        Socket clientSocket = (Socket)iar.AsyncState;
        try
        {
            clientSocket.EndConnect(iar);
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return;
        }

        // Receiving is armed before the held messages are replayed in their original order.
        Recive();
        lock (messages)
        {
            isConnected = true;
            foreach (var mes in messages)
            {
                Send(mes);
            }
            messages.Clear();
        }

    }

    // 由于程序可能处于未连接状态，所以我们采用异步来接受
    public void Recive()
    {
        // Reads into the shared 4096-byte receiveBuffer. ReceiveMes re-arms this after every read
        // while the link is up; once the server closes it or the socket fails, it stops.
        clientSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, ReceiveMes, clientSocket);
    }

    public void ReceiveMes(IAsyncResult ar)
    {
        try
        {
            Socket client = ar.AsyncState as Socket;//获取客户端
            int length = client.EndReceive(ar);//获取收到数据的长度
            if (length == 0)//服务器关闭了连接
            {
                OnClose();
                return;
            }
            string message = Encoding.UTF8.GetString(receiveBuffer, 0, length);//把收到的数据解析成字符串

            receiveBuffer = new byte[4096];//清空receiveBuffer,因为当前这个方法是异步的，你如果不清空，刚刚收到的数据又保存在receiveBuffer中，所以务必要清空，这很重要。

            Debug.Log("conn接收到的信息：" + message);

            //接收到信息进行逻辑操作
            PomeloMsg msg = JsonUtility.FromJson<PomeloMsg>(message);

            Recive();//这句话必须的，因为BeginReceive是异步的并且只执行一次，所以你需要再次调用，那样才可以做到没接收到数据前后台都不会卡住
        }
        catch (Exception ex)//因为断网等问题就会出现异常,进入catch
        {
            Console.WriteLine(ex.ToString());
            Debug.LogWarning(ex.ToString());
            if (clientSocket.Connected)
                Recive();
        }
    }

    //关闭与服务器连接
    public void OnClose()
    {
        // Does nothing without a socket or once it is no longer connected. Errors from shutdown
        // and close are swallowed.
        if (clientSocket == null)
            return; if (!clientSocket.Connected)
            return;
        try
        {
            clientSocket.Shutdown(SocketShutdown.Both);
            clientSocket.Close();
        }
        catch
        {
        }
    }

    private static byte[] receiveBuffer = new byte[4096];
}
}
