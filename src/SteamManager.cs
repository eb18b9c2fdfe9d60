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
    public void TryRefreshLobbies()
    {
        Steamworks.Data.Lobby[] lobbies = SteamMatchmaking.LobbyList.RequestAsync().Result;
        ServerBrowser.instance.UpdateLobbyListUI(new List<Steamworks.Data.Lobby>(lobbies ?? new Steamworks.Data.Lobby[0]));
    }
}
