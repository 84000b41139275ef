/*
 * Places a configurable number of "Genesis" valuables in a level and heals players who are near
 * one when it is petted. After the host's valuable setup, a coroutine waits until the valuable
 * count stops changing. It then replaces any earlier Genesis objects at free medium or big volume
 * spots, and tells the other peers through a networked event to hide the prop at each spot. Awake
 * must finish first: it fills the static config entries, events, audio clips and reflected fields
 * that the patches read. Other patches fill missing presets on valuables, attach the heal
 * behaviour, send the holder's interact presses to it and draw a pet prompt.
 */
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds a weighted table of chat lines and picks one of a given type.
/// </summary>
public static class GenesisLines
{
    // A line has text, a type, and a weight
    // Higher weight = can be picked more
    private struct Line
    {
        /// <summary>
        /// The text as shown in chat.
        /// </summary>
        public string text;
        /// <summary>
        /// Selects which pool the line belongs to: arrival reactions or warnings.
        /// </summary>
        public LType type;
        /// <summary>
        /// Number of copies the line gets in the pick list, so 0 would keep it out entirely.
        /// </summary>
        public int weight; // higher = can be picked more

        public Line(string t, LType ty, int w) { text = t; type = ty; weight = w; }
    }

    public enum LType
    {
        Arrival,
        Warning
    }

