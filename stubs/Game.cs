// Stand-in for the game's own types that the plug-in calls. The methods that the plug-in patches
// (SetupHost, Awake, Start, ToggleItemLogic, Update) are real methods, never inlined, so that
// Harmony's patches run when the game would call them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Item : ScriptableObject { }
public class Level : ScriptableObject { }
public class PhysAttribute : ScriptableObject { public float mass; }
public class Durability : ScriptableObject { public float fragility, durability; }
public class Value : ScriptableObject { public float valueMin, valueMax; }

public class ValuableDirector : MonoBehaviour
{
    /// <summary>The host's valuable setup; the level's valuables are already in place here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupHost() => Debug.Log($"[Game] SetupHost: {FindObjectsOfType<ValuableObject>().Length} valuables");
}

public class ValuableObject : MonoBehaviour
{
    public PhysAttribute physAttributePreset;
    public Durability durabilityPreset;
    public Value valuePreset;
    public Gradient particleColors;
    private float dollarValueCurrent;
    public float mass;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { mass = physAttributePreset.mass; }

    /// <summary>Rolls the value from the preset's range.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { dollarValueCurrent = Random.Range(valuePreset.valueMin, valuePreset.valueMax); }
}

public class ValuableVolume : MonoBehaviour
{
    public enum Type { Small, Medium, Big }
    public Type VolumeType;
}

public class ValuablePropSwitch : MonoBehaviour
{
    public GameObject PropParent;
    /// <summary>True shows the valuable's spot and hides the prop standing there.</summary>
    public void SetValuableActive(bool value) => PropParent.SetActive(!value);
}

public class PhysGrabObject : MonoBehaviour { public bool grabbedLocal; }

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public float fragility;
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { fragility = GetComponent<ValuableObject>()?.durabilityPreset.fragility ?? 0f; }
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;

    /// <summary>The holder's interact press: flips the toggle.</summary>
    public void ToggleItem() => ToggleItemLogic(!toggleState);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ToggleItemLogic(bool toggle) { toggleState = toggle; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }
}

public class PlayerHealth : MonoBehaviour
{
    private int health = 100;
    private int maxHealth = 100;

    public void Hurt(int damage, bool savingGrace)
    {
        health = System.Math.Max(0, health - damage);
        Debug.Log($"[Game] {name} hurt {damage}: {health}/{maxHealth}");
    }

    public void HealOther(int healAmount, bool effect)
    {
        health = System.Math.Min(maxHealth, health + healAmount);
        Debug.Log($"[Game] {name} healed {healAmount}: {health}/{maxHealth}");
    }
}

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>This client's own avatar.</summary>
    public static PlayerAvatar instance;
    public PhotonView photonView => GetComponent<PhotonView>();
    public PlayerHealth playerHealth => GetComponent<PlayerHealth>();
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public Level levelCurrent, levelMainMenu, levelLobbyMenu, levelLobby;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
}

public class ChatManager : MonoBehaviour
{
    public enum PossessChatID { None, Ready }
    public static ChatManager instance;
    /// <summary>The lines that the local avatar said.</summary>
    public readonly List<string> Said = new List<string>();
    readonly List<string> scheduled = new List<string>();

    public void PossessChatScheduleStart(int messagePrio) => scheduled.Clear();
    public void PossessChat(PossessChatID id, string message, float typingSpeed, Color color) => scheduled.Add(message);

    public void PossessChatScheduleEnd()
    {
        foreach (string line in scheduled) Debug.Log($"[Chat] {PlayerAvatar.instance?.name}: {line}");
        Said.AddRange(scheduled);
        scheduled.Clear();
    }
}

public static class SemiFunc
{
    /// <summary>The last text drawn in the item info corner.</summary>
    public static string ItemInfoText;

    public static bool IsMultiplayer() => PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    public static List<PlayerAvatar> PlayerGetAll() => Object.FindObjectsOfType<PlayerAvatar>().ToList();
    public static PlayerAvatar PlayerAvatarGetFromPhotonID(int photonID) => PlayerGetAll().FirstOrDefault(p => p.photonView.ViewID == photonID);
    public static string InputDisplayReplaceTags(string text, string prefix, string suffix) => text.Replace("[interact]", prefix + "E" + suffix);
    public static void UIItemInfoText(object itemAttributes, string message) { ItemInfoText = message; }
}
