using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[BepInPlugin("zalretix.genesis", "Genesis", "2.6.0")]
[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("nickklmao.repoconfig", BepInDependency.DependencyFlags.SoftDependency)]
[BepInProcess("REPO.exe")]
public class GenesisPlugin : BaseUnityPlugin
{
    public static GenesisPlugin Instance;
    public static new BepInEx.Logging.ManualLogSource Log;
    public static ConfigEntry<bool> SpawningEnabled;
    public static ConfigEntry<float> SpawnChance;
    public static ConfigEntry<int> SpawnCount;
    public static ConfigEntry<float> ChatChance;
    public static NetworkedEvent GenesisHealEvent;
    public static FieldInfo HpField;
    public static FieldInfo MaxHpField;
    public static FieldInfo DollarField;
    public static AudioClip PurrClip;
    public static AudioClip HissClip;
    public static AudioClip[] SpawnSounds;

    public const int healAmt = 10;
    public const int maxPets = 3;
    public const int biteDmg = 5;

    void Awake()
    {
        Instance = this;
        Log = Logger;

        SpawningEnabled = Config.Bind("Controlled Spawning", "Enable Controlled Spawning", false,
            "Turn this on to control the spawn rate");
        SpawnCount = Config.Bind("Controlled Spawning", "Spawn Count", 1,
            new ConfigDescription("How many Genesis items per level. Must enable Controlled Spawning.", new AcceptableValueRange<int>(1, 3)));
        SpawnChance = Config.Bind("Controlled Spawning", "Spawn Chance", 0.5f,
            new ConfigDescription("0 = never, 1 = always. Must enable Controlled Spawning.", new AcceptableValueRange<float>(0f, 1f)));
        ChatChance = Config.Bind("Misc", "Chat Line Chance", 0.25f,
            new ConfigDescription("Chance a player reacts when Genesis spawns", new AcceptableValueRange<float>(0f, 1f)));

        GenesisHealEvent = new NetworkedEvent("GenesisHeal", HealNearby);

        string path = Path.Combine(Path.GetDirectoryName(Info.Location), "genesisbundle");
        AssetBundle bundle = null;
        foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
            if (b.name.StartsWith("genesisbundle")) { bundle = b; break; }
        if (bundle == null)
            bundle = AssetBundle.LoadFromFile(path);

        if (bundle == null)
        {
            Log.LogError("couldn't load genesisbundle");
            return;
        }

        var spawns = new System.Collections.Generic.List<AudioClip>();
        foreach (var c in bundle.LoadAllAssets<AudioClip>())
        {
            if (c.name.ToLower() == "purr")
                PurrClip = c;
            else if (c.name.ToLower() == "hiss")
                HissClip = c;
            else
                spawns.Add(c);
        }
        SpawnSounds = spawns.ToArray();

        try { Upgrades.RegisterUpgrade("GenesisLove", null, null, null); } catch {}
        try { Upgrades.RegisterUpgrade("GenesisPatience", null, null, null); } catch {}

        var hidden = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        HpField = typeof(PlayerHealth).GetField("health", hidden);
        MaxHpField = typeof(PlayerHealth).GetField("maxHealth", hidden);
        DollarField = typeof(ValuableObject).GetField("dollarValueCurrent", hidden);

        new Harmony("zalretix.genesis").PatchAll();
        Log.LogInfo("Genesis has escaped");
    }

    static void HealNearby(EventData data)
    {
        float[] pos = data.CustomData as float[];
        if (pos == null) return;
        PlayerAvatar p = PlayerAvatar.instance;
        if (p == null) return;
        int hp = (int)HpField.GetValue(p.playerHealth);
        int max = (int)MaxHpField.GetValue(p.playerHealth);
        if (hp >= max) return;
        Vector3 at = new Vector3(pos[0], pos[1], pos[2]);
        if ((p.transform.position - at).sqrMagnitude > 4f * 4f) return;
        PlayerUpgrade u = Upgrades.GetUpgrade("GenesisLove");
        p.playerHealth.HealOther(healAmt + (u != null ? u.GetLevel(p) * 5 : 0), true);
    }

    // ---------------------------------------------------------
    // Chat lines
    // ---------------------------------------------------------