    /// <summary>
    /// Entries are matched by type only, so their order in the array does not affect which line is
    /// picked.
    /// </summary>
    private static readonly Line[] lines = new Line[]
    {
        // ── Arrival (60) ──
        new Line("Genesis! GENESIS!!!", LType.Arrival, 10),
        new Line("Where are you, Genesis?!", LType.Arrival, 8),
        new Line("Quick! Someone find Genesis!", LType.Arrival, 9),
        new Line("Genesis is here somewhere!", LType.Arrival, 6),
        new Line("Don't let Genesis escape!", LType.Arrival, 10),
        new Line("MISSION UPDATE: GENESIS PRESENT. PET RESPONSIBLY.", LType.Arrival, 5),
        new Line("GENESIS IS IN THE BUILDING!", LType.Arrival, 10),
        new Line("Did you hear that?! That was definitely Genesis!", LType.Arrival, 4),
        new Line("Genesis has graced us with her presence.", LType.Arrival, 5),
        new Line("Scanning… Genesis signature confirmed. Approach with caution.", LType.Arrival, 8),
        new Line("GENESIS! I've detected lifeforms nearby… oh wait, that's her!", LType.Arrival, 6),
        new Line("Genesis spotted! Deploy petting protocol, but… gently.", LType.Arrival, 8),
        new Line("She's here… my sensors are overloading from her cuteness!", LType.Arrival, 5),
        new Line("Approach Genesis slowly. She may bite if over-stimulated.", LType.Arrival, 3),
        new Line("Genesis is within range. Pet to restore health… but moderation is key.", LType.Arrival, 2),
        new Line("Scan complete: Genesis is currently… judging.", LType.Arrival, 8),
        new Line("I would die for Genesis.", LType.Arrival, 4),
        new Line("My therapist said I need to stop talking about Genesis. My therapist was wrong.", LType.Arrival, 5),
        new Line("I love Genesis so much!", LType.Arrival, 9),
        new Line("I should support Genesis' creator at ko-fi.com/zalretix", LType.Arrival, 2),
        new Line("First droid out of the truck gets to pet Genesis!", LType.Arrival, 7),
        new Line("Psta Psti Psta Come here Genesis!", LType.Arrival, 3),
        new Line("VALUABLE DETECTED: GENESIS. PET FOR BENEFITS, BUT CAUTION ADVISED.", LType.Arrival, 4),
        new Line("GENESIS IS ON SITE. HANDLE WITH CARE. OVERPETTING MAY RESULT IN DAMAGE.", LType.Arrival, 6),
        new Line("Do you think I could get her pawtograph?", LType.Arrival, 7),
        new Line("Genesis. Genesis. Wherefore art thou, Genesis?", LType.Arrival, 8),
        new Line("I bet my life-savings that I will find Genesis first!", LType.Arrival, 6),
        new Line("Wait. What was my line again?", LType.Arrival, 2),
        new Line("Genesis stared at a wall for 10 minutes. The wall blinked first.", LType.Arrival, 5),
        new Line("I came here to find Genesis and chew bubblegum, and i'm all out of bubblegum", LType.Arrival, 4),
        new Line("GENESIS HAS BREACHED CONTAINMENT!", LType.Arrival, 8),
        new Line("WHO LEFT THE DOOR OPEN FOR GENESIS?!", LType.Arrival, 3),
        new Line("I REPEAT, GENESIS IS LOOSE!", LType.Arrival, 7),
        new Line("THIS IS NOT A DRILL. GENESIS IS ACTIVE.", LType.Arrival, 5),
        new Line("Stay calm. Stay calm. It's just Genesis. We're fine. We're NOT fine.", LType.Arrival, 6),
        new Line("Genesis was last seen… everywhere at once.", LType.Arrival, 10),
        new Line("Genesis blinked. That means something. I just know it.", LType.Arrival, 2),
        new Line("This facility is no longer Genesis-proof.", LType.Arrival, 8),
        new Line("Genesis has been here the whole time.", LType.Arrival, 7),
        new Line("You don't find Genesis. Genesis finds you.", LType.Arrival, 6),
        new Line("Genesis has been spotted… no wait… false alarm… keep searching!", LType.Arrival, 5),
        new Line("All sensors indicate Genesis is in the vicinity!", LType.Arrival, 7),
        new Line("Genesis is unpredictable. Treat with respect and caution.", LType.Arrival, 6),
        new Line("Genesis is here. Sensors indicate high cuteness and moderate danger.", LType.Arrival, 9),
        new Line("Approach Genesis… slowly… slowly… maybe faster? Wait.", LType.Arrival, 4),
        new Line("All units, locate Genesis immediately!", LType.Arrival, 7),
        new Line("68 different lines and I had to say this one?", LType.Arrival, 1),
        new Line("Genesis' location is unconfirmed. Search pattern initiated.", LType.Arrival, 6),
        new Line("Do you hear that? That's definitely Genesis!", LType.Arrival, 9),
        new Line("Genesis is evaluating your threat level… or maybe your snack supply.", LType.Arrival, 6),
        new Line("GENESIS HAS BEEN SPOTTED! Initiate cautious approach.", LType.Arrival, 10),
        new Line("I for one welcome our Genesis overlord.", LType.Arrival, 8),
        new Line("Genesis could be anywhere… including above you!", LType.Arrival, 5),
        new Line("Genesis is near! Visual confirmation required!", LType.Arrival, 9),
        new Line("Containment failed the moment she arrived.", LType.Arrival, 7),
        new Line("Genesis has been located… mostly… probably… maybe.", LType.Arrival, 3),
        new Line("Genesis is not a cat. Genesis is an event.", LType.Arrival, 6),
        new Line("I heard a noise… Did she knock something over?..", LType.Arrival, 5),
        new Line("The prophecy is true. Genesis walks among us.", LType.Arrival, 8),
        new Line("Genesis presence detected. Do not panic… too much.", LType.Arrival, 8),

        // ── Warning (30) ──
        new Line("Please don't bite me this time...", LType.Warning, 8),
        new Line("I just want to pet her, that's all I ask.", LType.Warning, 8),
        new Line("Warning: Genesis may heal or harm depending on petting intensity.", LType.Warning, 8),
        new Line("Genesis appears to be in a playful mood… but that can change instantly.", LType.Warning, 6),
        new Line("Her presence heals… her wrath hurts. Proceed carefully.", LType.Warning, 5),
        new Line("Activating Healing protocol via Genesis interaction… but monitor her mood!", LType.Warning, 10),
        new Line("Engage with Genesis to recover health… disengage if she hisses.", LType.Warning, 4),
        new Line("She meowed. That felt like a threat.", LType.Warning, 3),
        new Line("Her tail is swishing.", LType.Warning, 7),
        new Line("I think Genesis is getting annoyed.", LType.Warning, 9),
        new Line("Wait. How many pets were left?", LType.Warning, 2),
        new Line("Hello Mr. Enemy, I'm over here!", LType.Warning, 1),
        new Line("She's staring at me. She's DEFINITELY staring at me.", LType.Warning, 4),
        new Line("That's the look. You know the look.", LType.Warning, 7),
        new Line("Genesis' ears just went flat. That's bad. That's very bad.", LType.Warning, 6),
        new Line("I may have miscounted the pets.", LType.Warning, 4),
        new Line("Her patience has a limit. I think we're close.", LType.Warning, 8),
        new Line("Okay. Okay. Last one. Easy. Don't blow it.", LType.Warning, 9),
        new Line("She just flicked her tail. Abort? Don't abort?", LType.Warning, 7),
        new Line("Tread lightly. Genesis is… considering her options.", LType.Warning, 5),
        new Line("I think she's been tolerating us, not enjoying us.", LType.Warning, 6),
        new Line("Last pet, guys.", LType.Warning, 2),
        new Line("One more and I think she snaps.", LType.Warning, 5),
        new Line("She's giving me the slow blink. That means love. Right? ...Right?", LType.Warning, 4),
        new Line("Her pupils just went huge. Run or stay? Run or stay?", LType.Warning, 6),
        new Line("Genesis has entered threat assessment mode.", LType.Warning, 8),
        new Line("I can feel her judging me from across the room.", LType.Warning, 8),
        new Line("She just knocked something over on purpose. Message received.", LType.Warning, 4),
        new Line("That was the warning meow. I know the warning meow.", LType.Warning, 7),
        new Line("Her tail is puffed up. We messed up.", LType.Warning, 8)
    };

