// Stand-in for Netcode for GameObjects' objects, behaviours and network variables; RPC bodies run where called.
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
        [field: NonSerialized]
        public ulong OwnerClientId { get; private set; }
        [field: NonSerialized]
        public bool IsPlayerObject { get; private set; }
        [field: NonSerialized]
        public bool IsSpawned { get; internal set; }

        public void Spawn()
        {
            Spawn(0, false);
        }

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

        internal IEnumerable<NetworkBehaviour> Behaviours()
        {
            return Host.Tree(gameObject).SelectMany(g => g.components).OfType<NetworkBehaviour>().ToList();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        static NetworkManager Manager
        {
            get { return NetworkManager.Singleton != null ? NetworkManager.Singleton : null; }
        }

        public NetworkObject NetworkObject
        {
            get { return GetComponent<NetworkObject>(); }
        }

        public bool IsServer
        {
            get { return Manager?.IsServer == true; }
        }

        public bool IsClient
        {
            get { return Manager?.IsClient == true; }
        }

        public bool IsHost
        {
            get { return Manager?.IsHost == true; }
        }

        public ulong OwnerClientId
        {
            get { return NetworkObject.OwnerClientId; }
        }

        public bool IsOwner
        {
            get { return OwnerClientId == (Manager?.LocalClientId ?? 0); }
        }

        public bool IsLocalPlayer
        {
            get { return IsOwner && NetworkObject.IsPlayerObject; }
        }

        public virtual void OnNetworkSpawn()
        {
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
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

        public NetworkVariable()
        {
        }

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get { return value; }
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

        void ISynced.Write(BinaryWriter w)
        {
            Wire.Put(w, value);
        }

        void ISynced.Read(BinaryReader r)
        {
            Value = (T)Wire.Get(r, typeof(T));
        }
    }

    public class NetworkList<T> : IEnumerable<T>, ISynced
    {
        List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        void ISynced.Write(BinaryWriter w)
        {
            w.Write(items.Count);
            items.ForEach(item => Wire.Put(w, item));
        }

        void ISynced.Read(BinaryReader r)
        {
            items = Enumerable.Range(0, r.ReadInt32()).Select(i => (T)Wire.Get(r, typeof(T))).ToList();
        }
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

        public void SerializeValue(ref int value)
        {
            value = (int)Pass(value);
        }

        public void SerializeValue(ref float value)
        {
            value = (float)Pass(value);
        }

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
        static readonly Dictionary<Type, Func<BinaryReader, object>> readers = new Dictionary<Type, Func<BinaryReader, object>>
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
                default:
                    throw new NotSupportedException("NetworkVariable of " + value?.GetType().Name);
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

namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        public void SetTrigger(string triggerName)
        {
            GetComponent<Animator>().SetTrigger(triggerName);
        }
    }

    public class NetworkRigidbody : NetworkBehaviour
    {
    }
}
