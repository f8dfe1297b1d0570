/*
 * Toggles a panel's visibility, flipping whatever state it is in.
 */
using UnityEngine;

public class LogPanel : MonoBehaviour
{
    public GameObject panel;

    void showPanel()
    {
        panel.SetActive(true);
    }

    public void togglePanel()
    {
        panel.SetActive(!panel.activeSelf);
    }
}
