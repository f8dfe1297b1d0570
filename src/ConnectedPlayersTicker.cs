using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class ConnectedPlayersTicker : MonoBehaviour
{
    private Text _text;

    // Start is called before the first frame update
    void Start()
    {
        _text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the host knows all connected clients; other peers show empty text.
        if (NetworkManager.Singleton.IsHost)
        {
            _text.text = "Number of Players: " + NetworkManager.Singleton.ConnectedClients.Count.ToString();
        }
        else
        {
            _text.text = "";
        }
    }
}
