/*
 * Shows the camera control during buy phases and hides it while attack playback runs, by toggling
 * its own GameObject from player state events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraControlButton : MonoBehaviour
{
    private void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            ps.BuyPhaseStarted += delegate
            {
                Enable();
            };
    
            ps.AttackPlaybackStarted += delegate
            {
                Disable();
            };
        });
    }
    
    void Enable()
    {
        gameObject.SetActive(true);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}
