/*
 * Runs a two-player match over UnityEngine.Networking, using one NetworkServer and one
 * NetworkClient on port 7777 and a single custom message type that carries strings. The host calls
 * SetupServer and connects with SetupClient like the other player. Once the server's connection
 * count passes two, it stops the UDP broadcast through SendReceive and sends GameStart through its
 * own client. ServerGet echoes that to everyone, and ClientGet switches the menu to Battle and
 * starts the game. During play, progress ("a,b") and force ("-x") strings go to the server, which
 * forwards them to the other connections. A GameOver becomes Defeated for its sender and Win for
 * everyone else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

//network manager
public class MyNetwork : MonoBehaviour
{
    public static MyNetwork instance;

    /// <summary>
    /// Threshold compared with NetworkServer.connections.Count; the match starts only when the
    /// count exceeds it.
    /// </summary>
    const byte connections = 2;

    NetworkClient myClient = null;

    /// <summary>
    /// The one message id used in both directions; server and client must agree on it.
    /// </summary>
    const short userMsg = 64;

    int port = 7777;
    //server list
    public List<string> IPserverList = new List<string>();
    //connection id list
    public List<int> connectionIdList = new List<int>();

    private string info = string.Empty;

    private void Awake()
    {
        info = "Start...";
        instance = this;
        myClient = new NetworkClient();
    }
    public void ShowMsg(string Msg)
    {
        // Prepends, so the newest line is at the top of info.
        info = Msg + "\n\r" + info;
    }
    //start server
    public void SetupServer()
    {
        //if not is server
        if (!NetworkServer.active)
        {
            // Handlers are registered before Listen so connections are handled from the start;
            // nothing happens while a server is already active.
            ShowMsg("wait setup server");
            //register client connection, client disconnection, client exception and client sending message
            ServerRegisterHandler();
            //set up server(listen legal client)
            NetworkServer.Listen(port);
            // Listen can fail, in which case the server stays inactive and no room is created.
            if (NetworkServer.active)
            {
                ShowMsg("Server setup ok");
                //create room information
                MenuPanel.instance.roomPanel.InsRoomForServer();
            }
        }
    }
    //start client
    public void SetupClient(string IP)
    {
        //if not is client
        if (!myClient.isConnected)
        {
            // Handlers are registered before Connect so the Connect callback is caught; an already
            // connected client is left alone.
            ShowMsg("setup client:" + IP);
            //register connection, disconnection, exception and message
            ClientRegisterHandler();
            //connect specified server
            myClient.Connect(IP, port);
        }
    }
    //register all server message for processing
    void ServerRegisterHandler()
    {
        //connection
        NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnected);
        //disconnection
        NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnected);
        //exception
        NetworkServer.RegisterHandler(MsgType.Error, OnServerError);
        //client send message
        NetworkServer.RegisterHandler(userMsg, ServerGet);
    }
    //register all client message for processing
    void ClientRegisterHandler()
    {
        //connection
        myClient.RegisterHandler(MsgType.Connect, OnClientConnected);
        //disconnection
        myClient.RegisterHandler(MsgType.Disconnect, OnClientDisconnected);
        //exception
        myClient.RegisterHandler(MsgType.Error, OnClientError);
        //server send message
        myClient.RegisterHandler(userMsg, ClientGet);
    }
    void ClientUnregisterHandler()
    {
        // Used after a client error; SetupClient registers them again.
        myClient.UnregisterHandler(MsgType.Connect);
        myClient.UnregisterHandler(MsgType.Disconnect);
        myClient.UnregisterHandler(MsgType.Error);
        myClient.UnregisterHandler(userMsg);
    }
    void ServerUnregisterHandler()
    {
        NetworkServer.UnregisterHandler(MsgType.Connect);
        NetworkServer.UnregisterHandler(MsgType.Disconnect);
        NetworkServer.UnregisterHandler(MsgType.Error);
        NetworkServer.UnregisterHandler(userMsg);
    }
    //when client connects to server, the function will be called
    void OnServerConnected(NetworkMessage netMsg)
    {
        ShowMsg("One client connected to server :" + NetworkServer.connections.Count);
        // Each connection's id is kept so ServerGet can tell the sender apart from the other
        // players.
        connectionIdList.Add(netMsg.conn.connectionId);
        //if the number of connections exceeds max connections, game start
        if(NetworkServer.connections.Count > connections)
        {
            //send broadcast stop first
            SendReceive.instance.mb_StopSendUdpData();
            //stop receive broadcast from clients
            SendReceive.instance.mb_StopRecvUdpData();
            //send "GameStart" message to server
            ClientSend(FixMsg.GameStart);
        }
    }
    //when client disconnect from server, the function will be called
    void OnServerDisconnected(NetworkMessage netMsg)
    {
        ShowMsg("One client disconnected from server");
    }
    //when server exception, the function will be called
    void OnServerError(NetworkMessage netMsg)
    {
        //unregister server handlers
        ServerUnregisterHandler();
        ShowMsg("Server error");
    }
    //server send message to all clients
    public void ServerSend(string send)
    {
        // Does nothing without an active server, and logs only when SendToAll reports success.
        if (NetworkServer.active)
        {
            UserMsg msg = new UserMsg();
            msg.message = send;
            if (NetworkServer.SendToAll(userMsg, msg))
            {
                ShowMsg("Server send:" + send);
            }
        }
    }

    public void ServerSendClient(string send, int connectionID)
    {
        if (NetworkServer.active)
        {
            UserMsg msg = new UserMsg();
            msg.message = send;
            // The send result is ignored and nothing is logged.
            NetworkServer.SendToClient(connectionID, userMsg, msg);
        }
    }
    //client send message to server
    public void ClientSend(string send)
    {
        // Sends to the server only when connected; otherwise the state is logged instead.
        if (myClient.isConnected)
        {
            UserMsg msg = new UserMsg();
            msg.message = send;
            if (myClient.Send(userMsg, msg))
            {
                ShowMsg("Client send:" + send);
            }
        }
        else
        {
            ShowMsg("客户端未连接服务器:" + myClient.isConnected);
        }
    }
    //when the sever has sent a message to the client, the function will be called
    void ClientGet(NetworkMessage netMsg)
    {
        UserMsg msg = netMsg.ReadMessage<UserMsg>();
        ShowMsg("Client get:" + msg.message);
        // The exact matches are checked first. After them, any text containing "-" is read as
        // force, so progress values must not contain a minus sign.
        if(msg.message == FixMsg.GameStart)
        {
            MenuPanel.instance.mode = MenuPanel.Mode.Battle;
            MenuPanel.instance.roomPanel.HidePanel();
            MenuPanel.instance.StartGame();
        }
        else if (msg.message == FixMsg.Win)
        {
            MenuPanel.instance.gamePanel.GameOver(FixMsg.Win);
        }
        else if (msg.message == FixMsg.Defeated)
        {
            MenuPanel.instance.gamePanel.GameOver(FixMsg.Defeated);
        }
        //msg format force add
        else if (msg.message.Contains("-"))
        {
            // For example, "-2.5" loses the minus and is passed as 2.5.
            MenuPanel.instance.manager.ReceiveAttacked(float.Parse(msg.message.Replace("-", string.Empty)));
        }
        //msg format progress
        else if (msg.message.Contains(","))
        {
            string[] progressString = msg.message.Split(',');
            // For example, "3,10" becomes 3 and 10; parts after the second are ignored.
            MenuPanel.instance.gamePanel.UpdateSliderRight(float.Parse(progressString[0]), float.Parse(progressString[1]));
        }
    }

    void ServerGet(NetworkMessage netMsg)
    {
        UserMsg msg = netMsg.ReadMessage<UserMsg>();
        ShowMsg("Server get:" + msg.message);
        if (msg.message == FixMsg.GameOver)
        {
            // For example, with ids [1, 2] and GameOver from connection 2, connection 1 gets Win
            // and connection 2 gets Defeated.
            for (sbyte i = 0; i < connectionIdList.Count; i++)
            {
                if (connectionIdList[i] == netMsg.conn.connectionId)
                {
                    ServerSendClient(FixMsg.Defeated, connectionIdList[i]);
                }
                else
                {
                    ServerSendClient(FixMsg.Win, connectionIdList[i]);
                }
            }
        }
        else if(msg.message.Contains(",") || msg.message.Contains("-"))
        {
            // Progress and force messages go to every connection except their sender.
            for (sbyte i = 0; i < connectionIdList.Count; i++)
            {
                if (connectionIdList[i] != netMsg.conn.connectionId)
                {
                    ServerSendClient(msg.message, connectionIdList[i]);
                }
            }
        }
        else if (msg.message == FixMsg.GameStart)
        {
            // GameStart is echoed to all clients, including the one that sent it.
            ServerSend(msg.message);
        }
    }

    public void OnClientConnected(NetworkMessage netMsg)
    {
        // Once connected, this player no longer needs to discover servers.
        ShowMsg("Client connected to server");
        //stop receiving broadcast
        SendReceive.instance.mb_StopRecvUdpData();
    }

    public void OnClientDisconnected(NetworkMessage netMsg)
    {
        ShowMsg("Client disconnected from server");
    }

    public void OnClientError(NetworkMessage netMsg)
    {
        // After an error, client messages go unhandled until SetupClient runs again.
        ClientUnregisterHandler();
        ShowMsg("Client error");
    }
    //close server
    public void CloseServer()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Shutdown();
        }
    }
    //close client
    public void CloseClient()
    {
        if (NetworkClient.active)
        {
            // All clients are shut down, then a fresh client replaces the old one so SetupClient
            // can connect again.
            NetworkClient.ShutdownAll();
            myClient = new NetworkClient();
            // The list itself is the lock, so any code that locks it won't see it half-cleared.
            lock (IPserverList)
            {
                IPserverList.Clear();
            }
        }
    }
}
