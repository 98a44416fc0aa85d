// Stand-in for the engine's LAN networking module (UnityEngine.Networking): a small working
// replacement over TCP. Each message is framed with its type and length; socket threads only read,
// and every handler runs on the main thread in the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class MsgType
    {
        public const short Connect = 1;
        public const short Disconnect = 2;
        public const short Error = 3;
    }

    public class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer)
        {
        }

        public virtual void Deserialize(NetworkReader reader)
        {
        }
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public void Write(string value)
        {
            writer.Write(value ?? string.Empty);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        internal NetworkReader(byte[] data)
        {
            reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
        }

        public string ReadString()
        {
            return reader.ReadString();
        }
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        internal NetworkReader reader;

        public T ReadMessage<T>() where T : MessageBase, new()
        {
            T msg = new T();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkConnection
    {
        public int connectionId;
        readonly TcpClient tcp;
        readonly Stream stream;
        volatile bool closed;

        // Reads frames on a background thread and hands each to the main thread.
        internal NetworkConnection(int id, TcpClient tcp, Func<Dictionary<short, NetworkMessageDelegate>> handlers, Action onClosed)
        {
            connectionId = id;
            this.tcp = tcp;
            stream = tcp.GetStream();
            var thread = new Thread(() =>
            {
                try
                {
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        short type = reader.ReadInt16();
                        byte[] data = reader.ReadBytes(reader.ReadInt32());
                        Engine.Post(() => Dispatch(handlers(), type, new NetworkReader(data)));
                    }
                }
                catch (Exception)
                {
                }
                if (!closed)
                {
                    closed = true;
                    Engine.Post(() =>
                    {
                        onClosed();
                        Dispatch(handlers(), MsgType.Disconnect, null);
                    });
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, short type, NetworkReader reader)
        {
            NetworkMessageDelegate handler;
            if ((!closed || type == MsgType.Disconnect) && handlers.TryGetValue(type, out handler))
            {
                handler(new NetworkMessage { conn = this, reader = reader });
            }
        }

        internal bool Send(short type, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] data = writer.stream.ToArray();
            var frame = new MemoryStream();
            var frameWriter = new BinaryWriter(frame);
            frameWriter.Write(type);
            frameWriter.Write(data.Length);
            frameWriter.Write(data);
            try
            {
                lock (this)
                {
                    frame.WriteTo(stream);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Close()
        {
            closed = true;
            tcp.Close();
        }
    }

    public static class NetworkServer
    {
        static TcpListener listener;
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        // Slot 0 is kept for a local client: remote connection ids start at 1.
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        public static bool active { get; private set; }

        public static bool Listen(int port)
        {
            try
            {
                var server = new TcpListener(IPAddress.Any, port);
                server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                server.Start();
                listener = server;
            }
            catch (SocketException e)
            {
                Engine.Log("[network] listen failed: " + e.Message);
                return false;
            }
            active = true;
            connections.Clear();
            connections.Add(null);
            TcpListener current = listener;
            var thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient tcp = current.AcceptTcpClient();
                        Engine.Post(() => Accept(current, tcp));
                    }
                }
                catch (Exception)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        static void Accept(TcpListener from, TcpClient tcp)
        {
            if (from != listener)
            {
                tcp.Close();
                return;
            }
            int id = connections.Count;
            NetworkConnection conn = null;
            conn = new NetworkConnection(id, tcp, () => handlers, () =>
            {
                if (id < connections.Count && connections[id] == conn)
                {
                    connections[id] = null;
                }
            });
            connections.Add(conn);
            conn.Dispatch(handlers, MsgType.Connect, null);
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public static void UnregisterHandler(short msgType)
        {
            handlers.Remove(msgType);
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool sent = true;
            foreach (NetworkConnection conn in connections.ToArray())
            {
                if (conn != null)
                {
                    sent &= conn.Send(msgType, msg);
                }
            }
            return sent;
        }

        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            NetworkConnection conn = connectionId < connections.Count ? connections[connectionId] : null;
            return conn != null && conn.Send(msgType, msg);
        }

        public static void Shutdown()
        {
            active = false;
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            foreach (NetworkConnection conn in connections)
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            connections.Clear();
            handlers.Clear();
        }
    }

    public class NetworkClient
    {
        static readonly List<NetworkClient> clients = new List<NetworkClient>();
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection connection;
        bool shutdown;

        public static bool active { get; private set; }

        public bool isConnected { get; private set; }

        // Connects on a background thread; Connect or Error then runs on the main thread.
        public void Connect(string serverIp, int serverPort)
        {
            active = true;
            clients.Add(this);
            var thread = new Thread(() =>
            {
                var tcp = new TcpClient();
                try
                {
                    // IPAddress.Parse accepts only a numeric address, so a host name such as
                    // "localhost" ends in Error here. Unity's NetworkClient.Connect accepts host
                    // names.
                    tcp.Connect(IPAddress.Parse(serverIp), serverPort);
                }
                catch (Exception)
                {
                    Engine.Post(() => Dispatch(MsgType.Error));
                    return;
                }
                Engine.Post(() =>
                {
                    if (shutdown)
                    {
                        tcp.Close();
                        return;
                    }
                    connection = new NetworkConnection(0, tcp, () => handlers, () => isConnected = false);
                    isConnected = true;
                    Dispatch(MsgType.Connect);
                });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        void Dispatch(short type)
        {
            NetworkMessageDelegate handler;
            if (!shutdown && handlers.TryGetValue(type, out handler))
            {
                handler(new NetworkMessage { conn = connection });
            }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void UnregisterHandler(short msgType)
        {
            handlers.Remove(msgType);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return isConnected && connection.Send(msgType, msg);
        }

        public static void ShutdownAll()
        {
            foreach (NetworkClient client in clients)
            {
                client.shutdown = true;
                client.isConnected = false;
                if (client.connection != null)
                {
                    client.connection.Close();
                }
            }
            clients.Clear();
            active = false;
        }
    }
}
