using Photon.Pun;
using REPOLib.Modules;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class GenesisHealBehaviour : MonoBehaviourPun
{
    public int petsLeft = 3;
    private float _valuePerPet;

    private void Start()
    {
        var patience = Upgrades.GetUpgrade("GenesisPatience");
        if (patience != null)
            foreach (var p in SemiFunc.PlayerGetAll())
                petsLeft += patience.GetLevel(p);

        if (SemiFunc.IsMultiplayer() && PhotonNetwork.IsMasterClient)
            photonView.RPC(nameof(SyncPetsRPC), RpcTarget.Others, petsLeft);

        StartCoroutine(MeowLoop());
    }

    private IEnumerator MeowLoop()
    {
        if (SemiFunc.IsMultiplayer() && !PhotonNetwork.IsMasterClient) yield break;
        var treats = Upgrades.GetUpgrade("GenesisTreats");
        int level = treats != null ? treats.GetLevel(PlayerAvatar.instance) : 0;
        float min = 30f + level * 25f;
        if (min > 120f) min = 120f;
        float max = 90f + level * 20f;
        if (GenesisPlugin.SpawnSounds == null || GenesisPlugin.SpawnSounds.Length == 0) yield break;
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(min, max));
            int idx = Random.Range(0, GenesisPlugin.SpawnSounds.Length);
            if (SemiFunc.IsMultiplayer())
                photonView.RPC(nameof(PlayAmbientSoundRPC), RpcTarget.All, idx);
            else PlayAmbientSoundRPC(idx);
        }
    }

    public void OnPet()
    {
        if (petsLeft <= 0)
        {
            if (SemiFunc.IsMultiplayer()) photonView.RPC(nameof(PlayCatSoundRPC), RpcTarget.All, false);
            else PlayCatSoundRPC(false);

            var player = PlayerAvatar.instance;
            var love = Upgrades.GetUpgrade("GenesisLove");
            player.playerHealth.Hurt(5 + (love != null ? love.GetLevel(player) * 5 : 0), false, 0, false);
        }
        else
        {
            if (petsLeft == 1 && Random.value <= 0.6f)
            {
                var player = PlayerAvatar.instance;
                if (player != null)
                    photonView.RPC(nameof(TriggerChatRPC), RpcTarget.All,
                        GenesisLines.GetRandomLine(GenesisLines.LType.Warning),
                        player.photonView.ViewID);
            }
            Heal();
        }
    }

    private void Heal()
    {
        var player = PlayerAvatar.instance;
        if (player == null) return;
        if ((int)GenesisPlugin.HpField.GetValue(player.playerHealth) >= (int)GenesisPlugin.MaxHpField.GetValue(player.playerHealth)) return;

        petsLeft--;
        if (SemiFunc.IsMultiplayer()) photonView.RPC(nameof(PlayCatSoundRPC), RpcTarget.All, true);
        else PlayCatSoundRPC(true);
        if (SemiFunc.IsMultiplayer()) photonView.RPC(nameof(SyncPetsRPC), RpcTarget.Others, petsLeft);

        var val = GetComponent<ValuableObject>();
        if (val != null && GenesisPlugin.DollarField != null)
        {
            if (_valuePerPet == 0)
                _valuePerPet = (float)GenesisPlugin.DollarField.GetValue(val) * 0.5f / (petsLeft + 1);
            float newVal = Mathf.Max(0f, (float)GenesisPlugin.DollarField.GetValue(val) - _valuePerPet);
            GenesisPlugin.DollarField.SetValue(val, newVal);
            if (SemiFunc.IsMultiplayer()) photonView.RPC(nameof(SyncValueRPC), RpcTarget.Others, newVal);
        }

        var pos = transform.position;
        GenesisPlugin.GenesisHealEvent.RaiseEvent(new[] { pos.x, pos.y, pos.z },
            NetworkingEvents.RaiseAll, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    private void Bite()
    {
        photonView.RPC(nameof(PlayCatSoundRPC), RpcTarget.All, false);
        var player = PlayerAvatar.instance;
        var love = Upgrades.GetUpgrade("GenesisLove");
        player.playerHealth.Hurt(5 + (love != null ? love.GetLevel(player) * 5 : 0), false, 0, false);
    }

    [PunRPC]
    private void PlayCatSoundRPC(bool purr)
    {
        AudioSource.PlayClipAtPoint(purr ? GenesisPlugin.PurrClip : GenesisPlugin.HissClip, transform.position);
    }

    [PunRPC]
    private void PlayAmbientSoundRPC(int index)
    {
        if (GenesisPlugin.SpawnSounds == null) return;
        if (index < 0 || index >= GenesisPlugin.SpawnSounds.Length) return;
        AudioSource.PlayClipAtPoint(GenesisPlugin.SpawnSounds[index], transform.position);
    }

    [PunRPC]
    private void SyncPetsRPC(int n) { petsLeft = n; }

    [PunRPC]
    private void SyncValueRPC(float val)
    {
        var valuable = GetComponent<ValuableObject>();
        if (valuable != null && GenesisPlugin.DollarField != null)
            GenesisPlugin.DollarField.SetValue(valuable, val);
    }

    [PunRPC]
    private void TriggerChatRPC(string line, int playerViewID)
    {
        var player = PlayerAvatar.instance;
        if (player == null || player.photonView.ViewID != playerViewID) return;
        StartCoroutine(ShowChat());

        IEnumerator ShowChat()
        {
            yield return new WaitForSeconds(1f);
            if (ChatManager.instance == null || SemiFunc.PlayerAvatarGetFromPhotonID(playerViewID) == null)
                yield break;
            ChatManager.instance.PossessChatScheduleStart(3);
            ChatManager.instance.PossessChat(default(ChatManager.PossessChatID),
                line, 1f, UnityEngine.Color.white, 0f, false, 0);
            ChatManager.instance.PossessChatScheduleEnd();
        }
    }
}
