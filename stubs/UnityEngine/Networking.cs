// A plain stand-in for the game engine's networking library, not the library itself: a host that
// listens on TCP port 7777 and is its own first client, clients that connect to it, a player
// spawned for every connection, and commands and RPCs sent as the writer's bytes and read by the
// delegates that the scripts register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
    public class RPCAttribute : Attribute
    {
    }

    public struct NetworkPlayer
    {
        /// <summary>
        /// Always the loopback address in this stub, whatever the machine, unlike Unity's legacy
        /// Network.player, which reports the player's own address.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}

namespace UnityEngine.Networking
{
    public class CommandAttribute : Attribute
    {
    }

    public class ClientRpcAttribute : Attribute
    {
    }

    public class TargetRpcAttribute : Attribute
    {
    }

    public class ClientCallbackAttribute : Attribute
    {
    }

    public class NetworkMessage
    {
    }

    public static class NetworkCRC
    {
        // Nothing to check: both sides run the same scripts.
        public static void RegisterBehaviour(string name, int channel)
        {
        }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
    }

    public static class ClientScene
    {
        public static NetworkConnection readyConnection { get; internal set; }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(short value) { writer.Write(value); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        public void Write(Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public void Write(Quaternion value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
            writer.Write(value.w);
        }

        // Seven bits a byte, low bits first.
        public void WritePackedUInt32(uint value)
        {
            for (; value >= 0x80; value >>= 7) writer.Write((byte)(value | 0x80));
            writer.Write((byte)value);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            WritePackedUInt32((uint)(buffer == null ? 0 : buffer.Length));
            if (buffer != null) writer.Write(buffer);
        }

        internal byte[] ToArray()
        {
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        internal NetworkReader(byte[] message)
        {
            reader = new BinaryReader(new MemoryStream(message));
        }

        internal short ReadInt16() { return reader.ReadInt16(); }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7f) << shift;
                if (b < 0x80) return value;
            }
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public byte[] ReadBytesAndSize()
        {
            return reader.ReadBytes((int)ReadPackedUInt32());
        }
    }

    // One side's end of a connection; the host's own client has one without a socket.
    public class NetworkConnection
    {
        public float lastMessageTime;
        internal readonly TcpClient tcp;
        internal NetworkIdentity player;
        readonly List<byte> received = new List<byte>();

        internal NetworkConnection(TcpClient tcp)
        {
            this.tcp = tcp;
        }

        // On the wire each message is its length as an Int32, then the writer's bytes.
        internal void Send(byte[] message)
        {
            if (tcp == null)
            {
                NetworkManager.Handle(message, this);
                return;
            }
            try
            {
                NetworkStream stream = tcp.GetStream();
                stream.Write(BitConverter.GetBytes(message.Length));
                stream.Write(message);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException)
            {
                // The next poll finds the connection closed.
            }
        }

        // Handles what has arrived; false once the other side has gone.
        internal bool Receive()
        {
            try
            {
                Socket s = tcp.Client;
                if (s.Poll(0, SelectMode.SelectRead) && s.Available == 0) return false;
                if (s.Available > 0)
                {
                    byte[] buffer = new byte[s.Available];
                    received.AddRange(new ArraySegment<byte>(buffer, 0, s.Receive(buffer)));
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return false;
            }
            while (received.Count >= 4)
            {
                int length = BitConverter.ToInt32(received.GetRange(0, 4).ToArray(), 0);
                if (received.Count < 4 + length) break;
                byte[] message = received.GetRange(4, length).ToArray();
                received.RemoveRange(0, 4 + length);
                NetworkManager.Handle(message, this);
            }
            return true;
        }
    }

    public class NetworkIdentity : Component
    {
        public NetworkInstanceId netId { get; internal set; }
        internal bool isServer, isLocalPlayer;
        internal NetworkConnection connectionToClient;

        internal override void Destroyed()
        {
            if (NetworkManager.spawned.TryGetValue(netId.Value, out NetworkIdentity i) && i == this) NetworkManager.spawned.Remove(netId.Value);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }
        public bool isServer { get { return identity.isServer; } }
        public bool isLocalPlayer { get { return identity.isLocalPlayer; } }
        public NetworkInstanceId netId { get { return identity.netId; } }
        public NetworkConnection connectionToClient { get { return identity.connectionToClient; } }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            NetworkManager.commands[cmdHash] = (invokeClass, func);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            NetworkManager.rpcs[cmdHash] = (invokeClass, func);
        }

        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            // The channel and command name are ignored: every message goes over the one TCP
            // stream, or straight to Handle on the host, whereas UNET sends on the chosen channel.
            ClientScene.readyConnection.Send(writer.ToArray());
        }

        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            byte[] message = writer.ToArray();
            foreach (NetworkConnection c in NetworkManager.connections.ToArray()) c.Send(message);
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            conn.Send(writer.ToArray());
        }

        /// <summary>
        /// Nothing in this stub calls OnSerialize or OnDeserialize, so no state is synchronised
        /// this way, unlike UNET, which serialises each NetworkBehaviour when it spawns and when it
        /// changes.
        /// </summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        const int Port = 7777;
        const short DestroyType = 1, SpawnType = 3, CommandType = 5;
        internal static readonly Dictionary<int, (Type, NetworkBehaviour.CmdDelegate)> commands = new Dictionary<int, (Type, NetworkBehaviour.CmdDelegate)>();
        internal static readonly Dictionary<int, (Type, NetworkBehaviour.CmdDelegate)> rpcs = new Dictionary<int, (Type, NetworkBehaviour.CmdDelegate)>();
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        // The server's connections, the host's own first.
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        static TcpListener listener;
        static NetworkConnection toServer;
        static GameObject prefab;
        static uint lastId;

        public string networkAddress = "localhost";
        public GameObject playerPrefab;

        public bool isNetworkActive { get { return NetworkServer.active || NetworkClient.active; } }

        public void StartHost()
        {
            // The port is fixed at 7777, unlike UNET's NetworkManager, whose networkPort field
            // sets it.
            listener = new TcpListener(IPAddress.Parse(networkAddress), Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            prefab = playerPrefab;
            NetworkServer.active = NetworkClient.active = true;
            var local = new NetworkConnection(null);
            connections.Add(local);
            ClientScene.readyConnection = local;
            AddPlayer(local);
        }

        public void StartClient()
        {
            var tcp = new TcpClient { NoDelay = true };
            try
            {
                // Connects synchronously, holding up the frame until it succeeds or fails, where
                // UNET's StartClient connects in the background and returns at once; a failure
                // here only logs.
                tcp.Connect(networkAddress, Port);
            }
            catch (SocketException e)
            {
                Debug.LogError("connection to " + networkAddress + ":" + Port + " failed: " + e.Message);
                tcp.Dispose();
                return;
            }
            prefab = playerPrefab;
            NetworkClient.active = true;
            ClientScene.readyConnection = toServer = new NetworkConnection(tcp);
        }

        public void StopHost()
        {
            if (!NetworkServer.active) return;
            listener.Stop();
            listener = null;
            foreach (NetworkConnection c in connections) c.tcp?.Close();
            connections.Clear();
            NetworkServer.active = false;
            Stopped();
        }

        public void StopClient()
        {
            if (toServer == null) return;
            toServer.tcp.Close();
            toServer = null;
            Stopped();
        }

        static void Stopped()
        {
            NetworkClient.active = false;
            ClientScene.readyConnection = null;
            foreach (NetworkIdentity i in spawned.Values) Object.Destroy(i.gameObject);
            spawned.Clear();
        }

        internal override void Destroyed()
        {
            StopHost();
            StopClient();
        }

        // Once a frame, on the main thread: new clients, then every message that has arrived.
        internal static void Poll()
        {
            while (listener != null && listener.Pending())
            {
                var c = new NetworkConnection(listener.AcceptTcpClient());
                c.tcp.NoDelay = true;
                connections.Add(c);
                // A player is spawned as soon as a client connects, whereas UNET waits for the
                // client to become ready and ask for one.
                AddPlayer(c);
            }
            foreach (NetworkConnection c in connections.ToArray())
            {
                if (c.tcp != null && connections.Contains(c) && !c.Receive()) Drop(c);
            }
            if (toServer != null && !toServer.Receive())
            {
                Debug.Log("the host has gone");
                toServer.tcp.Close();
                toServer = null;
                Stopped();
            }
        }

        static void AddPlayer(NetworkConnection conn)
        {
            var g = (GameObject)Object.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
            conn.player = Register(g, ++lastId, conn.tcp == null, conn);
            foreach (NetworkConnection other in connections)
            {
                if (other.tcp == null) continue;
                foreach (NetworkIdentity i in spawned.Values)
                {
                    if (other != conn && i != conn.player) continue;
                    var w = Header(SpawnType);
                    w.Write(i.netId);
                    w.WritePackedUInt32(other == conn && i == conn.player ? 1u : 0u);
                    w.Write(i.transform.position);
                    w.Write(i.transform.rotation);
                    other.Send(w.ToArray());
                }
            }
        }

        static NetworkIdentity Register(GameObject g, uint id, bool local, NetworkConnection owner)
        {
            var i = g.GetComponent<NetworkIdentity>();
            i.netId = new NetworkInstanceId(id);
            i.isLocalPlayer = local;
            i.isServer = NetworkServer.active;
            i.connectionToClient = owner;
            spawned[id] = i;
            return i;
        }

        static NetworkWriter Header(short type)
        {
            var w = new NetworkWriter();
            w.Write((short)0);
            w.Write(type);
            return w;
        }

        // A client has gone: its player is destroyed here and on every other client.
        static void Drop(NetworkConnection conn)
        {
            connections.Remove(conn);
            conn.tcp.Close();
            if (conn.player == null) return;
            Object.Destroy(conn.player.gameObject);
            var w = Header(DestroyType);
            w.Write(conn.player.netId);
            foreach (NetworkConnection other in connections)
            {
                if (other.tcp != null) other.Send(w.ToArray());
            }
        }

        // A message: size, type, then for a command or an RPC the hash, the netId and the arguments.
        internal static void Handle(byte[] message, NetworkConnection from)
        {
            var reader = new NetworkReader(message);
            reader.ReadInt16();
            short type = reader.ReadInt16();
            from.lastMessageTime = Time.time;
            NetworkIdentity i;
            if (type == DestroyType)
            {
                if (spawned.TryGetValue(reader.ReadPackedUInt32(), out i)) Object.Destroy(i.gameObject);
            }
            else if (type == SpawnType)
            {
                uint id = reader.ReadPackedUInt32();
                bool local = reader.ReadPackedUInt32() == 1;
                // Every spawn message instantiates the player prefab, while UNET instantiates the
                // prefab registered for the object's asset id.
                Register((GameObject)Object.Instantiate(prefab, reader.ReadVector3(), reader.ReadQuaternion()), id, local, null);
            }
            else if ((type == CommandType ? commands : rpcs).TryGetValue((int)reader.ReadPackedUInt32(), out var call) && spawned.TryGetValue(reader.ReadPackedUInt32(), out i))
            {
                // A command runs on whatever object carries the netId, with no check that the
                // sending connection owns it, a check UNET makes before running a command.
                call.Item2((NetworkBehaviour)i.gameObject.GetComponent(call.Item1), reader);
            }
        }
    }
}
