// Stand-in for Netcode for GameObjects' objects, behaviours, network variables and components, and Unity Transport's settings; RPC bodies run where called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : Behaviour
    {
        [field: NonSerialized] public ulong OwnerClientId { get; private set; }
        [field: NonSerialized] public bool IsPlayerObject { get; private set; }
        [field: NonSerialized] public bool IsSpawned { get; internal set; }

        /// <summary>
        /// This stub sets owner 0 and runs OnNetworkSpawn locally, with no server check and nothing
        /// sent to clients. Netcode for GameObjects lets only the server spawn and replicates the
        /// object.
        /// </summary>
        public void Spawn() => Spawn(0, false);

        internal void Spawn(ulong owner, bool player)
        {
            OwnerClientId = owner;
            IsPlayerObject = player;
            IsSpawned = true;
            foreach (NetworkBehaviour b in Behaviours())
            {
                b.OnNetworkSpawn();
            }
        }

        internal IEnumerable<NetworkBehaviour> Behaviours() => Host.Tree(gameObject).SelectMany(g => g.components).OfType<NetworkBehaviour>().ToList();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        static NetworkManager Manager => NetworkManager.Singleton != null ? NetworkManager.Singleton : null;

        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => Manager?.IsServer == true;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public bool IsOwner => OwnerClientId == (Manager?.LocalClientId ?? 0);
        public bool IsLocalPlayer => IsOwner && NetworkObject.IsPlayerObject;

        public virtual void OnNetworkSpawn()
        {
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    interface ISynced
    {
        void Write(BinaryWriter w);
        void Read(BinaryReader r);
    }

    [Serializable]
    public class NetworkVariable<T> : ISynced
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        T value;

        /// <summary>
        /// The permission arguments are ignored, so any caller can set Value. Netcode for
        /// GameObjects refuses writes from clients without write permission.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) => this.value = value;

        public T Value
        {
            get => value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    T previous = this.value;
                    this.value = value;
                    OnValueChanged?.Invoke(previous, value);
                }
            }
        }

        void ISynced.Write(BinaryWriter w) => Wire.Put(w, value);
        void ISynced.Read(BinaryReader r) => Value = (T)Wire.Get(r, typeof(T));
    }

    public class NetworkList<T> : IEnumerable<T>, ISynced
    {
        List<T> items = new();

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item) => items.Add(item);
        public bool Remove(T item) => items.Remove(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        void ISynced.Write(BinaryWriter w)
        {
            w.Write(items.Count);
            items.ForEach(item => Wire.Put(w, item));
        }

        void ISynced.Read(BinaryReader r) => items = Enumerable.Range(0, r.ReadInt32()).Select(i => (T)Wire.Get(r, typeof(T))).ToList();
    }

    public interface IReaderWriter
    {
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public class BufferSerializer<T> where T : IReaderWriter
    {
        readonly BinaryReader reader;
        readonly BinaryWriter writer;

        internal BufferSerializer(BinaryReader reader, BinaryWriter writer)
        {
            this.reader = reader;
            this.writer = writer;
        }

        public void SerializeValue(ref int value) => value = (int)Pass(value);
        public void SerializeValue(ref float value) => value = (float)Pass(value);

        object Pass(object value)
        {
            if (reader != null)
            {
                return Wire.Get(reader, value.GetType());
            }
            Wire.Put(writer, value);
            return value;
        }
    }

    static class Wire
    {
        static readonly Dictionary<Type, Func<BinaryReader, object>> readers = new()
        {
            [typeof(int)] = r => r.ReadInt32(),
            [typeof(float)] = r => r.ReadSingle(),
            [typeof(bool)] = r => r.ReadBoolean()
        };

        class ReaderWriter : IReaderWriter
        {
        }

        internal static void Put(BinaryWriter w, object value)
        {
            switch (value)
            {
                case int i:
                    w.Write(i);
                    break;
                case float f:
                    w.Write(f);
                    break;
                case bool b:
                    w.Write(b);
                    break;
                case INetworkSerializable s:
                    s.NetworkSerialize(new BufferSerializer<ReaderWriter>(null, w));
                    break;
            }
        }

        internal static object Get(BinaryReader r, Type t)
        {
            if (readers.TryGetValue(t, out Func<BinaryReader, object> read))
            {
                return read(r);
            }
            INetworkSerializable s = (INetworkSerializable)Activator.CreateInstance(t);
            s.NetworkSerialize(new BufferSerializer<ReaderWriter>(r, null));
            return s;
        }
    }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    public class ClientRpcAttribute : Attribute
    {
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public class ConnectionAddressData
        {
            public string Address = "127.0.0.1";
            public ushort Port = 7777;
        }

        public ConnectionAddressData ConnectionData = new();

        public void SetConnectionData(string ipv4Address, ushort port) => ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port };

        public ulong GetCurrentRtt(ulong clientId) => NetworkManager.Singleton == null ? 0 : NetworkManager.Singleton.Rtt(clientId);
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        /// <summary>
        /// Here the trigger is fired only on this instance's Animator. The library's
        /// NetworkAnimator also passes it to other instances.
        /// </summary>
        public void SetTrigger(string triggerName) => GetComponent<Animator>().SetTrigger(triggerName);
    }

    /// <summary>
    /// This stub has an empty body, while the library's NetworkRigidbody makes the body kinematic
    /// on instances without authority.
    /// </summary>
    public class NetworkRigidbody : NetworkBehaviour
    {
    }
}
