// Stand-in for Photon PUN (Photon.Pun): PhotonView, its RPCs and the attribute and types they use.
// Not Photon's code; written from the scripts' calls.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    /// <summary>Who runs an RPC.</summary>
    public enum RpcTarget
    {
        All,
        MasterClient,
        AllViaServer
    }

    /// <summary>Who sent an RPC or instantiation, and for which view.</summary>
    public struct PhotonMessageInfo
    {
        internal PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }

        public Player Sender { get; }
        public PhotonView photonView { get; }
    }

    /// <summary>Called on the components of a network-instantiated object before the instantiate call returns.</summary>
    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    /// <summary>Network identity of a GameObject: a view id unique in the scene, an owner, and RPCs.</summary>
    public class PhotonView : MonoBehaviour
    {
        private int _viewId;

        /// <summary>Actor number of the owning player; 0 for a room (scene) object.</summary>
        internal int _ownerActorNr;

        #region Identity

        /// <summary>The view's id; setting it registers the view under it (PhotonView.Find).</summary>
        public int ViewID
        {
            get => _viewId;
            set
            {
                PhotonServer.Unregister(this);
                _viewId = value;
                PhotonServer.Register(this);
            }
        }

        /// <summary>The data given to PhotonNetwork.Instantiate/InstantiateRoomObject.</summary>
        public object[] InstantiationData { get; set; }

        /// <summary>The owning player in the current room; null for a room object.</summary>
        public Player Owner =>
            _ownerActorNr != 0 && PhotonNetwork.CurrentRoom != null &&
            PhotonNetwork.CurrentRoom.Players.TryGetValue(_ownerActorNr, out var p) ? p : null;

        /// <summary>Owned by the local player, or a room object while this client is the master.</summary>
        public bool IsMine => _ownerActorNr == 0
            ? PhotonNetwork.IsMasterClient
            : PhotonNetwork.CurrentRoom != null && PhotonNetwork.LocalPlayer.ActorNumber == _ownerActorNr;

        /// <summary>The live view with that id, or null.</summary>
        public static PhotonView Find(int viewID) => PhotonServer.FindView(viewID);

        private void Awake()
        {
            // A view without an id (or whose id another live view holds, as a copy of a scene view
            // does) gets a fresh one.
            if (_viewId == 0 || PhotonServer.IsTakenByOther(this)) ViewID = PhotonServer.NewViewId();
            else PhotonServer.Register(this);
        }

        private void OnDestroy() => PhotonServer.Unregister(this);

        #endregion

        #region RPC

        /// <summary>
        /// Calls methodName on this object's scripts: at once for All and AllViaServer (whose
        /// arguments go through the server, i.e. arrays are copied and custom types serialized),
        /// and for MasterClient when this client is the master. Only in a room.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (PhotonNetwork.CurrentRoom == null)
            {
                Debug.LogError($"PhotonView {ViewID}: RPC {methodName} can only be sent in a room.");
                return;
            }
            if (target == RpcTarget.MasterClient && !PhotonNetwork.IsMasterClient) return;
            Execute(methodName, parameters, PhotonNetwork.LocalPlayer, target == RpcTarget.AllViaServer);
        }

        /// <summary>
        /// Runs every [PunRPC] method of that name whose parameters take the arguments, one per
        /// script of this GameObject (the most derived declaration; private and inherited ones count).
        /// </summary>
        internal void Execute(string methodName, object[] args, Player sender, bool throughServer)
        {
            args = args ?? new object[0];
            if (throughServer) args = args.Select(PhotonPeer.ThroughWire).ToArray();
            var info = new PhotonMessageInfo(sender, this);
            var found = false;
            foreach (var script in gameObject._components.OfType<MonoBehaviour>().ToArray())
            {
                var method = FindRpc(script.GetType(), methodName, args, info, out var callArgs);
                if (method == null) continue;
                found = true;
                try
                {
                    method.Invoke(script, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                }
            }
            if (!found)
            {
                Debug.LogError($"PhotonView {ViewID}: no [PunRPC] method {methodName} taking ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))}) on '{name}'.");
            }
        }

        private static MethodInfo FindRpc(Type type, string methodName, object[] args, PhotonMessageInfo info, out object[] callArgs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var method in t.GetMethods(flags))
                {
                    if (method.Name != methodName || !Attribute.IsDefined(method, typeof(PunRPC), true)) continue;
                    if (TryBind(method.GetParameters(), args, info, out callArgs)) return method;
                }
            }
            callArgs = null;
            return null;
        }

        /// <summary>Matches arguments to parameters, converting numbers and arrays; a last PhotonMessageInfo parameter gets info.</summary>
        private static bool TryBind(ParameterInfo[] parameters, object[] args, PhotonMessageInfo info, out object[] callArgs)
        {
            var n = parameters.Length;
            var withInfo = n > 0 && parameters[n - 1].ParameterType == typeof(PhotonMessageInfo);
            callArgs = new object[n];
            if ((withInfo ? n - 1 : n) != args.Length) return false;
            for (var i = 0; i < args.Length; i++)
            {
                if (!TryConvert(args[i], parameters[i].ParameterType, out callArgs[i])) return false;
            }
            if (withInfo) callArgs[n - 1] = info;
            return true;
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            if (type.IsArray && value is Array array)
            {
                var element = type.GetElementType();
                var converted = Array.CreateInstance(element, array.Length);
                for (var i = 0; i < array.Length; i++)
                {
                    if (!TryConvert(array.GetValue(i), element, out var item)) return false;
                    converted.SetValue(item, i);
                }
                result = converted;
                return true;
            }
            if (!(value.GetType().IsPrimitive || value is Enum) || !(type.IsPrimitive || type.IsEnum)) return false;
            try
            {
                result = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        #endregion
    }
}
