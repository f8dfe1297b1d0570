/*
 * Drives the buy panel: it opens the panel when a buy phase or an attack playback starts, and
 * forwards the panel's buttons (redraw, buy experience, lock market) to the local player state.
 */
using UnityEngine;

public class BuyPanel : MonoBehaviour
{
    public GameObject panel;

    private void Start()
    {
        // The handlers are attached inside the OnPlayerState callback, so they are tied to the
        // state that callback supplies.
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            ps.BuyPhaseStarted += delegate
            {
                showPanel();
            };
    
            ps.AttackPlaybackStarted += delegate
            {
                showPanel();
            };
        });
    }

    void showPanel()
    {
        panel.SetActive(true);
    }

    void hidePanel()
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// Toggling ignores the phase, so the player can close a panel that a phase change opened.
    /// </summary>
    public void togglePanel()
    {
        panel.SetActive(!panel.activeSelf);
    }

    public void redraw()
    {
        LocalGameManager.Instance.PlayerState.Redraw();
    }
    
    public void buyExp()
    {
        LocalGameManager.Instance.PlayerState.BuyExp();
    }

    public void toggleMarketLocked()
    {
        LocalGameManager.Instance.PlayerState.ToggleMarketLocked();
    }
}