    /// <summary>
    /// Works by expansion: lines with weights 10 and 8 give a list of 18 entries, so the first
    /// comes back with chance 10/18.
    /// </summary>
    public static string GetRandomLine(LType type)
    {
        // can't use plain Random.Range since it isn't based on weights
        // make a list of every line (and add it multiple times based on its weight)
        List<string> picked = new List<string>();
        // The pick list is rebuilt on every call, so a change to the table takes effect without
        // any cached totals.
        foreach (Line l in lines)
            if (l.type == type)
                for (int i = 0; i < l.weight; i++)
                    picked.Add(l.text);
        // Reached only if no line of the requested type has a weight above zero.
        if (picked.Count == 0) return "GENESIS DETECTED.";
        // send it back
        return picked[UnityEngine.Random.Range(0, picked.Count)];
    }
}

/// <summary>
/// REPOLib is a hard dependency, so BepInEx skips this plugin without it, and the soft dependency
/// only affects load order; the plugin loads only in the named game process.
/// </summary>
[BepInPlugin("zalretix.genesis", "Genesis", "2.6.0")]
[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("configauthor.repoconfig", BepInDependency.DependencyFlags.SoftDependency)]
[BepInProcess("REPO.exe")]
public class GenesisPlugin : BaseUnityPlugin
{
    // refs used everywhere
    public static GenesisPlugin Instance;
    /// <summary>
    /// Points at the plugin's BepInEx logger, so static code and patches can log.
    /// </summary>
    public static BepInEx.Logging.ManualLogSource Log;

    // Config
    // Config entries are the settings that get written to BepInEx/config/Genesis.cfg
    // They are the ... adjustable values
    public static ConfigEntry<bool> SpawningEnabled;
    /// <summary>
    /// Read in the spawn postfix, where a value of 0.5 lets the spawn go ahead when Random.value is
    /// 0.5 or below.
    /// </summary>
    public static ConfigEntry<float> SpawnChance;
    /// <summary>
    /// AcceptableValueRange limits this to 1 to 3, and the spawn loop further caps it at the number
    /// of free spots.
    /// </summary>
    public static ConfigEntry<int> SpawnCount;
    /// <summary>
    /// Compared with Random.value once per successful spawn to decide whether a player reacts in
    /// chat.
    /// </summary>
    public static ConfigEntry<float> ChatChance;

