using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static SteamManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    // The lobby list comes back as null when there are no lobbies.
    public async void TryRefreshLobbies()
    {
        Steamworks.Data.Lobby[] lobbies = await SteamMatchmaking.LobbyList.RequestAsync();
        ServerBrowser.instance.UpdateLobbyListUI(new List<Steamworks.Data.Lobby>(lobbies ?? new Steamworks.Data.Lobby[0]));
    }
}
