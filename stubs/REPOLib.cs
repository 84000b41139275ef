// Stand-in for REPOLib (REPOLib.Modules), the game's modding library: networked events, valuable
// registration and spawning, and upgrades with per-player levels.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace REPOLib.Modules
{
    public static class NetworkingEvents
    {
        public static readonly RaiseEventOptions RaiseAll = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        public static readonly RaiseEventOptions RaiseOthers = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
    }

    public class NetworkedEvent
    {
        /// <summary>The events sent to the other peers: event name and payload.</summary>
        public static readonly List<(string Name, object Data)> SentToOthers = new List<(string, object)>();
        public string Name { get; }
        readonly Action<EventData> handler;

        public NetworkedEvent(string name, Action<EventData> eventAction) { Name = name; handler = eventAction; }

        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            // A MasterClient receiver runs the handler on this peer whatever its role, where
            // Photon would deliver it only to the master client.
            if (raiseEventOptions.Receivers != ReceiverGroup.Others) handler(new EventData { CustomData = eventContent });
            if (raiseEventOptions.Receivers != ReceiverGroup.MasterClient) SentToOthers.Add((Name, eventContent));
        }

        /// <summary>Hands this peer an event as if another peer had raised it.</summary>
        public void ReceiveFromOther(object eventContent) => handler(new EventData { CustomData = eventContent });
    }

    public class PrefabRef
    {
        public string PrefabName { get; internal set; }
        internal GameObject Prefab;
    }

    public static class Valuables
    {
        static readonly List<PrefabRef> registered = new List<PrefabRef>();
        public static IReadOnlyList<PrefabRef> RegisteredValuables => registered;

        public static PrefabRef RegisterValuable(GameObject prefab)
        {
            PrefabRef r = new PrefabRef { PrefabName = prefab.name, Prefab = prefab };
            registered.Add(r);
            return r;
        }

        public static GameObject SpawnValuable(PrefabRef prefabRef, Vector3 position, Quaternion rotation) =>
            UnityEngine.Object.Instantiate(prefabRef.Prefab, position, rotation);
    }

    public class PlayerUpgrade
    {
        readonly Dictionary<PlayerAvatar, int> levels = new Dictionary<PlayerAvatar, int>();
        public string UpgradeId { get; internal set; }
        public int GetLevel(PlayerAvatar playerAvatar) => playerAvatar != null && levels.TryGetValue(playerAvatar, out int l) ? l : 0;
        public void SetLevel(PlayerAvatar playerAvatar, int level) { levels[playerAvatar] = level; }
    }

    public static class Upgrades
    {
        static readonly Dictionary<string, PlayerUpgrade> upgrades = new Dictionary<string, PlayerUpgrade>();

        /// <summary>An id can be registered once.</summary>
        public static PlayerUpgrade RegisterUpgrade(string upgradeId, Item item, Action<PlayerAvatar, int> startAction, Action<PlayerAvatar, int> upgradeAction)
        {
            if (upgrades.ContainsKey(upgradeId)) throw new InvalidOperationException($"upgrade {upgradeId} is already registered");
            return upgrades[upgradeId] = new PlayerUpgrade { UpgradeId = upgradeId };
        }

        public static PlayerUpgrade GetUpgrade(string upgradeId) => upgrades.TryGetValue(upgradeId, out PlayerUpgrade u) ? u : null;
    }
}