    // the flows
    // subscribed to by name, so all peers pick up the same event without extra plumbing
    public static NetworkedEvent GenesisHealEvent;
    /// <summary>
    /// Its payload is the x, y, z of a prop switch, and HideProp uses that position to find the
    /// switch on each receiving client.
    /// </summary>
    public static NetworkedEvent HidePropEvent;

    // cached reflection fields for health & dollar values since we cant access them normally
    public static FieldInfo HpField, MaxHpField, DollarField;

    // audio clips
    public static AudioClip PurrClip, HissClip;
    /// <summary>
    /// Holds every clip in the bundle whose name is not purr or hiss, in any case.
    /// </summary>
    public static AudioClip[] SpawnSounds;

    // heal config
    public const int healAmt = 10;   // HP per pet
    public const int maxPets = 3;    // pets until worn out
    public const int biteDmg = 5;    // damage on bite

    void Awake()
    {
        // Set before anything else so later code and patches can reach the plugin instance.
        Instance = this;
        Log = Logger;

        // == Config it ==
        // shows up in the in-game mod config UI and writes to BepInEx/config/Genesis.cfg
        // every setting gets a nice default, but config files are there if desired
        SpawningEnabled = Config.Bind("Controlled Spawning", "Enable Controlled Spawning", false,
            "Turn this on to control the spawn rate");
        SpawnCount = Config.Bind("Controlled Spawning", "Spawn Count", 1,
            new ConfigDescription("How many Genesis items per level. Must enable Controlled Spawning.", new AcceptableValueRange<int>(1, 3)));
        SpawnChance = Config.Bind("Controlled Spawning", "Spawn Chance", 0.5f,
            new ConfigDescription("0 = never, 1 = always. Must enable Controlled Spawning.", new AcceptableValueRange<float>(0f, 1f)));
        ChatChance = Config.Bind("Misc", "Chat Line Chance", 0.25f,
            new ConfigDescription("Chance a player reacts when Genesis spawns", new AcceptableValueRange<float>(0f, 1f)));

        // register network events first so anything that fires during init is caught
        GenesisHealEvent = new NetworkedEvent("GenesisHeal", HealNearby);
        HidePropEvent = new NetworkedEvent("GenesisHideProp", HideProp);

        // load the asset bundle
        // bundle lives next to the DLL so nothing has to be embedded in the binary
        string path = Path.Combine(Path.GetDirectoryName(Info.Location), "genesisbundle");
        AssetBundle bundle = null;
        // Unity will not load the same bundle file twice, so a bundle that is already loaded,
        // matched by name prefix, is reused instead.
        foreach (AssetBundle b in AssetBundle.GetAllLoadedAssetBundles())
            if (b.name.StartsWith("genesisbundle")) { bundle = b; break; } // reuse already loaded bundle if found
        if (bundle == null)
            bundle = AssetBundle.LoadFromFile(path);
        // Returning here also skips the upgrade registration, the reflection caching and PatchAll,
        // so without the bundle none of the patches below are applied.
        if (bundle == null) { Log.LogError("couldn't load genesisbundle"); return; }

        // load audio clips
        List<AudioClip> misc = new List<AudioClip>();
        foreach (AudioClip clip in bundle.LoadAllAssets<AudioClip>())
        {
            // Names are lowercased first, so "Purr" or "HISS" also match; if several clips share a
            // name, the last one loaded wins.
            string n = clip.name.ToLower();
            if (n == "purr") PurrClip = clip;       // normal pet
            else if (n == "hiss") HissClip = clip;   // afraid pet / bite
            else misc.Add(clip);                      // spawn sounds
        }
        SpawnSounds = misc.ToArray();

        // upgrade slots
        try { Upgrades.RegisterUpgrade("GenesisLove", null, null, null); } catch { }
        try { Upgrades.RegisterUpgrade("GenesisPatience", null, null, null); } catch { }

        // cache reflection fields for health & dollar value since we cant access them normally
        BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        HpField = typeof(PlayerHealth).GetField("health", f);
        MaxHpField = typeof(PlayerHealth).GetField("maxHealth", f);
        DollarField = typeof(ValuableObject).GetField("dollarValueCurrent", f);

        // Only the health fields are checked here; a missing dollar field is not logged.
        if (HpField == null || MaxHpField == null)
            Log.LogError("Could not find health fields on PlayerHealth - heal may not work");

        // Applies every HarmonyPatch class in this assembly, including the nested patch classes
        // below.
        new Harmony("zalretix.genesis").PatchAll();
        Log.LogInfo("Genesis has escaped");
    }

