/*
 * Shows a notification panel with the title and body from the local player's
 * NotificationMessageSent event. It hides the panel again about 5 seconds later by counting down
 * frame time in Update.
 */
using System;
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class NotificationMessageHandler : MonoBehaviour
{
    private GameObject _panel;

    private Text _titleText;
    private Text _bodyText;
    
    private float displayForSeconds = 0;

    private void Start()
    {
        // Relies on the hierarchy: a child named NotificationMessagePanel, the title at its child
        // 1 and then that child's child 2, and the body at its child 2.
        _panel = transform.Find("NotificationMessagePanel").gameObject;
        _titleText = _panel.transform.GetChild(1).GetChild(2).GetComponent<Text>();
        _bodyText = _panel.transform.GetChild(2).GetComponent<Text>();

        LocalGameManager.Instance.PlayerState.NotificationMessageSent += DisplayMessage;
    }

    private void DisplayMessage(object sender, Tuple<string, string> message)
    {
        _titleText.text = message.Item1;
        _bodyText.text = message.Item2;
        // Each new message restarts the 5-second countdown.
        displayForSeconds = 5;
        _panel.SetActive(true);
    }

    private void Update()
    {
        if (displayForSeconds > 0)
        {
            displayForSeconds -= Time.deltaTime;
        }
        else
        {
            // Runs every frame while the countdown is not positive, so the panel also starts
            // hidden.
            _panel.SetActive(false);
        }

    }
}
