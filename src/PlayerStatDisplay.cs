/*
 * Binds one stat panel to a PlayerState: name, level and health are set at once and kept current
 * through LifeChanged and ExperienceChanged. The local player's panel shows the player marker. Any
 * other panel follows the local player's OpponentChanged and shows the opponent marker only while
 * the opponent name equals this panel's player name.
 */
using System;
using DuloGames.UI;
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatDisplay : MonoBehaviour
{
    public GameObject playerMarkerFrame;
    public GameObject opponentMarkerFrame;

    public Text nameText;
    public Text healthText;
    public Text levelText;

    public UIProgressBar healthBar;

    public Image avatarImage;
    
    private PlayerState _playerState;
    /// <summary>
    /// Each call adds new event handlers without removing earlier ones.
    /// </summary>
    public void setPlayer(PlayerState playerState)
    {
        this._playerState = playerState;

        nameText.text = playerState.Name;
        levelText.text = playerState.Level.ToString();
        updateHealth(playerState.Life);
        _playerState.LifeChanged += (int previousLife, int newLife) =>
        {
            updateHealth(playerState.Life);
        };

        _playerState.ExperienceChanged += (object sender, Tuple<int, int, int> args) =>
        {
            levelText.text = playerState.Level.ToString();
        };
        
        // A reference comparison with the local PlayerState decides which marker logic applies.
        if (playerState == LocalGameManager.Instance.PlayerState)
        {
            playerMarkerFrame.SetActive(true);
        }else
        LocalGameManager.Instance.PlayerState.OpponentChanged += (oppName, avatar) =>
        {
            if (oppName == _playerState.Name)
            {
                opponentMarkerFrame.SetActive(true);
            }
            else
            {
                opponentMarkerFrame.SetActive(false);
            }
        };
    }

    void updateHealth(int amount)
    {
        healthText.text = amount.ToString();
        // Health maps to the bar against the starting life of 40, for example 30 gives 0.75.
        healthBar.fillAmount = 1.0f * amount / PlayerState.PlayerStartingLife;
    }
}