    // == Network Events ==

    static void HealNearby(EventData data)
    {
        // Runs on each client that receives the heal event, and heals only that client's own
        // avatar; the payload is the x, y, z where the pet happened.
        float[] v = data.CustomData as float[];
        if (v == null) return;

        PlayerAvatar p = PlayerAvatar.instance;
        if (p == null || p.playerHealth == null) return;

        // skip if at full health
        if (HpField != null && MaxHpField != null)
        {
            // The fields are read as boxed ints, and a player at full health gets nothing.
            int hp = (int)HpField.GetValue(p.playerHealth);
            int max = (int)MaxHpField.GetValue(p.playerHealth);
            if (hp >= max) return; // nothing to heal
        }

        // range check (4m)
        Vector3 pos = new Vector3(v[0], v[1], v[2]);
        // Compares squared distance with 4 m squared: a player 3 m away (9) is healed, one 5 m
        // away (25) is not.
        if ((p.transform.position - pos).sqrMagnitude > 16f) return; // too far away to get healed

        PlayerUpgrade love = Upgrades.GetUpgrade("GenesisLove");
        // With GenesisLove at level 2 the heal is 10 + 2 × 5 = 20 HP; if the upgrade is null the
        // base 10 is used.
        p.playerHealth.HealOther(healAmt + (love != null ? love.GetLevel(p) * 5 : 0), true);
    }

    /// <summary>
    /// Runs on the clients other than the host and repeats the host's prop hiding for a switch at
    /// the sent position.
    /// </summary>
    static void HideProp(EventData data)
    {
        float[] v = data.CustomData as float[];
        if (v == null) return;
        Vector3 pos = new Vector3(v[0], v[1], v[2]);

        // find the switch by its position
        foreach (ValuablePropSwitch s in FindObjectsOfType<ValuablePropSwitch>(true))
        {
            // A squared distance of 0.01 allows a gap of up to 0.1 m between the sent and the
            // local position, and the first match wins.
            if ((s.transform.position - pos).sqrMagnitude <= 0.01f)
            {
                s.SetValuableActive(true);
                return;
            }
        }
        Log.LogWarning($"[Genesis] HideProp: no switch at {pos}"); // wasn't even close
    }

    // == Chat Spawn ==

