// The loader's and the game's part for the tests: loads the plug-in once (first without its
// bundle, as a broken install would), then builds levels like the game.
using System;
using System.IO;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Provides shared test setup for the plug-in, with test parallelization disabled because all state
/// is static. Load runs at most once per process: it creates a plug-in while its bundle file is
/// renamed away, records that load's console output, config and Harmony patch state, then creates a
/// second, persistent plug-in and registers an inactive prefab as a valuable. New calls Load,
/// resets engine, network and config state, and builds fresh game singletons plus a local player.
/// Player, Spot and Valuable place objects along the x axis; Setup runs host valuable setup and
/// advances frames; Health and Dollars read fields through the plug-in's reflection handles.
/// </summary>
static class Scene
{
    /// <summary>
    /// Console text captured while the plug-in loaded without its bundle.
    /// </summary>
    public static string NoBundleLog;
    /// <summary>
    /// Whether any Harmony patches under the plug-in's id existed right after the bundle-less load.
    /// </summary>
    public static bool PatchedWithoutBundle;
    /// <summary>The config of the load without a bundle, which no test changes.</summary>
    public static BepInEx.Configuration.ConfigFile FirstConfig;
    /// <summary>
    /// Guards Load so both plug-ins and the prefab are created only once, however many tests call
    /// New.
    /// </summary>
    static bool loaded;

    public static void Load()
    {
        if (loaded) return;
        loaded = true;
        string bundle = Path.Combine(AppContext.BaseDirectory, "genesisbundle");
        // Hides the bundle by renaming it; the finally block restores it even if creating the
        // plug-in throws, so the second load finds it.
        File.Move(bundle, bundle + ".away");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { FirstConfig = new GameObject("NoBundle").AddComponent<GenesisPlugin>().Config; }
        finally { Console.SetOut(console); File.Move(bundle + ".away", bundle); }
        NoBundleLog = log.ToString();
        // Read before the second plug-in exists, so it reflects only the bundle-less load.
        PatchedWithoutBundle = HarmonyLib.Harmony.HasAnyPatches("zalretix.genesis");
        UnityEngine.Object.DontDestroyOnLoad(new GameObject("BepInEx").AddComponent<GenesisPlugin>());
        GameObject prefab = new GameObject("Genesis");
        prefab.SetActive(false);
        prefab.AddComponent<PhotonView>();
        prefab.AddComponent<ValuableObject>();
        prefab.AddComponent<PhysGrabObject>();
        prefab.AddComponent<ItemToggle>();
        UnityEngine.Object.DontDestroyOnLoad(prefab);
        Valuables.RegisterValuable(prefab);
    }

    /// <summary>A new level with the local player, hosted in single player.</summary>
    public static PlayerAvatar New()
    {
        Load();
        Engine.Clear();
        PhotonNetwork.InRoom = true;
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.IsMasterClient = true;
        NetworkedEvent.SentToOthers.Clear();
        AudioSource.Played.Clear();
        // Each new level resets the config to spawning on, chance 1, one spawn and chat chance 0,
        // undoing any changes an earlier test made.
        GenesisPlugin.SpawningEnabled.Value = true;
        GenesisPlugin.SpawnChance.Value = 1f;
        GenesisPlugin.SpawnCount.Value = 1;
        GenesisPlugin.ChatChance.Value = 0f;
        RunManager.instance = new GameObject("RunManager").AddComponent<RunManager>();
        RunManager.instance.levelCurrent = ScriptableObject.CreateInstance<global::Level>();
        LevelGenerator.Instance = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
        LevelGenerator.Instance.Generated = true;
        ChatManager.instance = new GameObject("ChatManager").AddComponent<ChatManager>();
        return PlayerAvatar.instance = Player(0f);
    }

    public static PlayerAvatar Player(float x)
    {
        GameObject g = new GameObject("Player");
        g.transform.position = new Vector3(x, 0f, 0f);
        g.AddComponent<PhotonView>();
        g.AddComponent<PlayerHealth>();
        return g.AddComponent<PlayerAvatar>();
    }

    public static ValuablePropSwitch Spot(float x, ValuableVolume.Type type)
    {
        ValuablePropSwitch sw = new GameObject("PropSwitch").AddComponent<ValuablePropSwitch>();
        sw.transform.position = new Vector3(x, 0f, 0f);
        sw.PropParent = new GameObject("Prop");
        ValuableVolume vol = new GameObject("Volume").AddComponent<ValuableVolume>();
        vol.VolumeType = type;
        vol.transform.position = sw.transform.position;
        // The volume is placed at the switch before parenting, giving it a zero local offset.
        vol.transform.parent = sw.transform;
        return sw;
    }

    public static ValuableObject Valuable(string name, float x)
    {
        GameObject g = new GameObject(name);
        g.transform.position = new Vector3(x, 0f, 0f);
        g.AddComponent<PhotonView>();
        g.AddComponent<PhysGrabObject>();
        g.AddComponent<ItemToggle>();
        return g.AddComponent<ValuableObject>();
    }

    /// <summary>Hosts the level's valuable setup and lets frames run.</summary>
    public static void Setup(float seconds = 3f)
    {
        new GameObject("ValuableDirector").AddComponent<ValuableDirector>().SetupHost();
        // Advances frames for the given number of seconds, 3 by default.
        Engine.Run(seconds);
    }

    /// <summary>
    /// The cast unboxes, so it throws InvalidCastException if the field holds something other than
    /// an int.
    /// </summary>
    public static int Health(PlayerAvatar p) => (int)GenesisPlugin.HpField.GetValue(p.playerHealth);
    public static float Dollars(ValuableObject v) => (float)GenesisPlugin.DollarField.GetValue(v);
}

