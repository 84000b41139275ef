// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): one peer only.
// An RPC to All runs the [PunRPC] method on this peer; what goes to the others is only recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        static int lastViewID;
        /// <summary>The RPCs sent to the other peers: view, method and arguments.</summary>
        public static readonly List<(int ViewID, string Method, object[] Args)> SentToOthers = new List<(int, string, object[])>();
        public int ViewID;

        void Awake() { ViewID = ++lastViewID; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            // With All, PUN also sends the call to every other peer, but this stub runs it here
            // and records nothing. MasterClient runs here even on a guest, where PUN would send it
            // to the master client.
            if (target == RpcTarget.Others) { SentToOthers.Add((ViewID, methodName, parameters)); return; }
            foreach (MonoBehaviour b in gameObject.Components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.GetCustomAttribute<PunRPC>() != null) m.Invoke(b, parameters);
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public static class PhotonNetwork
    {
        public static bool InRoom { get; set; }
        public static bool OfflineMode { get; set; }
        public static bool IsMasterClient { get; set; }
        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}
