// The start: does the loader's and the game's part, as no loader or game runs here.
using System;
using System.Linq;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

// The first argument seeds UnityEngine.Random, or 7 if there is none, so every roll drawn through
// it repeats from run to run. int.Parse throws on an argument that is not a whole number.
UnityEngine.Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 7);

// The loader: adds the plug-in (its Awake runs) and REPOLib's registration of the Genesis prefab.
GenesisPlugin plugin = new GameObject("BepInEx").AddComponent<GenesisPlugin>();
// This sets KeepOnLoad on the plug-in's object, so Engine.Clear, which stands for a scene load,
// leaves the object and its coroutines in place.
UnityEngine.Object.DontDestroyOnLoad(plugin);
// Config.Entries holds ConfigEntry<T> with mixed T, so each entry is read through dynamic to get
// Section, Key and Value without naming its type.
foreach (object e in plugin.Config.Entries)
{
    dynamic entry = e;
    Console.WriteLine($"config {entry.Section} / {entry.Key} = {entry.Value}");
}
Console.WriteLine($"clips: purr={GenesisPlugin.PurrClip?.name} hiss={GenesisPlugin.HissClip?.name} spawn={string.Join(",", GenesisPlugin.SpawnSounds.Select(c => c.name))}");
// These setters pass through each entry's range clamp. A Spawn Count of 2 stays under the cap of 3
// that Config_defaults_and_ranges checks.
GenesisPlugin.SpawningEnabled.Value = true;
GenesisPlugin.SpawnChance.Value = 1f;
GenesisPlugin.SpawnCount.Value = 2;
GenesisPlugin.ChatChance.Value = 1f;

// The prefab is made inactive before its components go on, so AddComponent wakes none of them.
// Instantiate later copies them into an active clone, and only the clone's components get Awake.
GameObject prefab = new GameObject("Genesis");
prefab.SetActive(false);
// AddComponent<T> needs its type at compile time, so each listed type is added by closing the
// generic method through reflection.
foreach (Type t in new[] { typeof(PhotonView), typeof(ValuableObject), typeof(PhysGrabObject), typeof(ItemToggle), typeof(PhysGrabObjectImpactDetector) })
    typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t).Invoke(prefab, null);
Valuables.RegisterValuable(prefab);

// The game: a small level, hosted in a room as master, with two players.
PhotonNetwork.InRoom = true;
PhotonNetwork.IsMasterClient = true;
RunManager run = new GameObject("RunManager").AddComponent<RunManager>();
RunManager.instance = run;
// This is a fresh Level that matches none of the menu or lobby levels, which stay null. The tests
// stand in for a lobby by setting levelLobby to this same object.
run.levelCurrent = ScriptableObject.CreateInstance<Level>();
LevelGenerator.Instance = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
LevelGenerator.Instance.Generated = true;
ChatManager.instance = new GameObject("ChatManager").AddComponent<ChatManager>();
// The local player is created first, so it gets the first ViewID. The remote player stands 30 m
// away.
PlayerAvatar local = Player("Local", 0f);
Player("Remote", 30f);
PlayerAvatar.instance = local;
for (int i = 0; i < 3; i++)
{
    ValuablePropSwitch sw = new GameObject($"PropSwitch{i}").AddComponent<ValuablePropSwitch>();
    sw.transform.position = new Vector3(10f * i, 0f, 5f);
    sw.PropParent = new GameObject($"Prop{i}");
    ValuableVolume vol = new GameObject($"Volume{i}").AddComponent<ValuableVolume>();
    // Trace: i 0 gives Medium, 1 gives Big and 2 gives Small. The tests spawn only at medium and
    // big spots, so the small spot at x 20 is left out.
    vol.VolumeType = i == 2 ? ValuableVolume.Type.Small : (i == 0 ? ValuableVolume.Type.Medium : ValuableVolume.Type.Big);
    vol.transform.position = sw.transform.position;
    vol.transform.parent = sw.transform;
}
// These valuables at x -5, -10 and -15 sit on no spot, so the medium and big spots stay free for
// the two Genesis asked for above.
for (int i = 0; i < 3; i++)
{
    GameObject v = new GameObject($"Valuable{i}");
    v.transform.position = new Vector3(-5f * (i + 1), 0f, 0f);
    v.AddComponent<ValuableObject>();
}
ValuableDirector director = new GameObject("ValuableDirector").AddComponent<ValuableDirector>();
director.SetupHost();
Engine.Run(6f);

