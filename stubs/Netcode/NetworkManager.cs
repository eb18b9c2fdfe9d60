// Stand-in for Netcode for GameObjects' NetworkManager and Unity Transport's wire: a host and its clients over TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
    }

    public class NetworkManager : MonoBehaviour
    {
        const byte Ping = 0, Pong = 1, Hello = 2, Welcome = 3, Joined = 4, Left = 5, Sync = 6;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public NetworkConfig NetworkConfig = new();
        [NonSerialized] ConcurrentQueue<Action> queue = new();
        [NonSerialized] List<Link> links = new();
        [NonSerialized] List<NetworkObject> sceneObjects = new();
        [NonSerialized] TcpListener listener;
        [NonSerialized] ulong nextClientId;
        [NonSerialized] double nextPing, nextSync;

        public static NetworkManager Singleton { get; private set; }
        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        [field: NonSerialized] public bool IsServer { get; private set; }
        [field: NonSerialized] public bool IsClient { get; private set; }
        [field: NonSerialized] public ulong LocalClientId { get; private set; }
        [field: NonSerialized] public NetworkClient LocalClient { get; private set; }
        [field: NonSerialized] public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new();
        public bool IsHost => IsServer && IsClient;

        void Awake() => Singleton = this;

        UnityTransport Transport => (UnityTransport)NetworkConfig.NetworkTransport;

        bool Running()
        {
            if (IsClient)
            {
                Debug.Log("Already running as " + (IsServer ? "host" : "client"));
            }
            return IsClient;
        }

        public bool StartHost()
        {
            UnityTransport.ConnectionAddressData data = Transport.ConnectionData;
            if (Running())
            {
                return false;
            }
            try
            {
                listener = new TcpListener(IPAddress.TryParse(data.Address, out IPAddress ip) ? ip : throw new Exception("not an IP address"), data.Port);
                listener.Start();
            }
            catch (Exception e)
            {
                Debug.Log("Could not listen on " + data.Address + ":" + data.Port + ": " + e.Message);
                return false;
            }
            IsServer = IsClient = true;
            nextClientId = 1;
            new Thread(Accept) { IsBackground = true }.Start((listener, queue));
            SpawnSceneObjects();
            OnServerStarted?.Invoke();
            AddClient(0);
            OnClientConnectedCallback?.Invoke(0);
            return true;
        }

        void Accept(object state)
        {
            var (server, q) = ((TcpListener, ConcurrentQueue<Action>))state;
            try
            {
                while (true)
                {
                    Link link = new(server.AcceptTcpClient());
                    lock (links)
                    {
                        links.Add(link);
                    }
                    new Thread(() => link.Read(this, q)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        public bool StartClient()
        {
            UnityTransport.ConnectionAddressData data = Transport.ConnectionData;
            if (Running())
            {
                return false;
            }
            IsClient = true;
            if (!IPAddress.TryParse(data.Address, out IPAddress ip))
            {
                Fail("Connection to '" + data.Address + "' failed: not an IP address");
                return false;
            }
            Link link = new(new TcpClient());
            links.Add(link);
            var q = queue;
            new Thread(() =>
            {
                try
                {
                    link.tcp.Connect(ip, data.Port);
                    link.Send(Frame(Hello));
                }
                catch (Exception e)
                {
                    q.Enqueue(() => Closed(link, e.Message));
                    return;
                }
                link.Read(this, q);
            }) { IsBackground = true }.Start();
            return true;
        }

        public void Shutdown()
        {
            listener?.Stop();
            listener = null;
            lock (links)
            {
                links.ForEach(l => l.tcp.Close());
                links.Clear();
            }
            queue = new();
            ConnectedClients.Values.ToList().ForEach(c => Destroy(c.PlayerObject.gameObject));
            sceneObjects.ForEach(o => o.IsSpawned = false);
            sceneObjects.Clear();
            ConnectedClients.Clear();
            IsServer = IsClient = false;
            LocalClientId = 0;
            LocalClient = null;
        }

        void Fail(string message)
        {
            Debug.Log(message);
            ulong id = LocalClientId;
            Shutdown();
            OnClientDisconnectCallback?.Invoke(id);
        }

        void SpawnSceneObjects()
        {
            // Only objects already in the scene and not yet spawned are tracked, plus player
            // objects. Objects spawned later with NetworkObject.Spawn reach no client and are left
            // out of Sync. The library replicates every spawned object.
            sceneObjects = Host.SceneComponents().OfType<NetworkObject>().Where(o => !o.IsSpawned).ToList();
            sceneObjects.ForEach(o => o.Spawn());
        }

        void AddClient(ulong id)
        {
            NetworkObject player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
            NetworkClient client = new NetworkClient { PlayerObject = player };
            ConnectedClients[id] = client;
            if (id == LocalClientId)
            {
                LocalClient = client;
            }
            player.Spawn(id, true);
        }

        void RemoveClient(ulong id)
        {
            if (ConnectedClients.Remove(id, out NetworkClient client))
            {
                Destroy(client.PlayerObject.gameObject);
            }
        }

        Link[] Links()
        {
            lock (links)
            {
                return links.Where(l => l.joined).ToArray();
            }
        }

        internal ulong Rtt(ulong clientId)
        {
            Link link = Links().FirstOrDefault(l => !IsServer || l.id == clientId);
            return link == null ? 0 : (ulong)Math.Ceiling(link.rtt);
        }

        void Update()
        {
            while (queue.TryDequeue(out Action received))
            {
                received();
            }
            double now = clock.Elapsed.TotalSeconds;
            if (now >= nextPing)
            {
                nextPing = now + 0.2;
                Broadcast(Ping, w => w.Write(Stopwatch.GetTimestamp()));
            }
            if (IsServer && now >= nextSync)
            {
                nextSync = now + 0.1;
                // Every 0.1 s the server sends every synced field of the tracked objects, changed
                // or not, whereas the library sends only changed values. Clients read the values
                // back in the same field order, so both sides need the same tracked objects in the
                // same order.
                Broadcast(Sync, w => SyncedValues().ToList().ForEach(v => v.Write(w)));
            }
        }

        void Broadcast(byte kind, Action<BinaryWriter> body)
        {
            byte[] frame = Frame(kind, body);
            Array.ForEach(Links(), l => l.Send(frame));
        }

        void Receive(Link link, BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case Hello:
                    Join(link);
                    break;
                case Welcome:
                    link.joined = true;
                    LocalClientId = r.ReadUInt64();
                    SpawnSceneObjects();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        AddClient(r.ReadUInt64());
                    }
                    OnClientConnectedCallback?.Invoke(LocalClientId);
                    break;
                case Joined:
                    AddClient(r.ReadUInt64());
                    break;
                case Left:
                    RemoveClient(r.ReadUInt64());
                    break;
                case Sync:
                    foreach (ISynced value in SyncedValues())
                    {
                        value.Read(r);
                    }
                    break;
            }
        }

        void Join(Link link)
        {
            link.id = nextClientId++;
            AddClient(link.id);
            link.Send(Frame(Welcome, w =>
            {
                w.Write(link.id);
                w.Write(ConnectedClients.Count);
                ConnectedClients.Keys.ToList().ForEach(w.Write);
            }));
            Broadcast(Joined, w => w.Write(link.id));
            link.joined = true;
            OnClientConnectedCallback?.Invoke(link.id);
        }

        void Closed(Link link, string reason)
        {
            lock (links)
            {
                links.Remove(link);
            }
            link.tcp.Close();
            if (IsServer && link.joined)
            {
                Broadcast(Left, w => w.Write(link.id));
                OnClientDisconnectCallback?.Invoke(link.id);
                RemoveClient(link.id);
            }
            else if (!IsServer)
            {
                Fail(link.joined ? "Connection to the host lost: " + reason : "Connection to " + Transport.ConnectionData.Address + ":" + Transport.ConnectionData.Port + " failed: " + reason);
            }
        }

        IEnumerable<ISynced> SyncedValues()
        {
            foreach (NetworkBehaviour b in sceneObjects.SelectMany(o => o.Behaviours()))
            {
                for (Type t = b.GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (typeof(ISynced).IsAssignableFrom(f.FieldType))
                        {
                            yield return (ISynced)f.GetValue(b);
                        }
                    }
                }
            }
        }

        static byte[] Frame(byte kind, Action<BinaryWriter> body = null)
        {
            MemoryStream ms = new();
            BinaryWriter w = new(ms);
            w.Write(0);
            w.Write(kind);
            body?.Invoke(w);
            w.Seek(0, SeekOrigin.Begin);
            w.Write((int)ms.Length - 4);
            return ms.ToArray();
        }

        class Link
        {
            internal readonly TcpClient tcp;
            internal ulong id;
            internal bool joined;
            internal double rtt;

            internal Link(TcpClient tcp)
            {
                this.tcp = tcp;
                tcp.NoDelay = true;
            }

            internal void Send(byte[] frame)
            {
                try
                {
                    lock (this)
                    {
                        tcp.GetStream().Write(frame);
                    }
                }
                catch (Exception)
                {
                }
            }

            internal void Read(NetworkManager manager, ConcurrentQueue<Action> q)
            {
                string reason = "the connection was closed";
                try
                {
                    BinaryReader r = new(tcp.GetStream());
                    while (true)
                    {
                        byte[] data = r.ReadBytes(r.ReadInt32());
                        if (data[0] == Ping)
                        {
                            Send(Frame(Pong, w => w.Write(data, 1, data.Length - 1)));
                        }
                        else if (data[0] == Pong)
                        {
                            rtt = (Stopwatch.GetTimestamp() - BitConverter.ToInt64(data, 1)) * 1000.0 / Stopwatch.Frequency;
                        }
                        else
                        {
                            q.Enqueue(() => manager.Receive(this, new BinaryReader(new MemoryStream(data))));
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (Exception e)
                {
                    reason = e.Message;
                }
                q.Enqueue(() => manager.Closed(this, reason));
            }
        }
    }
}
