/*
 * Handles LAN room discovery over UDP. A send thread broadcasts a fixed prefix plus the room name
 * to port 4444 every half second. A receive thread listens on 4444, reports each new sender IP
 * once to RoomPanel.ServerInfo and passes every message to an optional callback. Each thread
 * starts only while its enable flag is false and leaves its loop once it sees the flag cleared,
 * and the stop methods also close the socket or abort the thread. mb_SendSignal sends a single
 * datagram to port 1128.
 */
using UnityEngine;

using System.Net;
using System.Net.Sockets;
using System;
using System.Threading;
using System.Text;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;





public class SendReceive : MonoBehaviour
{
    public static SendReceive instance;

    public delegate void GarviNo_UdpDataCome(string sValue);

    private GarviNo_UdpDataCome m_UdpDataCome;

    private string m_RecMsg;
    private Thread Send, Rec;

    //广播数据
    public bool m_RecvEnable { get; set; }
    public bool m_SendEnable { get; set; }
    public string m_SendMsg { get; set; }

    UdpClient clientRec;

    private void Awake()
    {
        instance = this;
        // This prefix goes in front of every broadcast, and receivers strip it from each datagram
        // so that what remains is the host name.
        m_SendMsg = "ha!~#Z$ZR";
        m_SendEnable = false;
        m_RecvEnable = false;
    }

    /// <summary>
    /// Only clears both flags. Running threads notice this at their next loop check, and no socket
    /// is closed here.
    /// </summary>
    public void GarviNo_UdpBroadcast()
    {
        m_RecvEnable = false;
        m_SendEnable = false;
    }

    public void mb_SetUdpDataCome(GarviNo_UdpDataCome aUdpDataCome)
    {
        m_UdpDataCome = aUdpDataCome;
    }




    #region 开启发送线程
    public void mb_StartSendUdpData()
    {
        if (!m_SendEnable)
        {
            m_SendEnable = true;
            Send = new Thread(mb_SenThread);
            Send.Start();
        }
    }

    public void mb_StopSendUdpData()
    {
        m_SendEnable = false;
        if (Send != null)
            Send.Abort();
    }
    #endregion



    #region 开启接收线程
    public void mb_StartRecvUdpData()
    {
        if (!m_RecvEnable)
        {
            MyNetwork.instance.ShowMsg("startReceive");
            m_RecvEnable = true;
            Rec = new Thread(mb_RecThread);
            Rec.Start();
        }
    }

    public void mb_StopRecvUdpData()
    {
        m_RecvEnable = false;
        //这种异步情况下可能引发异常
        if (clientRec != null)
        {
            // The receive loop checks m_RecvEnable only after a datagram arrives, so closing the
            // socket is what ends a pending Receive.
            clientRec.Close();
        }

        if (Rec != null)
        {
            Rec.Abort();
        }

    }
    #endregion

    #region 发送函数
    void mb_SenThread()
    {
        //端口号设置为0，表示随机分配端口
        UdpClient udpSend = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        IPEndPoint iep = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 4444);
        // The room name is read once here, so a name edited after broadcasting starts is not sent
        // until the thread is restarted.
        byte[] dgram = Encoding.UTF8.GetBytes(m_SendMsg + MenuPanel.instance.roomPanel.nameInput.text);

        // Closed in finally, since mb_StopSendUdpData aborts the thread mostly while it sleeps.
        try
        {
            while (true)
            {
                udpSend.Send(dgram, dgram.Length, iep);
                Thread.Sleep(500);

                if (!m_SendEnable)
                {
                    break;
                }
            }
        }
        finally
        {
            udpSend.Close();
        }
    }

    void mb_RecThread()
    {
        clientRec = new UdpClient(new IPEndPoint(IPAddress.Any, 4444));
        IPEndPoint remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            // Blocks until a datagram arrives and overwrites remoteIPEndPoint with the sender's
            // address.
            byte[] buf = clientRec.Receive(ref remoteIPEndPoint);
            IPAddress ip = remoteIPEndPoint.Address;
            string msg = Encoding.UTF8.GetString(buf);
            // The first datagram from an IP fixes its room name. Later ones still reach
            // m_UdpDataCome. The main thread clears the list under the same lock.
            lock (MyNetwork.instance.IPserverList)
            {
                if (!MyNetwork.instance.IPserverList.Contains(ip.ToString()))
                {
                    MyNetwork.instance.IPserverList.Add(ip.ToString());
                    MenuPanel.instance.roomPanel.ServerInfo(remoteIPEndPoint.Address.ToString(), msg.Replace(m_SendMsg,string.Empty));
                    MyNetwork.instance.ShowMsg("ReciviceIP:" + ip.ToString());
                }
            }

            if (m_UdpDataCome != null)
            {
                m_UdpDataCome(msg);
            }

            if (!m_RecvEnable)
            {
                clientRec.Close();
                break;
            }
        }
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="ip"></param>
    public void mb_SendSignal(string msg, string ip = "255.255.255.255")
    {
        UdpClient udpSend = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        // Unlike the discovery loop, this one-off send goes to port 1128 and, by default, to the
        // broadcast address.
        IPEndPoint iep = new IPEndPoint(IPAddress.Parse(ip), 1128);
        byte[] dgram = Encoding.UTF8.GetBytes(msg);
        try
        {
            udpSend.Send(dgram, dgram.Length, iep);
        }
        finally
        {
            udpSend.Close();
        }
    }
    #endregion
    /// <summary>
    /// Both threads are stopped on quit so neither keeps its socket open.
    /// </summary>
    void OnApplicationQuit()
    {
        mb_StopRecvUdpData();
        mb_StopSendUdpData();
    }
}