    public static IEnumerator ChatOnSpawn()
    {
        // Wait for the level to generate before doing anything else.
        float waited = 0f;
        while (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
        {
            yield return null;
            waited += Time.deltaTime;
            if (waited > 60f) yield break;
        }

        // A short extra delay so everything has had a chance to finish loading.
        yield return new WaitForSeconds(3f);

        var players = SemiFunc.PlayerGetAll();
        if (players.Count == 0) yield break;

        string line = GenesisLines.GetRandomLine(GenesisLines.LType.Arrival);
        PlayerAvatar victim = players[UnityEngine.Random.Range(0, players.Count)];

        foreach (var v in UnityEngine.Object.FindObjectsOfType<ValuableObject>())
            if (v.gameObject.name.StartsWith("Genesis"))
            {
                v.GetComponent<PhotonView>().RPC("TriggerChatRPC", RpcTarget.All, line, victim.photonView.ViewID);
                break;
            }
    }

    // ---------------------------------------------------------
    // Spawn pipeline. Not my best work. Basically, we schedule the spawn after ValuableDirector finishes(since it just deletes our genesis if it runs in that but theres no callback because its private) and use Postfix on the method and just delete any others we find after.
    // ---------------------------------------------------------

    [HarmonyPatch(typeof(ValuableDirector), "SetupHost")]
    internal static class SpawnPatch
    {
        [HarmonyPostfix]
        static void Postfix(ValuableDirector __instance)
        {
            try { PostfixBody(__instance); }
            catch (Exception e) { Log.LogError($"[Genesis] SpawnPatch failed: {e}"); }
        }

        static void PostfixBody(ValuableDirector __instance)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (!SpawningEnabled.Value) return;
            RunManager rm = RunManager.instance;
            Level lvl = rm.levelCurrent;
            if (lvl == rm.levelMainMenu || lvl == rm.levelLobbyMenu || lvl == rm.levelLobby) return;
            if (!PhotonNetwork.InRoom) return;
            if (UnityEngine.Random.value > SpawnChance.Value) return;

            var spots = new System.Collections.Generic.List<Tuple<Vector3, Quaternion>>();
            foreach (var volume in UnityEngine.Object.FindObjectsOfType<ValuableVolume>())
                if (volume.VolumeType == ValuableVolume.Type.Medium ||
                    volume.VolumeType == ValuableVolume.Type.Big)
                    spots.Add(Tuple.Create(volume.transform.position, volume.transform.rotation));

            __instance.StartCoroutine(SpawnGenesis(spots));
        }

        static IEnumerator SpawnGenesis(System.Collections.Generic.List<Tuple<Vector3, Quaternion>> spots)
        {
            // wait for director to spawn items i guess
            int prev = -1;
            int stable = 0;
            float waited = 0f;
            while (stable < 3 || waited < 1f)
            {
                yield return new WaitForSeconds(0.2f);
                waited += 0.2f;
                int now = UnityEngine.Object.FindObjectsOfType<ValuableObject>().Length;
                if (now == prev) stable++;
                else { stable = 0; prev = now; }
            }

            PrefabRef cat = Valuables.RegisteredValuables.FirstOrDefault(v => ((PrefabRef<GameObject>)v).PrefabName == "Genesis");
            if (cat == null) yield break;

            int destroyed = 0;
            foreach (var dup in UnityEngine.Object.FindObjectsOfType<ValuableObject>())
                if (dup.gameObject.name.StartsWith("Genesis")) { PhotonNetwork.Destroy(dup.gameObject); destroyed++; }
            if (destroyed > 0) yield return new WaitForSeconds(0.1f);

            var occupied = new System.Collections.Generic.List<Vector3>();
            foreach (var spawned in UnityEngine.Object.FindObjectsOfType<ValuableObject>())
                occupied.Add(spawned.transform.position);
            spots.RemoveAll(s =>
            {
                Vector3 p = s.Item1;
                for (int i = 0; i < occupied.Count; i++)
                    if ((occupied[i] - p).sqrMagnitude < 1f * 1f) return true;
                return false;
            });
            if (spots.Count == 0) yield break;

            int count = Mathf.Min(SpawnCount.Value, spots.Count);
            for (int i = 0; i < count; i++)
            {
                int s = UnityEngine.Random.Range(0, spots.Count);
                Valuables.SpawnValuable(cat, spots[s].Item1, spots[s].Item2);
                spots.RemoveAt(s);
            }

            if (UnityEngine.Random.value <= ChatChance.Value)
                GenesisPlugin.Instance.StartCoroutine(ChatOnSpawn());
        }
    }

    [HarmonyPatch(typeof(ValuableObject), "Start")]
    static class GenesisStartPatch
    {
        [HarmonyPostfix]
        static void Postfix(ValuableObject __instance)
        {
            if (!__instance.gameObject.name.StartsWith("Genesis")) return;
            if (__instance.gameObject.GetComponent<GenesisHealBehaviour>() != null) return;
            __instance.gameObject.AddComponent<GenesisHealBehaviour>();
        }
    }

    [HarmonyPatch(typeof(ItemToggle), "ToggleItemLogic")]
    internal static class EPressPatch
    {
        [HarmonyPostfix]
        static void Postfix(ItemToggle __instance, bool toggle)
        {
            if (!toggle) return;
            if (!__instance.gameObject.name.StartsWith("Genesis")) return;
            PhysGrabObject phys = __instance.gameObject.GetComponent<PhysGrabObject>();
            if (phys == null || !phys.grabbedLocal) return;
            GenesisHealBehaviour behaviour = __instance.gameObject.GetComponent<GenesisHealBehaviour>();
            if (behaviour != null) behaviour.OnPet();
        }
    }

    // Show a "Pet" prompt while holding Genesis.
    [HarmonyPatch(typeof(ItemToggle), "Update")]
    internal static class HoldingPromptPatch
    {
        [HarmonyPostfix]
        static void UpdatePrompt(ItemToggle __instance)
        {
            if (!__instance.gameObject.name.StartsWith("Genesis")) return;
            PhysGrabObject phys = __instance.gameObject.GetComponent<PhysGrabObject>();
            if (phys == null || !phys.grabbedLocal) return;
            GenesisHealBehaviour behaviour = __instance.gameObject.GetComponent<GenesisHealBehaviour>();
            string color = behaviour != null && behaviour.petsLeft > 0 ? "#00FF00" : "#FF4444";
            string toggleKey = SemiFunc.InputDisplayReplaceTags("[interact]", "", "");
            try { SemiFunc.UIItemInfoText(null, "Genesis <color=#FFFFFF>[" + toggleKey + "]</color> <color=" + color + ">Pet</color>"); }
            catch {}
        }
    }
}
