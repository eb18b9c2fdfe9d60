/*
 * Handles the main-menu buttons. Each button loads scene index 1 and, for host or join, calls
 * GameManager one second later through Invoke, then destroys the menu object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    public TMP_InputField ipField;
    public TMP_InputField nicknameField;

    string ip;
    string nickname;

    // Start is called before the first frame update
    void Start()
    {
        // Keeps the menu alive through the scene load; if it were destroyed, the pending TryHost
        // or TryJoin Invoke would never run.
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void GoToGame()
    {
        SceneManager.LoadScene(1);
    }

    public void JoinServer()
    {
        // The IP is read now, before the scene change, because TryJoin runs after the load.
        ip = ipField.text;
        nickname = nicknameField.text;
        SceneManager.LoadScene(1);
        Invoke("TryJoin", 1);
    }

    public void HostServer()
    {
        SceneManager.LoadScene(1);
        Invoke("TryHost", 1);
    }

    void TryHost()
    {
        GameManager.instance.HostGame();
        Destroy(gameObject);
    }

    void TryJoin()
    {
        GameManager.instance.JoinGame(ip);
        Destroy(gameObject);
    }

}
