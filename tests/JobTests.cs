/*
 * xUnit facts drive the plug-in through the Scene helpers and the stub engine, checking its
 * config, spawning at prop spots, prop hiding across peers, default presets, the petting heal and
 * its upgrades, meows and the held prompt. Time passes only through Engine.Step and Engine.Run, so
 * a test steps frames itself before checking anything that Start, Update or a coroutine does. The
 * stubs keep static lists, such as AudioSource.Played, NetworkedEvent.SentToOthers and the upgrade
 * levels, and several asserts expect their exact contents. For that reason every test begins with
 * Scene.New or Scene.Load and resets any upgrade level it raised.
 */
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Genesis(Clone) copies and objects named Genesis by Scene.Valuable both match the prefix, and
    /// inactive objects are skipped.
    /// </summary>
    static ValuableObject[] Cats() => Object.FindObjectsOfType<ValuableObject>().Where(v => v.name.StartsWith("Genesis")).ToArray();

    static ValuableObject HeldCat(PlayerAvatar p)
    {
        // A Genesis at x 1 is marked as held locally, and one frame runs its Start and first
        // Update before the test acts.
        ValuableObject cat = Scene.Valuable("Genesis", 1f);
        cat.GetComponent<PhysGrabObject>().grabbedLocal = true;
        Engine.Step(0.1f);
        return cat;
    }

    /// <summary>
    /// If the toggle is already on, the first flip turns it off, so the second flip always turns it
    /// on, which is what counts as a pet. A frame then follows.
    /// </summary>
    static void Press(ValuableObject cat)
    {
        ItemToggle t = cat.GetComponent<ItemToggle>();
        if (t.toggleState) t.ToggleItem();
        t.ToggleItem();
        Engine.Step(0.1f);
    }

    [Fact]
    public void Load_binds_config_loads_clips_registers_upgrades_and_patches()
    {
        Scene.Load();
        // The first load, made without the bundle file, must log the failure and leave the patches
        // unapplied.
        Assert.Contains("couldn't load genesisbundle", Scene.NoBundleLog);
        Assert.False(Scene.PatchedWithoutBundle);

        Assert.Equal("GenesisHeal", GenesisPlugin.GenesisHealEvent.Name);
        Assert.Equal("GenesisHideProp", GenesisPlugin.HidePropEvent.Name);
        Assert.Equal(("purr", "hiss"), (GenesisPlugin.PurrClip.name, GenesisPlugin.HissClip.name));
        Assert.Equal(new[] { "meow1", "meow2" }, GenesisPlugin.SpawnSounds.Select(c => c.name));
        Assert.NotNull(Upgrades.GetUpgrade("GenesisLove"));
        Assert.NotNull(Upgrades.GetUpgrade("GenesisPatience"));
        Assert.NotNull(GenesisPlugin.HpField);
        Assert.NotNull(GenesisPlugin.DollarField);
        // Owners lists the Harmony ids that patched SetupHost.
        Assert.Contains("zalretix.genesis", Harmony.GetPatchInfo(AccessTools.Method(typeof(ValuableDirector), "SetupHost")).Owners);
    }

    [Fact]
    public void Config_defaults_and_ranges()
    {
        Scene.Load();
        var entries = Scene.FirstConfig.Entries.Cast<dynamic>().ToDictionary(e => (string)e.Key);
        var values = entries.ToDictionary(e => e.Key, e => (object)e.Value.Value);
        Assert.Equal(false, values["Enable Controlled Spawning"]);
        Assert.Equal(1, values["Spawn Count"]);
        Assert.Equal(0.5f, values["Spawn Chance"]);
        Assert.Equal(0.25f, values["Chat Line Chance"]);
        // The dynamic entry converts to the typed ConfigEntry at run time and throws if its T
        // differs.
        ConfigEntry<int> count = entries["Spawn Count"];
        ConfigEntry<float> chance = entries["Spawn Chance"];
        // 5 is clamped to the Spawn Count maximum of 3, and -1 to the Spawn Chance minimum of 0.
        count.Value = 5;
        chance.Value = -1f;
        Assert.Equal((3, 0f), (count.Value, chance.Value));
    }

    [Fact]
    public void Spawn_replaces_old_Genesis_at_free_medium_or_big_spots_and_hides_their_props()
    {
        Scene.New();
        GenesisPlugin.SpawnCount.Value = 3;
        // Of the three spots, only the medium one at x 10 is usable: the vase 0.5 m away occupies
        // the big one, and small spots are never used. So a count of 3 still yields one cat, and
        // the Genesis at x 40 is replaced.
        ValuablePropSwitch medium = Scene.Spot(10f, ValuableVolume.Type.Medium);
        ValuablePropSwitch taken = Scene.Spot(20f, ValuableVolume.Type.Big);
        ValuablePropSwitch small = Scene.Spot(30f, ValuableVolume.Type.Small);
        Scene.Valuable("Vase", 20.5f);
        ValuableObject old = Scene.Valuable("Genesis", 40f);
        // One frame runs Start on the placed valuables before the host setup.
        Engine.Step(0.1f);
        Scene.Setup();

        ValuableObject cat = Assert.Single(Cats());
        Assert.NotSame(old, cat);
        Assert.Equal(10f, cat.transform.position.x);
        Assert.False(medium.PropParent.activeSelf);
        Assert.True(taken.PropParent.activeSelf);
        Assert.True(small.PropParent.activeSelf);
        var sent = Assert.Single(NetworkedEvent.SentToOthers, e => e.Name == "GenesisHideProp");
        Assert.Equal(new[] { 10f, 0f, 0f }, sent.Data);
    }

    [Fact]
    public void Spawn_is_skipped_for_guests_when_off_outside_rooms_in_menus_and_on_a_missed_chance()
    {
        // Each gate breaks one condition in a fresh scene: a guest that is neither master nor
        // offline, spawning turned off, no room, the current level being the lobby, and a chance
        // of 0.
        System.Action[] gates =
        {
            () => PhotonNetwork.OfflineMode = PhotonNetwork.IsMasterClient = false,
            () => GenesisPlugin.SpawningEnabled.Value = false,
            () => PhotonNetwork.InRoom = false,
            () => RunManager.instance.levelLobby = RunManager.instance.levelCurrent,
            () => GenesisPlugin.SpawnChance.Value = 0f,
        };
        foreach (System.Action gate in gates)
        {
            Scene.New();
            Scene.Spot(10f, ValuableVolume.Type.Medium);
            gate();
            Scene.Setup();
            Assert.Empty(Cats());
        }
    }

    [Fact]
    public void Spawn_count_is_capped_by_the_free_spots()
    {
        Scene.New();
        GenesisPlugin.SpawnCount.Value = 2;
        // Three free big spots at x 0, 10 and 20, against a count of 2, give two cats and two hide
        // events.
        for (int i = 0; i < 3; i++) Scene.Spot(10f * i, ValuableVolume.Type.Big);
        Scene.Setup();
        Assert.Equal(2, Cats().Length);
        Assert.Equal(2, NetworkedEvent.SentToOthers.Count(e => e.Name == "GenesisHideProp"));
    }

    [Fact]
    public void HideProp_hides_the_switch_within_a_tenth_of_a_metre_only()
    {
        Scene.New();
        ValuablePropSwitch near = Scene.Spot(10f, ValuableVolume.Type.Medium);
        ValuablePropSwitch far = Scene.Spot(20f, ValuableVolume.Type.Medium);
        // x 10.05 is 0.05 m from the near switch, inside a tenth of a metre, while x 20.2 is 0.2 m
        // from the far one, outside it.
        GenesisPlugin.HidePropEvent.ReceiveFromOther(new[] { 10.05f, 0f, 0f });
        GenesisPlugin.HidePropEvent.ReceiveFromOther(new[] { 20.2f, 0f, 0f });
        Assert.False(near.PropParent.activeSelf);
        Assert.True(far.PropParent.activeSelf);
    }

    [Fact]
    public void Arrival_line_is_said_after_generation_and_a_delay()
    {
        Scene.New();
        GenesisPlugin.ChatChance.Value = 1f;
        // With generation unfinished at setup, the line must not come within 3.5 s of Generated
        // turning true, but must come by 5 s. ChatChance 1 makes it certain.
        LevelGenerator.Instance.Generated = false;
        Scene.Spot(10f, ValuableVolume.Type.Medium);
        Scene.Setup(2f);
        LevelGenerator.Instance.Generated = true;
        Engine.Run(3.5f);
        Assert.Empty(ChatManager.instance.Said);
        Engine.Run(1.5f);
        Assert.Single(ChatManager.instance.Said);
    }

    [Fact]
    public void Missing_presets_are_filled_with_defaults()
    {
        Scene.New();
        ValuableObject v = Scene.Valuable("Vase", 0f);
        Engine.Step(0.1f);
        // The expected defaults are mass 1, fragility 50, durability 100, and a value rolled
        // between 200 and 500.
        Assert.Equal((1f, 50f, 100f), (v.physAttributePreset.mass, v.durabilityPreset.fragility, v.durabilityPreset.durability));
        Assert.InRange(Scene.Dollars(v), 200f, 500f);
        Assert.NotNull(v.particleColors);

        GameObject g = new GameObject("Crate");
        ValuableObject late = g.AddComponent<ValuableObject>();
        // The preset is cleared after Awake, so the fragility of 50 must be supplied again by the
        // time the detector's Start reads it in the next frame.
        late.durabilityPreset = null;
        g.AddComponent<PhysGrabObjectImpactDetector>();
        Engine.Step(0.1f);
        Assert.Equal(50f, g.GetComponent<PhysGrabObjectImpactDetector>().fragility);
    }

    [Fact]
    public void Heal_behaviour_is_attached_once_to_Genesis_with_the_players_patience()
    {
        PlayerAvatar p = Scene.New();
        PlayerAvatar other = Scene.Player(5f);
        // The levels are set before the frames that attach the behaviour and reset afterwards,
        // since the upgrade registry is static. With these levels, 6 pets are expected.
        Upgrades.GetUpgrade("GenesisPatience").SetLevel(p, 1);
        Upgrades.GetUpgrade("GenesisPatience").SetLevel(other, 2);
        ValuableObject cat = Scene.Valuable("Genesis(Clone)", 0f);
        ValuableObject vase = Scene.Valuable("Vase", 5f);
        Engine.Run(0.3f);
        Upgrades.GetUpgrade("GenesisPatience").SetLevel(p, 0);
        Upgrades.GetUpgrade("GenesisPatience").SetLevel(other, 0);
        Assert.Equal(6, cat.GetComponent<GenesisHealBehaviour>().petsLeft);
        Assert.Null(vase.GetComponent<GenesisHealBehaviour>());
    }

    [Fact]
    public void Petting_heals_spends_a_pet_and_about_half_the_value()
    {
        PlayerAvatar p = Scene.New();
        ValuableObject cat = HeldCat(p);
        // Trace: from 50 health, three pets bring it to 80, 10 each. They spend all 3 pets, cut
        // the value to half its start within two decimals, and play a purr each.
        p.playerHealth.Hurt(50, false);
        float start = Scene.Dollars(cat);
        for (int i = 0; i < 3; i++) Press(cat);
        Assert.Equal(80, Scene.Health(p));
        Assert.Equal(0, cat.GetComponent<GenesisHealBehaviour>().petsLeft);
        Assert.Equal(start / 2, Scene.Dollars(cat), 2);
        Assert.Equal(new[] { "purr", "purr", "purr" }, AudioSource.Played);
    }

    [Fact]
    public void Petting_at_full_health_spends_nothing_and_out_of_pets_bites_harder_with_love()
    {
        PlayerAvatar p = Scene.New();
        ValuableObject cat = HeldCat(p);
        GenesisHealBehaviour b = cat.GetComponent<GenesisHealBehaviour>();
        // At full health a press spends no pet and plays nothing, leaving the starting 3.
        Press(cat);
        Assert.Equal(3, b.petsLeft);
        Assert.Empty(AudioSource.Played);

        // With no pets left and Love at level 2, a press takes 15 from full health and plays a
        // hiss.
        b.petsLeft = 0;
        Upgrades.GetUpgrade("GenesisLove").SetLevel(p, 2);
        Press(cat);
        Upgrades.GetUpgrade("GenesisLove").SetLevel(p, 0);
        Assert.Equal(85, Scene.Health(p));
        Assert.Equal(new[] { "hiss" }, AudioSource.Played);
    }

    [Fact]
    public void Petting_needs_the_cat_held_locally_and_the_toggle_turned_on()
    {
        PlayerAvatar p = Scene.New();
        ValuableObject cat = HeldCat(p);
        p.playerHealth.Hurt(50, false);
        // Trace: the first flip, while held, turns the toggle on and heals 50 to 60. The second
        // flip turns it off, and the third turns it on after release and heals nothing.
        cat.GetComponent<ItemToggle>().ToggleItem();
        cat.GetComponent<ItemToggle>().ToggleItem();
        cat.GetComponent<PhysGrabObject>().grabbedLocal = false;
        cat.GetComponent<ItemToggle>().ToggleItem();
        Assert.Equal(60, Scene.Health(p));
    }

    [Fact]
    public void Last_pet_sometimes_brings_a_warning_line()
    {
        PlayerAvatar p = Scene.New();
        ValuableObject cat = HeldCat(p);
        p.playerHealth.Hurt(90, false);
        // From 10 health, each of the 30 presses is a last pet. The range of 5 to 29 lines allows
        // for a line that comes only by chance, neither never nor every time.
        for (int i = 0; i < 30; i++)
        {
            cat.GetComponent<GenesisHealBehaviour>().petsLeft = 1;
            Press(cat);
        }
        Engine.Run(1.5f);
        Assert.InRange(ChatManager.instance.Said.Count, 5, 29);
    }

    [Fact]
    public void Heal_event_heals_the_local_player_within_four_metres()
    {
        PlayerAvatar p = Scene.New();
        p.playerHealth.Hurt(50, false);
        Upgrades.GetUpgrade("GenesisLove").SetLevel(p, 1);
        // Trace: an event at 3 m heals the local player at the origin from 50 to 65 with Love at
        // level 1. An event at 5 m is past four metres and does nothing.
        GenesisPlugin.GenesisHealEvent.ReceiveFromOther(new[] { 3f, 0f, 0f });
        GenesisPlugin.GenesisHealEvent.ReceiveFromOther(new[] { 5f, 0f, 0f });
        Upgrades.GetUpgrade("GenesisLove").SetLevel(p, 0);
        Assert.Equal(65, Scene.Health(p));
    }

    [Fact]
    public void Meows_play_every_30_to_90_seconds_on_the_host_only()
    {
        Scene.New();
        Scene.Valuable("Genesis", 0f);
        // No meow by 29 s and exactly one by 91 s fits a first meow 30 to 90 s in. As a guest, no
        // meow comes in 200 s.
        Engine.Run(29f, 1f);
        Assert.Empty(AudioSource.Played);
        Engine.Run(62f, 1f);
        Assert.Contains(Assert.Single(AudioSource.Played), new[] { "meow1", "meow2" });

        Scene.New();
        PhotonNetwork.OfflineMode = PhotonNetwork.IsMasterClient = false;
        Scene.Valuable("Genesis", 0f);
        Engine.Run(200f, 1f);
        Assert.Empty(AudioSource.Played);
    }

    [Fact]
    public void Holding_prompt_is_green_with_pets_and_red_without()
    {
        PlayerAvatar p = Scene.New();
        ValuableObject cat = HeldCat(p);
        Engine.Step(0.1f);
        // [interact] becomes E wrapped in white color tags after the item name. Pet is green while
        // pets remain and #FF4444 at zero.
        Assert.Equal("Genesis <color=#FFFFFF>[E]</color> <color=#00FF00>Pet</color>", SemiFunc.ItemInfoText);
        cat.GetComponent<GenesisHealBehaviour>().petsLeft = 0;
        Engine.Step(0.1f);
        Assert.EndsWith("<color=#FF4444>Pet</color>", SemiFunc.ItemInfoText);
    }
}
