/*
 * Polls the local player state each frame and shows the lock icon while the market is unlocked and
 * the unlock icon while it is locked.
 */
using UnityEngine;

public class LockUnlockButton : MonoBehaviour
{
    public GameObject lockIcon;
    public GameObject unlockIcon;

    // Update is called once per frame
    void Update()
    {
        var ps = LocalGameManager.Instance.PlayerState;

        if (ps != null)
        {
            lockIcon.SetActive(!ps.MarketLocked);
            unlockIcon.SetActive(ps.MarketLocked);
        }
    }
}
