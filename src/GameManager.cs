/*
 * On the server only, waits in one-second steps until all players have joined, then fills the
 * match up to eight seats with spawned AI players and starts the game.
 */
using System.Collections;
using Shared;
using Unity.Netcode;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    private static System.Random rand = new System.Random();

    public GameObject aiPlayerPrefab;

    private IEnumerator Start()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            while (!GameState.Instance.AllPlayerJoined())
            {
                Debug.LogWarning("Waiting on players");
                yield return new WaitForSeconds(1);
            }

            // For example, three joined players give five bot names and so five bots.
            var botNames = model.NameGenerator.GenerateNames(8 - GameState.Instance.allPlayerStates().Count);
            foreach (var botName in botNames)
            {
                var go = Instantiate(aiPlayerPrefab,
                    Vector3.zero,
                    Quaternion.identity);
                go.GetComponent<NetworkObject>().Spawn();

                var playerState = go.GetComponent<PlayerState>();
                playerState.Name = botName;
                // The upper bound of Next is exclusive, so avatar indices run from 0 to 6.
                playerState.AvatarIx = rand.Next(0, 7);
                playerState.MakeAI();

                GameState.Instance.AddPlayerState(playerState);
            }

            // Bots are added before SetupNewGame, so the new game includes them.
            GameState.Instance.SetupNewGame();
            GameState.Instance.RegisterTimers();
        }
    }
}
