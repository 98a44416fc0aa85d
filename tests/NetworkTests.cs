/*
 * Plays the other side of a LAN battle and of the UDP calls, using UNet's NetworkClient and
 * NetworkServer and raw datagrams, while the Play harness drives the game's own screens. Each test
 * first checks that it runs in an isolated network namespace, because room creation and discovery
 * broadcast. Send puts one UTF-8 datagram on the wire, and Say sends a message through a connected
 * client.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// LAN battle and the UDP calls, the other player played by the test.
public class NetworkTests
{
    /// <summary>
    /// One message id shared by Say and by the handler registered on the test's client, so both
    /// directions of the exchange use the same type.
    /// </summary>
    const short UserMsg = 64;
    const string Room = "Canvas/roomPanel";

    // Creating a room broadcasts to 255.255.255.255: only inside a namespace of our own.
    static void RequireOwnNetworkNamespace()
    {
        // Passes only when every interface is loopback. On a machine with a real network the test
        // fails here with this message instead of broadcasting.
        Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback),
            "network tests broadcast: run them with the README's test command, inside a network namespace of their own");
    }

    static void Send(string text, int port, string address = "255.255.255.255")
    {
        using (var udp = new UdpClient())
        {
            udp.EnableBroadcast = true;
            byte[] data = Encoding.UTF8.GetBytes(text);
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(address), port));
        }
    }

    static void Say(NetworkClient client, string text)
    {
        Assert.True(client.Send(UserMsg, new UserMsg { message = text }));
    }

    [Fact]
    public void BattleAgainstAJoiningPlayerEndsInWinAndTheMenuClosesTheNetwork()
    {
        RequireOwnNetworkNamespace();
        using (var play = Play.Returning())
        {
            play.RealTime = true;
            play.Click("Canvas/menuPanel/battleBtn/forwardImage");
            Assert.Equal("Name:", play.Text(Room + "/nameText"));
            Assert.Equal(SystemInfo.deviceName, play.Get<UnityEngine.UI.InputField>(Room + "/nameInput").text);
            Host.Type(Room + "/nameInput", "Ann");
            play.Click(Room + "/createRoomBtn");
            Assert.True(play.Active(Room + "/waiting"));
            Assert.False(play.Active(Room + "/createRoomBtn"));
            Assert.True(NetworkServer.active);
            Assert.Equal(2, NetworkServer.connections.Count);
            Assert.Equal("Ann", PlayerPrefs.GetString("hostName"));

            var other = new NetworkClient();
            var heard = new System.Collections.Generic.List<string>();
            other.RegisterHandler(UserMsg, msg => heard.Add(msg.ReadMessage<UserMsg>().message));
            other.Connect("127.0.0.1", 7777);
            // One real-time frame has to be enough for the connect and the first two messages,
            // because heard[0] and heard[1] rely on that order.
            play.Frames(1);
            Assert.Equal(3, NetworkServer.connections.Count);
            Assert.Equal("GameStart", heard[0]);
            Assert.Contains(",8", heard[1]);
            Assert.Equal(MenuPanel.Mode.Battle, MenuPanel.instance.mode);
            Assert.False(play.Active(Room));
            Assert.True(play.Active("Canvas/gamePanel"));
            Assert.True(play.Get<Transform>("Canvas/gamePanel/sliderLeft").localScale.y < 1);

            Say(other, "5,8");
            play.TapLane("Middle");
            Assert.Contains("-7.8", heard);
            // 0.625 is 5 divided by 8, the two numbers in the message the other player just sent,
            // while the local tap produced the -7.8 reply.
            Assert.Equal(0.625f, play.Get<Transform>("Canvas/gamePanel/sliderRight").localScale.y);
            Say(other, "-3");
            // Waiting 0.3 s lets the -3 message be handled before the next pass, after which the
            // game sends -2.8.
            play.Frames(0.3f);
            play.Pass(1);
            Assert.Contains("-2.8", heard);

            Say(other, "GameOver");
            play.Frames(0.5f);
            Assert.Contains("Defeated", heard);
            Assert.Equal("Win", play.Text("Canvas/gamePanel/stopPanel/Text"));
            Assert.Contains("[sound] win", play.Log);
            play.Click("Canvas/gamePanel/stopPanel/menuBtn");
            Assert.True(play.Active("Canvas/menuPanel"));
            Assert.False(NetworkServer.active);
            Assert.False(NetworkClient.active);

            // A later survival round gets its ? button back.
            play.StartSurvival();
            play.Click("Canvas/gamePanel/guideBtn");
            Assert.True(play.Active("Canvas/gamePanel/itemPanel"));
        }
    }

    [Fact]
    public void SearchListsEachHeardRoomOnceAndClickingItJoinsThatHost()
    {
        RequireOwnNetworkNamespace();
        using (var play = Play.Returning())
        {
            play.RealTime = true;
            play.Click("Canvas/menuPanel/battleBtn/forwardImage");
            play.Click(Room + "/searchRoomBtn");
            bool joined = false;
            // The test plays the host here: it listens on 7777 and sets joined as soon as a client
            // connects.
            NetworkServer.Listen(7777);
            NetworkServer.RegisterHandler(MsgType.Connect, msg => joined = true);
            Send("ha!~#Z$ZRBob", 4444);
            play.Frames(0.5f);
            // The same datagram arrives twice, half a second apart, so the single child below
            // shows that a repeated room is listed only once.
            Send("ha!~#Z$ZRBob", 4444);
            play.Frames(1.5f);
            Transform content = play.Find(Room + "/scrollRect/content").transform;
            Assert.Equal(1, content.childCount);
            Assert.Equal("Bob  的房间", content.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);

            play.Click(Room + "/scrollRect/content/roomTextBtn(Clone)");
            Assert.True(joined);
            Assert.False(SendReceive.instance.m_RecvEnable);
            play.Click(Room + "/backBtn");
            Assert.False(play.Active(Room));
            Assert.False(NetworkServer.active);
            Assert.False(NetworkClient.active);
        }
    }

    [Fact]
    public void SignalGoesToPort1128AndTheCallbackHearsEveryDiscoveryDatagram()
    {
        RequireOwnNetworkNamespace();
        using (var play = Play.Returning())
        using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1128)))
        {
            // With this timeout, Receive throws a SocketException after two seconds instead of
            // hanging if the signal never arrives.
            listener.Client.ReceiveTimeout = 2000;
            var from = new IPEndPoint(IPAddress.Any, 0);
            SendReceive.instance.mb_SendSignal("one", "127.0.0.1");
            Assert.Equal("one", Encoding.UTF8.GetString(listener.Receive(ref from)));

            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The callback may run off the test thread, so the heard strings go into a concurrent
            // queue.
            SendReceive.instance.mb_SetUdpDataCome(heard.Enqueue);
            SendReceive.instance.mb_StartRecvUdpData();
            // Gives the receiver time to start before the pings go out, since a datagram sent
            // earlier would be lost.
            System.Threading.Thread.Sleep(300);
            Send("ping", 4444, "127.0.0.1");
            Send("ping", 4444, "127.0.0.1");
            // Polls at most 100 times at 20 ms each, about two seconds, until both datagrams have
            // arrived.
            for (int i = 0; i < 100 && heard.Count < 2; i++)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(new[] { "ping", "ping" }, heard);
            SendReceive.instance.mb_StopRecvUdpData();
        }
    }
}
