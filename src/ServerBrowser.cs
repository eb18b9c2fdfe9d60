using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Lists Steam lobbies, previews the selected one and joins it. Each list row calls
/// UpdateLobbyPreview, which stores the lobby that JoinSelectedLobby later joins. UpdateLobbyListUI
/// rebuilds every row from the lobby list it receives. RefreshLobbyList only asks SteamManager for
/// a refresh.
/// </summary>
public class ServerBrowser : MonoBehaviour
{
    public TextMeshProUGUI lobbyTitleText;
    public TextMeshProUGUI lobbyDescriptionText;

    public static ServerBrowser instance;

    public Transform serverListParent;
    public GameObject serverListElement;
    List<GameObject> serverListElements = new List<GameObject>();

    Steamworks.Data.Lobby selectedLobby;

    /// <summary>
    /// Only the first instance becomes the static instance. A later duplicate removes just this
    /// component, and its GameObject stays.
    /// </summary>
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public void UpdateLobbyPreview(Steamworks.Data.Lobby lobby)
    {
        selectedLobby = lobby;
        // The ?? guards keep the text fields from being set to null.
        lobbyTitleText.text = lobby.GetData("lobby_name") ?? "";
        lobbyDescriptionText.text = lobby.GetData("lobby_desc") ?? "";
    }

    public void RefreshLobbyList()
    {
        SteamManager.Instance.TryRefreshLobbies();
    }

    public void JoinSelectedLobby()
    {
        Debug.Log("Trying to join " + selectedLobby.GetData("lobby_name"));
        selectedLobby.Join();
    }

    /// <summary>
    /// Every old row is destroyed before new ones are built, so repeated refreshes never stack
    /// duplicate entries.
    /// </summary>
    public void UpdateLobbyListUI(List<Steamworks.Data.Lobby> lobbies)
    {
        //destroy previous
        foreach(GameObject obj in serverListElements)
        {
            Destroy(obj);
        }
        serverListElements.Clear();
        //create new
        foreach (Steamworks.Data.Lobby lobby in lobbies)
        {
            GameObject newServerElement = Instantiate(serverListElement, serverListParent);
            // The count reads as members over maximum, for example "3/8".
            newServerElement.GetComponent<ServerListUIElement>().Init(lobby, lobby.GetData("lobby_name"), lobby.MemberCount.ToString() + "/" + lobby.MaxMembers.ToString());

            serverListElements.Add(newServerElement);
        }
    }
}