// Clones are named Genesis(Clone), so the prefix finds them. The prefab itself is inactive, and
// FindObjectsOfType skips inactive objects.
ValuableObject[] cats = UnityEngine.Object.FindObjectsOfType<ValuableObject>().Where(v => v.name.StartsWith("Genesis")).ToArray();
Console.WriteLine($"spawned: {string.Join(", ", cats.Select(c => $"{c.name} at {c.transform.position}"))}");
foreach (ValuablePropSwitch s in UnityEngine.Object.FindObjectsOfType<ValuablePropSwitch>())
    Console.WriteLine($"{s.name}: prop {(s.PropParent.activeSelf ? "shown" : "hidden")}");
Console.WriteLine($"to other peers: {string.Join(", ", NetworkedEvent.SentToOthers.Select(e => e.Name))}");

// Another peer's view: the prop is back until the host's event arrives, and one event misses.
foreach ((string name, object data) in NetworkedEvent.SentToOthers.Where(e => e.Name == "GenesisHideProp").ToArray())
{
    float[] at = (float[])data;
    // First throws if no switch has exactly the x carried in the payload.
    ValuablePropSwitch s = UnityEngine.Object.FindObjectsOfType<ValuablePropSwitch>().First(p => p.transform.position.x == at[0]);
    // Showing the prop first mimics a peer that has not yet received the event, so the printed
    // state shows what the event alone does.
    s.PropParent.SetActive(true);
    GenesisPlugin.HidePropEvent.ReceiveFromOther(data);
    Console.WriteLine($"other peer: {s.name} prop {(s.PropParent.activeSelf ? "shown" : "hidden")}");
}
GenesisPlugin.HidePropEvent.ReceiveFromOther(new float[] { 99f, 0f, 0f });

// The local player holds a Genesis and presses interact.
ValuableObject cat = cats[0];
local.transform.position = cat.transform.position;
local.playerHealth.Hurt(60, false);
cat.GetComponent<PhysGrabObject>().grabbedLocal = true;
Engine.Step(0.1f);
Console.WriteLine($"prompt: {SemiFunc.ItemInfoText}");
GenesisHealBehaviour pet = cat.GetComponent<GenesisHealBehaviour>();
// Each ToggleItem flips the toggle, so presses 1, 3, 5, 7 and 9 turn it on and the even presses
// turn it off. The tests count a pet only when the toggle turns on while held.
for (int i = 0; i < 10; i++)
{
    cat.GetComponent<ItemToggle>().ToggleItem();
    Engine.Run(1.5f);
    // DollarField reads the private dollarValueCurrent through reflection, and F0 rounds it to
    // whole dollars.
    Console.WriteLine($"press {i + 1}: pets left {pet.petsLeft}, value {GenesisPlugin.DollarField.GetValue(cat):F0}");
}
Console.WriteLine($"prompt: {SemiFunc.ItemInfoText}");
// 200 one-second frames leave room for meows, which the tests expect every 30 to 90 seconds on the
// host.
Engine.Run(200f, 1f);
Console.WriteLine($"clips played: {string.Join(", ", AudioSource.Played)}");
Console.WriteLine($"chat lines: {string.Join(" | ", ChatManager.instance.Said)}");

// PhotonView goes on before PlayerAvatar so that its Awake sets the ViewID. PlayerAvatar's
// photonView and playerHealth look these components up on every read.
static PlayerAvatar Player(string name, float x)
{
    GameObject g = new GameObject(name);
    g.transform.position = new Vector3(x, 0f, 0f);
    g.AddComponent<PhotonView>();
    g.AddComponent<PlayerHealth>();
    return g.AddComponent<PlayerAvatar>();
}