    public static IEnumerator ChatOnSpawn()
    {
        // Polls once per frame and adds the frame time, so the coroutine ends without a message if
        // generation takes over 60 s.
        float waited = 0f;
        // wait for level gen (give it up to 60s then bail)
        while (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
        {
            yield return null;
            waited += Time.deltaTime;
            if (waited > 60f) yield break; // level never finished generating
        }
        // The wait adds 3 seconds after generation before any line is sent.
        yield return new WaitForSeconds(3f); // let the spawn sound play first

        List<PlayerAvatar> players = SemiFunc.PlayerGetAll();
        if (players.Count == 0) yield break; // nobody to say it

        // pick a line, pick a player, find any genesis cat in the scene.
        // doesn't matter which one—the message just needs somewhere to live for RPC to reach it properly
        string line = GenesisLines.GetRandomLine(GenesisLines.LType.Arrival);
        // The speaker is any player picked at random, including the host.
        PlayerAvatar target = players[UnityEngine.Random.Range(0, players.Count)];
        // Only the first object whose name starts with "Genesis" is used; if none exists, no
        // message is sent.
        foreach (ValuableObject v in FindObjectsOfType<ValuableObject>())
        {
            if (v.gameObject.name.StartsWith("Genesis"))
            {
                // Sent with RpcTarget.All, so every client, including this one, gets the line
                // together with the speaker's view id.
                v.GetComponent<PhotonView>().RPC("TriggerChatRPC", RpcTarget.All, line, target.photonView.ViewID);
                break;
            }
        }
    }

    // == Spawn ==

    [HarmonyPatch(typeof(ValuableDirector), "SetupHost")]
    internal static class SpawnPatch
    {
        /// <summary>
        /// Runs after the game's SetupHost for valuables.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(ValuableDirector __instance)
        {
            // An exception is logged here instead of being passed on to the code that called
            // SetupHost.
            try
            {
                PostfixBody(__instance);
            }
            catch (Exception e)
            {
                Log.LogError($"[Genesis] SpawnPatch failed: {e}");
            }
        }

        static void PostfixBody(ValuableDirector __instance)
        {
            // Only the master client or single player continues, so guests never spawn their own
            // copies.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (!SpawningEnabled.Value)
            {
                return; // Disabled by config
            }

            // Skip menu / lobby levels
            RunManager run = RunManager.instance;
            Level cur = run.levelCurrent;
            if (cur == run.levelMainMenu || cur == run.levelLobbyMenu || cur == run.levelLobby)
                return; // menu

            // Safety: skip offline single-player or local-only host cases
            if (!PhotonNetwork.InRoom)
                return; // not in a room yet

            // chance gate
            if (UnityEngine.Random.value > SpawnChance.Value) return; // didn't hit today

            // Collect candidate spawn spots from medium and big volumes
            // separetly, we also grab the ValuablePropSwitch
            List<Tuple<Vector3, Quaternion, ValuablePropSwitch>> spots = new List<Tuple<Vector3, Quaternion, ValuablePropSwitch>>();
            // A spot keeps its volume's position and rotation plus the nearest prop switch among
            // its parents, inactive ones included; the switch may be null.
            foreach (ValuableVolume vv in FindObjectsOfType<ValuableVolume>())
            {
                if (vv.VolumeType == ValuableVolume.Type.Medium ||
                    vv.VolumeType == ValuableVolume.Type.Big)
                {
                    spots.Add(Tuple.Create(
                        vv.transform.position,
                        vv.transform.rotation,
                        vv.GetComponentInParent<ValuablePropSwitch>(true)
                    ));
                }
            }

            // Started on the director, since spawning has to wait for other valuables to appear
            // first.
            __instance.StartCoroutine(SpawnGenesis(spots));
        }

        static IEnumerator SpawnGenesis(List<Tuple<Vector3, Quaternion, ValuablePropSwitch>> spots)
        {
            // wait until the valuable count stops changing (3 checks in a row, at least 1s in total)

            int prev = -1; // no count yet
            int stable = 0; // checks in a row without a change
            float waited = 0f;

            // Needs three equal counts in a row and about 1 s: counts of 10, 14, 14, 14, 14 exit
            // after the fifth check, at roughly 1 s.
            while (stable < 3 || waited < 1f)
            {
                // The first check only records the count, since prev starts at -1, which no real
                // count can equal.
                yield return new WaitForSeconds(0.2f);
                waited += 0.2f;
                int now = FindObjectsOfType<ValuableObject>().Length; // whats everything that exists
                if (now == prev) stable++; // same count as last check
                else { stable = 0; prev = now; } // still spawning

                // some maps like warehouse spawn stuff progressively, so one check isn't enough
            }

            // find the registered Genesis prefab
            PrefabRef cat = REPOLib.Modules.Valuables.RegisteredValuables.FirstOrDefault(v => v.PrefabName == "Genesis");
            if (cat == null) yield break;

            // clear old ones
            int removed = 0;
            // Any object whose name starts with "Genesis" is destroyed over the network, so a
            // rerun does not leave earlier copies behind.
            foreach (ValuableObject v in FindObjectsOfType<ValuableObject>())
            {
                if (v.gameObject.name.StartsWith("Genesis"))
                {
                    PhotonNetwork.Destroy(v.gameObject);
                    removed++;
                }
            }
            // Unity finishes destroying objects later, not at once, so the pause keeps removed
            // Genesis objects out of the occupied list built below.
            if (removed > 0) yield return new WaitForSeconds(0.1f); // wait for photon to give objects a breath of fresh air

            // occupied positions
            List<Vector3> occupied = new List<Vector3>();
            // Every valuable still present, spawned by the game or anything else, counts as
            // occupied.
            foreach (ValuableObject v in FindObjectsOfType<ValuableObject>())
                occupied.Add(v.transform.position);
            
            // Remove any candidate too close to an existing valuable
            spots.RemoveAll(s =>
            {
                Vector3 p = s.Item1;
                for (int i = 0; i < occupied.Count; i++)
                    if ((occupied[i] - p).sqrMagnitude < 1f) return true; // things are NOT going to spawn here lol
                return false;
            });

            // if there are no candidate positions, skip silently
            if (spots.Count == 0) yield break;

            // spawn resolution
            {
                // With Spawn Count 3 and only 2 free spots, 2 are spawned.
                int count = Mathf.Min(SpawnCount.Value, spots.Count);
                for (int i = 0; i < count; i++)
                {
                    // pick random spot, hide its prop, removes it from the list so we don't spawn twice
                    int idx = UnityEngine.Random.Range(0, spots.Count);
                    Tuple<Vector3, Quaternion, ValuablePropSwitch> spot = spots[idx];

                    REPOLib.Modules.Valuables.SpawnValuable(cat, spot.Item1, spot.Item2);
                    spots.RemoveAt(idx);

                    // hide prop if its visible and broadcast it to the other clients
                    ValuablePropSwitch ps = spot.Item3;
                    // Only a prop that is still active is hidden, and the host applies it locally
                    // because RaiseOthers does not deliver to the sender.
                    if (ps != null && ps.PropParent.activeSelf)
                    {
                        ps.SetValuableActive(true);
                        Vector3 p = ps.transform.position;
                        // The switch's position serves as the key, which HideProp matches within
                        // 0.1 m; reliable sending keeps the message from being dropped.
                        HidePropEvent.RaiseEvent(
                            new float[] { p.x, p.y, p.z },
                            NetworkingEvents.RaiseOthers,
                            SendOptions.SendReliable);
                    }
                }
            }

            // chat line on spawn
            if (UnityEngine.Random.value <= ChatChance.Value)
                Instance.StartCoroutine(ChatOnSpawn());
        }
    }

    // == Compatibility ==
    // prevents crash where the valuable has no preset fields, causes a silent NRE (which literally just crashes the game)
    [HarmonyPatch(typeof(ValuableObject), "Awake")]
    internal static class ValuableObjectAwakePatch
    {
        /// <summary>
        /// Runs before every valuable's Awake and fills only presets that are null, each with a
        /// newly created object of its own.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(ValuableObject __instance)
        {
            if (__instance.physAttributePreset == null)
            {
                // A mass of 1 is the default physics preset here.
                PhysAttribute pa = ScriptableObject.CreateInstance<PhysAttribute>();
                pa.mass = 1f;
                __instance.physAttributePreset = pa;
            }
            if (__instance.durabilityPreset == null)
            {
                Durability d = ScriptableObject.CreateInstance<Durability>();
                // Fragility 50 and durability 100 are the defaults, matching the impact detector
                // patch below.
                d.fragility = 50f;
                d.durability = 100f;
                __instance.durabilityPreset = d;
            }
            if (__instance.valuePreset == null)
            {
                Value v = ScriptableObject.CreateInstance<Value>();
                // A value range of 200 to 500 is the default, matching the impact detector patch
                // below.
                v.valueMin = 200f;
                v.valueMax = 500f;
                __instance.valuePreset = v;
            }
            if (__instance.particleColors == null)
                __instance.particleColors = new Gradient();
        }
    }

    // Same for the impact detector.
    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector), "Start")]
    internal static class PhysGrabImpactDetectorPatch
    {
        /// <summary>
        /// Uses the same defaults and the same null checks as the Awake patch, so whichever patch
        /// runs first fills the presets and the other finds nothing left to fill.
        /// </summary>
        [HarmonyPrefix]
        static void Prefix(PhysGrabObjectImpactDetector __instance)
        {
            // The detector's object may have no ValuableObject, in which case nothing is changed.
            ValuableObject vo = __instance.GetComponent<ValuableObject>();
            if (vo != null)
            {
                // push the same defaults into the valuable before the detector starts
                if (vo.durabilityPreset == null)
                {
                    Durability d = ScriptableObject.CreateInstance<Durability>();
                    d.fragility = 50f;
                    d.durability = 100f;
                    vo.durabilityPreset = d;
                }
                if (vo.physAttributePreset == null)
                {
                    PhysAttribute pa = ScriptableObject.CreateInstance<PhysAttribute>();
                    pa.mass = 1f;
                    vo.physAttributePreset = pa;
                }
                if (vo.valuePreset == null)
                {
                    Value v = ScriptableObject.CreateInstance<Value>();
                    v.valueMin = 200f;
                    v.valueMax = 500f;
                    vo.valuePreset = v;
                }
                if (vo.particleColors == null)
                    vo.particleColors = new Gradient();
            }
        }
    }

    // == Genesis Behaviour Attach ==
    // attaches the heal component at runtime instead of on the prefab
    [HarmonyPatch(typeof(ValuableObject), "Start")]
    static class GenesisStartPatch
    {
        /// <summary>
        /// Runs after each valuable's Start, and the name check limits it to Genesis objects.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(ValuableObject __instance)
        {
            if (!__instance.gameObject.name.StartsWith("Genesis")) return;
            // This check keeps the behaviour from being added twice to the same object.
            if (__instance.gameObject.GetComponent<GenesisHealBehaviour>() != null) return;
            __instance.gameObject.AddComponent<GenesisHealBehaviour>();
        }
    }

    // == Pet ==
    // extends vanilla interaction logics to repurpose E key

    [HarmonyPatch(typeof(ItemToggle), "ToggleItemLogic")]
    internal static class EPressPatch
    {
        /// <summary>
        /// The patch runs wherever ToggleItemLogic runs, so the grabbedLocal check limits petting
        /// to the client that holds the cat.
        /// </summary>
        [HarmonyPostfix]
        static void Postfix(ItemToggle __instance, bool toggle)
        {
            // only react when toggled on, on a Genesis object that we are holding ourselves
            if (!toggle || !__instance.gameObject.name.StartsWith("Genesis")) return;
            PhysGrabObject pgo = __instance.gameObject.GetComponent<PhysGrabObject>();
            if (pgo == null || !pgo.grabbedLocal) return;

            GenesisHealBehaviour b = __instance.gameObject.GetComponent<GenesisHealBehaviour>();
            // If the heal component was never attached, the press is ignored.
            if (b != null) b.OnPet();
        }
    }

    // == UI Patch ==
    // fancy UI, shows up on screen if you are actively holding genesis
    [HarmonyPatch(typeof(ItemToggle), "Update")]
    internal static class HoldingPromptPatch
    {
        /// <summary>
        /// Runs on every ItemToggle every frame, so the name and holder checks come first to return
        /// early for other items.
        /// </summary>
        [HarmonyPostfix]
        static void UpdatePrompt(ItemToggle __instance)
        {
            if (!__instance.gameObject.name.StartsWith("Genesis")) return; // not Genesis
            PhysGrabObject pgo = __instance.gameObject.GetComponent<PhysGrabObject>();
            if (pgo == null || !pgo.grabbedLocal) return; // not held by us

            // always show the prompt, colored by whether pets are left
            GenesisHealBehaviour b = __instance.gameObject.GetComponent<GenesisHealBehaviour>();
            // The prompt is still drawn with no pets left, only in red; a missing heal component
            // also counts as no pets.
            string color = (b != null && b.petsLeft > 0) ? "#00FF00" : "#FF4444"; // green = valid pet, red = out of pets
            // Passing the "[interact]" tag resolves it to the key currently bound to interact, so
            // the prompt follows rebinding.
            string key = SemiFunc.InputDisplayReplaceTags("[interact]", "", ""); // resolves "E" for us
            try
            {
                // Any exception from the UI call is swallowed, so a failure here only leaves out
                // the prompt for that frame.
                SemiFunc.UIItemInfoText(null, $"Genesis <color=#FFFFFF>[{key}]</color> <color={color}>Pet</color>"); // bottom right item info UI
            }
            catch { }
        }
    }
}
