/*
 * Makes this button visible when a buy phase starts and hides it once attack playback starts, by
 * toggling its own GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LockInButton : MonoBehaviour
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
