/*
 * Shows the matchup when the local player's opponent changes. The player frame is filled from the
 * local PlayerState and the opponent frame from the event's name and avatar index, and then the
 * frames are made visible.
 */
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class MatchupPanel : MonoBehaviour
{
    public MatchupFrame playerPanel;
    public MatchupFrame opponentPanel;
    public GameObject matchupFrames;

    public AvatarImageOptions AvatarImageOptions;

    void Start()
    {
        // The OpponentChanged handler is attached inside the callback given to OnPlayerState, not
        // directly on LocalGameManager.Instance.PlayerState.
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            ps.OpponentChanged += ShowMatchup;
        });
    }

    void ShowMatchup(string oppName, int oppAvatar)
    {
        SetPlayerStats(playerPanel, LocalGameManager.Instance.PlayerState);
        SetPlayerStats(opponentPanel, oppName, oppAvatar);
        matchupFrames.SetActive(true);
    }

    void SetPlayerStats(MatchupFrame frame, string playerName, int avatar)
    {
        frame.playerText.text = playerName;
        // The avatar index selects a sprite from AvatarImageOptions.avatars, so it must be a valid
        // index into that collection.
        frame.playerImage.sprite = this.AvatarImageOptions.avatars[avatar];
    }

    void SetPlayerStats(MatchupFrame frame, PlayerState player)
    {
        SetPlayerStats(frame, player.Name, player.AvatarIx);
    }
}
