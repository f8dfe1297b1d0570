using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionStateDisplay : MonoBehaviour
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
        // Polled every frame instead of using connection callbacks. The text is either "connected"
        // or empty.
        if(NetworkManager.Singleton.IsConnectedClient){
            _text.text = "connected";
        }else{
            _text.text = "";
        }
    }
}
