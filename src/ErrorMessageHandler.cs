/*
 * Shows error messages from the local player state in a panel for two seconds each; a new message
 * restarts the countdown, and Update hides the panel once it runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorMessageHandler : MonoBehaviour
{
    [SerializeField] private GameObject panel;

    private Text _text;
    private float displayForSeconds;

    void Start()
    {
        // Needs a child named MessageText with a Text component under the panel.
        _text = panel.transform.Find("MessageText").GetComponent<Text>();
        
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            ps.ErrorMessageCaused += DisplayMessage;
        });
    }

    void DisplayMessage(object sender, string message)
    {
        _text.text = message;
        displayForSeconds = 2;
        panel.SetActive(true);
    }

    private void Update()
    {
        if (displayForSeconds > 0)
        {
            displayForSeconds -= Time.deltaTime;
        }
        else
        {
            // This branch also runs from the first frame, so the panel stays hidden until a
            // message arrives.
            panel.SetActive(false);
        }
    }
}
