// Stand-in for Photon's client library (ExitGames.Client.Photon): Hashtable and PhotonPeer.RegisterType.
// Not Photon's code; written from the scripts' calls.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Writes a registered custom type to bytes.</summary>
    public delegate byte[] SerializeMethod(object customObject);

    /// <summary>Reads a registered custom type back from bytes.</summary>
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    /// <summary>Photon's property table: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        /// <summary>A shallow copy (what goes over the wire is a snapshot of the table).</summary>
        internal Hashtable Copy()
        {
            var copy = new Hashtable();
            foreach (var pair in this) copy.Add(pair.Key, pair.Value);
            return copy;
        }
    }

    /// <summary>The connection layer; here only its table of custom types.</summary>
    public static class PhotonPeer
    {
        private static readonly Dictionary<byte, Registration> _byCode = new Dictionary<byte, Registration>();
        private static readonly Dictionary<Type, Registration> _byType = new Dictionary<Type, Registration>();

        /// <summary>Makes sure the server stand-in clears this table on Engine.Reset.</summary>
        static PhotonPeer() => global::Photon.Pun.PhotonServer.Init();

        internal sealed class Registration
        {
            public Type Type;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        /// <summary>
        /// Registers a custom type under a one-byte code with its serialize and deserialize methods.
        /// False (and nothing kept) when the type or the code is already registered.
        /// </summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (customType == null || serializeMethod == null || constructor == null) return false;
            if (_byCode.ContainsKey(code) || _byType.ContainsKey(customType)) return false;
            var registration = new Registration { Type = customType, Serialize = serializeMethod, Deserialize = constructor };
            _byCode[code] = registration;
            _byType[customType] = registration;
            return true;
        }

        internal static Registration Find(byte code) => _byCode.TryGetValue(code, out var r) ? r : null;

        /// <summary>
        /// A value as the other end receives it: arrays are copies, registered custom types go through
        /// their serialize and deserialize methods; everything else arrives as is.
        /// </summary>
        internal static object ThroughWire(object value)
        {
            if (value == null) return null;
            if (_byType.TryGetValue(value.GetType(), out var r)) return r.Deserialize(r.Serialize(value));
            if (value is Array array)
            {
                var copy = (Array) array.Clone();
                for (var i = 0; i < copy.Length; i++) copy.SetValue(ThroughWire(copy.GetValue(i)), i);
                return copy;
            }
            return value;
        }

        internal static void Clear()
        {
            _byCode.Clear();
            _byType.Clear();
        }
    }
}
