/*
 * When it starts, the local player's object sends its chosen name and avatar to the server and
 * becomes the local game manager's player state. On the server, each player's state is also
 * registered with the game state.
 */
using System;
using Managers;
using model;
using Shared;
using Unity.Netcode;
using UnityEngine;

public class Player : MonoBehaviour
{
    private static System.Random rand = new System.Random();
    private PlayerState _playerState;
    
    void Start()
    {
        _playerState = this.GetComponent<PlayerState>();
        
        if (this.GetComponent<NetworkObject>().IsLocalPlayer)
        {
            _playerState.UpdatePlayerStatsServerRpc(GameConfig.playerName, GameConfig.avatarIx);
            LocalGameManager.Instance.PlayerState = _playerState;
        }

        if(NetworkManager.Singleton.IsServer)
        { 
            GameState.Instance.AddPlayerState(_playerState);
        }
    } 
}
