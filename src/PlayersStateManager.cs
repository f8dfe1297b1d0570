/*
 * Builds one stat display per player under this transform and reorders them to follow the matchup
 * order. If the player list is still empty when the state arrives, rendering waits for
 * PlayerListSet.
 */
using System.Collections.Generic;
using System.Linq;
using Shared;
using UnityEngine;

public class PlayersStateManager : MonoBehaviour
{
    [SerializeField] private GameObject displayPrefab;
    [SerializeField] private AvatarImageOptions avatarImageOptions;
    /// <summary>
    /// Keyed by PlayerState. A player in a matchup order who was never rendered makes the indexer
    /// throw.
    /// </summary>
    private Dictionary<PlayerState, GameObject> statContainers;

    private void Start()
    {
        statContainers = new Dictionary<PlayerState, GameObject>();
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            if (ps.PlayerList is null || ps.PlayerList.Count == 0)
            {
                ps.PlayerListSet += (s, playerStates) => RenderPlayers(playerStates);
            }
            else
            {
                RenderPlayers(ps.PlayerList.ToList());
            }

            ps.MatchupOrderChanged += (s, players) =>
            {
                // A player's position in the matchup order becomes its sibling index, which sets
                // the display order; the third player goes to index 2.
                var i = 0;
                foreach (var player in players)
                {
                    statContainers[player].transform.SetSiblingIndex(i);
                    i++;
                }
            };
        });
    }

    private void RenderPlayers(List<PlayerState> playerStates)
    {
        foreach (var player in playerStates)
        {
            GameObject playerObj = Instantiate(displayPrefab, transform);
            PlayerStatDisplay displayScript = playerObj.GetComponent<PlayerStatDisplay>();
            displayScript.setPlayer(player);
            // AvatarIx must be a valid index into the avatars list.
            displayScript.avatarImage.sprite = avatarImageOptions.avatars[player.AvatarIx];
            // Add throws if the same player is rendered twice.
            statContainers.Add(player, playerObj);
        }
    }
}
