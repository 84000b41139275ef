/*
 * Runs a petting cat valuable that heals the local player and spends one pet per heal, or hurts
 * the player once no pets remain. Start adds every player's GenesisPatience level to the pet
 * count, has the master send that count to the other clients, and starts the random meow timer.
 * OnPet picks between biting, an optional last-pet warning and Heal. Heal applies the count and
 * dollar changes locally, then overwrites them on the other clients through RPCs and raises the
 * heal event with the cat's position.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using REPOLib.Modules;

public class GenesisHealBehaviour : MonoBehaviourPun
{
    /// <summary>
    /// Zero or less means petting bites instead of healing. Example: two players with
    /// GenesisPatience level 1 each give 3 + 1 + 1 = 5.
    /// </summary>
    public int petsLeft = GenesisPlugin.maxPets;
    /// <summary>
    /// Set on the first heal that changes value and reused afterwards, so every later heal removes
    /// the same amount.
    /// </summary>
    private float _valuePerPet;

    void Start()
    {
        // Add each player's GenesisPatience upgrade level to petsLeft
        var patienceUpgrade = Upgrades.GetUpgrade("GenesisPatience");
        if (patienceUpgrade != null)
        {
            foreach (var player in SemiFunc.PlayerGetAll())
            {
                // Every client sums this itself, but in multiplayer the master's total is sent to
                // the others and replaces theirs.
                petsLeft += patienceUpgrade.GetLevel(player);
            }
        }

        // Sync initial petsLeft to all clients
        if (SemiFunc.IsMultiplayer() && PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("SyncPetsRPC", RpcTarget.Others, petsLeft);
        }

        StartCoroutine(MeowLoop());
    }

    private IEnumerator MeowLoop()
    {
        // Only the Master Client runs the random meow timer to prevent double-spawning in MP
        if (SemiFunc.IsMultiplayer() && !PhotonNetwork.IsMasterClient) yield break;

        var treatsUpgrade = Upgrades.GetUpgrade("GenesisTreats");
        // Only the local avatar's level counts, which in multiplayer is the master's.
        int treatsLevel = treatsUpgrade != null ? treatsUpgrade.GetLevel(PlayerAvatar.instance) : 0;

        // Base time between 30s and 90s; each GenesisTreats level adds 25s (min) and 20s (max),
        // capped at min = 120s so the max stays > min.
        float min = 30f + (treatsLevel * 25f);
        // Example: level 4 gives min 130, capped to 120, and max 170; level 0 gives 30 to 90
        // seconds.
        if (min > 120f) min = 120f;
        float max = 90f + (treatsLevel * 20f);

        // With no clips loaded the loop never starts.
        if (GenesisPlugin.SpawnSounds == null || GenesisPlugin.SpawnSounds.Length == 0) yield break;

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(min, max));
            // The integer overload excludes the upper bound, so the index is always a valid clip.
            int index = Random.Range(0, GenesisPlugin.SpawnSounds.Length);
            if (SemiFunc.IsMultiplayer())
            {
                // RpcTarget.All includes the master, so it plays the sound through the RPC too.
                photonView.RPC("PlayAmbientSoundRPC", RpcTarget.All, index);
            }
            else
            {
                PlayAmbientSoundRPC(index);
            }
        }
    }

    public void OnPet()
    {
        // The pet count is not changed here. Damage is 5 plus 5 per GenesisLove level, so level 2
        // deals 15.
        if (petsLeft <= 0)
        {
            if (SemiFunc.IsMultiplayer())
            {
                photonView.RPC("PlayCatSoundRPC", RpcTarget.All, false);
            }
            else
            {
                PlayCatSoundRPC(false);
            }

            var player = PlayerAvatar.instance;
            var loveUpgrade = Upgrades.GetUpgrade("GenesisLove");
            player.playerHealth.Hurt(
                GenesisPlugin.biteDmg + (loveUpgrade != null ? loveUpgrade.GetLevel(player) * 5 : 0),
                false
            );
            return;
        }

        // On the last pet this fires with a 60% chance, and only the client whose avatar ViewID
        // matches shows the line. It runs before Heal, so it can appear even when Heal uses no
        // pet.
        if (petsLeft == 1 && Random.value <= 0.6f)
        {
            PlayerAvatar player = PlayerAvatar.instance;
            if (player != null)
            {
                string line = GenesisLines.GetRandomLine(GenesisLines.LType.Warning);
                if (SemiFunc.IsMultiplayer())
                {
                    photonView.RPC("TriggerChatRPC", RpcTarget.All, line, player.photonView.ViewID);
                }
                else
                {
                    TriggerChatRPC(line, player.photonView.ViewID);
                }
            }
        }

        Heal();
    }

    private void Heal()
    {
        PlayerAvatar player = PlayerAvatar.instance;
        if (player == null || player.playerHealth == null) return;

        // Read private HP via reflection
        if (GenesisPlugin.HpField != null && GenesisPlugin.MaxHpField != null)
        {
            int currentHp = (int)GenesisPlugin.HpField.GetValue(player.playerHealth);
            int maxHp = (int)GenesisPlugin.MaxHpField.GetValue(player.playerHealth);
            // At full health the pet is not spent, and no sound or value change happens.
            if (currentHp >= maxHp) return;
        }

        petsLeft--;

        if (SemiFunc.IsMultiplayer())
        {
            photonView.RPC("PlayCatSoundRPC", RpcTarget.All, true);
        }
        else
        {
            PlayCatSoundRPC(true);
        }

        // Sync the depleted pets count to all clients
        if (SemiFunc.IsMultiplayer())
        {
            photonView.RPC("SyncPetsRPC", RpcTarget.Others, petsLeft);
        }

        // Devalue locally and sync
        ValuableObject valuable = GetComponent<ValuableObject>();
        if (valuable != null)
        {
            float currentDollars = (GenesisPlugin.DollarField != null) ? (float)GenesisPlugin.DollarField.GetValue(valuable) : 0f;

            // Calculate value to remove (approximate 50% devaluation over the remaining pets)
            if (_valuePerPet == 0f)
            {
                // petsLeft has already been decremented, so +1 counts the current pet. Example:
                // 1000 dollars with 2 left gives 500 / 3 ≈ 166.67 per pet, about half the value
                // over three heals.
                _valuePerPet = (currentDollars * 0.5f) / (petsLeft + 1);
            }

            // The value is clamped so it never drops below zero.
            float listingDollars = Mathf.Max(0f, currentDollars - _valuePerPet);

            if (GenesisPlugin.DollarField != null)
            {
                GenesisPlugin.DollarField.SetValue(valuable, listingDollars);
            }

            if (SemiFunc.IsMultiplayer())
            {
                photonView.RPC("SyncValueRPC", RpcTarget.Others, listingDollars);
            }
        }

        Vector3 healPos = transform.position;
        // The position is sent as three floats, reliably, to all clients including the sender.
        GenesisPlugin.GenesisHealEvent.RaiseEvent(
            new float[] { healPos.x, healPos.y, healPos.z },
            REPOLib.Modules.NetworkingEvents.RaiseAll,
            ExitGames.Client.Photon.SendOptions.SendReliable
        );
    }

    private void Bite()
    {
        photonView.RPC("PlayCatSoundRPC", RpcTarget.All, false);
        var player = PlayerAvatar.instance;
        var loveUpgrade = Upgrades.GetUpgrade("GenesisLove");
        player.playerHealth.Hurt(
            GenesisPlugin.biteDmg + (loveUpgrade != null ? loveUpgrade.GetLevel(player) * 5 : 0),
            false
        );
    }

    [PunRPC]
    private void PlayCatSoundRPC(bool purr)
    {
        // Passing true plays the purr clip and false plays the hiss clip.
        AudioSource.PlayClipAtPoint(purr ? GenesisPlugin.PurrClip : GenesisPlugin.HissClip, transform.position);
    }

    [PunRPC]
    private void PlayAmbientSoundRPC(int index)
    {
        if (GenesisPlugin.SpawnSounds == null) return;
        // The index comes from the network, so it is bounds-checked against this client's clip
        // array.
        if (index < 0 || index >= GenesisPlugin.SpawnSounds.Length) return;
        AudioSource.PlayClipAtPoint(GenesisPlugin.SpawnSounds[index], transform.position);
    }

    [PunRPC]
    private void SyncPetsRPC(int n) { petsLeft = n; }

    [PunRPC]
    private void SyncValueRPC(float val)
    {
        ValuableObject valuable = GetComponent<ValuableObject>();
        if (valuable != null && GenesisPlugin.DollarField != null)
        {
            GenesisPlugin.DollarField.SetValue(valuable, val);
        }
    }

    [PunRPC]
    private void TriggerChatRPC(string line, int playerViewID)
    {
        var player = PlayerAvatar.instance;
        // Every client receives this, but only the petting player's client continues.
        if (player == null || player.photonView.ViewID != playerViewID) return;

        StartCoroutine(ChatRoutine());

        IEnumerator ChatRoutine()
        {
            yield return new WaitForSeconds(1f); // Give the cat meow/playclip a moment before the text pops up
            // The check is repeated after the delay because the chat manager or the player may no
            // longer exist.
            if (ChatManager.instance == null || SemiFunc.PlayerAvatarGetFromPhotonID(playerViewID) == null) yield break;

            ChatManager.instance.PossessChatScheduleStart(3);
            ChatManager.instance.PossessChat(ChatManager.PossessChatID.Ready, line, 1f, Color.white);
            ChatManager.instance.PossessChatScheduleEnd();
        }
    }
}
