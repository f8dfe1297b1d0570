/*
 * Menu actions for hosting, joining, playing solo and restarting a networked match through the
 * Netcode NetworkManager singleton, plus setting the player's display name.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGameManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Text serverDetailsText;

    public Button startGameButton;

    public void PlayAgain()
    {
        // Only the server may load a networked scene; connected clients follow the server's scene
        // change.
        if (NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.SceneManager.LoadScene("BattlefieldScene", LoadSceneMode.Single);
        }
    }

    public void StartHost()
    {
        NetworkManager.Singleton.StartHost();
    }

    public void Update()
    {
        // Polled every frame, so the start button follows host status as it changes.
        startGameButton.interactable = NetworkManager.Singleton.IsServer;
    }

    public void ConnectClient()
    {
        // The transport's address and port must be set before StartClient, which reads them when
        // it connects.
        NetworkManager.Singleton.GetComponent<Unity.Netcode.UnityTransport>().ConnectionData.Address = "127.0.0.1";
        NetworkManager.Singleton.GetComponent<Unity.Netcode.UnityTransport>().ConnectionData.Port = 7777;

        NetworkManager.Singleton.StartClient();
    }

    public void SetPlayerName(GameObject textField)
    {
        var name = textField.GetComponent<InputField>().text?.Trim();

        // Names of one character or fewer are ignored, and longer ones are cut to 10 characters;
        // for example, "  Commander Blue " becomes "Commander ".
        if (name.Length > 1)
        {
            model.GameConfig.playerName = name.Substring(0, Mathf.Min(10, name.Length));
        }
    }

    public void PlaySolo()
    {
        NetworkManager.Singleton.StartHost();
        // The expected player count is set after the host starts and before the scene load is
        // requested.
        Shared.GameState.Instance.ExpectedRealPlayers = 1;
        NetworkManager.Singleton.SceneManager.LoadScene("BattlefieldScene", LoadSceneMode.Single);
    }
}
