/*
 * Runs matchmaking over Unity Lobby and Relay. After anonymous sign-in it quick-joins a lobby with
 * a free slot, or creates a new one and heartbeats it. The lobby is then polled every second until
 * it is full, start-now is pressed, or a relay join code appears in its data. The host allocates a
 * relay, starts as Netcode host, publishes the join code, waits until every player reports
 * RelayJoined and loads the battlefield scene. Other players poll for the code, join the
 * allocation, start as clients and set their own RelayJoined flag. Static helpers wrap Relay calls
 * in retry loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DuloGames.UI;
using model;
using Shared;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MatchmakingWindow : MonoBehaviour
{
    [SerializeField] private TMP_Text stateText;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button startNowButton;
    [SerializeField] private UIWindow window;

    /// <summary>
    /// Set by StartWithAutoFill; WaitForLobbyToFill checks it after each poll and stops waiting
    /// with however many players have joined.
    /// </summary>
    private bool _startIncomplete = false;
    /// <summary>
    /// Player count from the latest lobby poll; StartLobby receives it, and the host uses it as the
    /// relay connection count and as the number of players to wait for.
    /// </summary>
    private int _joinedPlayerCount;
    /// <summary>
    /// Set only when this client created the lobby; CO_StartHost stops it once every player is on
    /// the relay, and CancelMatchmaking ends it through StopAllCoroutines.
    /// </summary>
    private Coroutine _lobbyHeartbeatCo;
    /// <summary>
    /// Null until a lobby is joined or created; CancelMatchmaking leaves the lobby only when it is
    /// set.
    /// </summary>
    private string _lobbyId;

    /// <summary>
    /// Lobby data key under which the host publishes the relay join code.
    /// </summary>
    private const string RelayJoinCodeParamName = "JoinCode";
    /// <summary>
    /// Player data key that each client sets to "true" after starting its relay client; the host
    /// counts these flags.
    /// </summary>
    private const string RelayJoinedParamName = "RelayJoined";

    /// <summary>
    /// Hides the start-now button until CO_WaitForLobby knows whether this player hosts the lobby.
    /// </summary>
    public void Open()
    {
        window.Show();
        startNowButton.gameObject.SetActive(false);
        StartMatchmaking();
    }

    /// <summary>
    /// Unity Services initialization starts here without being awaited; sign-in and lobby calls
    /// follow in StartMatchmaking.
    /// </summary>
    private void Awake()
    {
        UnityServices.InitializeAsync();
    }

    /// <summary>
    /// Called from Open without awaiting, as async void; once a lobby is obtained, the rest of the
    /// flow runs in CO_WaitForLobby as a coroutine. This client sends no heartbeat for a
    /// quick-joined lobby; only a lobby it creates gets one.
    /// </summary>
    public async void StartMatchmaking()
    {
        // Sign-in must finish before any lobby call, because the lobby uses the player id. A window
        // opened again keeps the first sign-in.
        if (!AuthenticationService.Instance.IsSignedIn)
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        UpdateState("Matchmaking in progress");

        Lobby assignedLobby;

        try
        {
            // Only lobbies with a free slot are joined.
            var quickJoinLobbyOptions = new QuickJoinLobbyOptions
            {
                Filter = new List<QueryFilter>
                {
                    new(
                        field: QueryFilter.FieldOptions.AvailableSlots,
                        op: QueryFilter.OpOptions.GT,
                        value: "0")
                }
            };
            assignedLobby = await Lobbies.Instance.QuickJoinLobbyAsync(quickJoinLobbyOptions);
        }
        catch (LobbyServiceException e)
        {
            // Only NoOpenLobbies leads to creating a lobby; every other reason logs the error and
            // ends with a failure message.
            switch (e.Reason)
            {
                // no open lobbies
                case LobbyExceptionReason.NoOpenLobbies:
                    assignedLobby = await CreateNewLobby();
                    if (assignedLobby == null)
                    {
                        UpdateState("Matchmaking failed");
                        return;
                    }
                    // Pings the created lobby every 15 real-time seconds so the Lobby service
                    // keeps it active while players gather.
                    _lobbyHeartbeatCo = StartCoroutine(HeartbeatLobbyCoroutine(assignedLobby.Id, 15));
                    break;
                default:
                    Debug.Log(e.Reason);
                    Debug.LogError(e);
                    UpdateState("Matchmaking failed");
                    return;
            }
        }

        // Kept so CancelMatchmaking can remove this player from the lobby.
        _lobbyId = assignedLobby.Id;
        StartCoroutine(CO_WaitForLobby(assignedLobby));
    }

    private void UpdateState(string text)
    {
        stateText.text = text;
    }

    /// <summary>
    /// The start-now button is shown only to the lobby host. After the wait, StartLobby gets the
    /// lobby object from join or create time, together with the player count from the latest poll.
    /// </summary>
    private IEnumerator CO_WaitForLobby(Lobby lobby)
    {
        startNowButton.gameObject.SetActive(lobby.HostId == AuthenticationService.Instance.PlayerId);
        UpdateState($"Players in lobby {lobby.Players.Count} / {lobby.MaxPlayers}");
        yield return WaitForLobbyToFill(lobby.Id);
        StartLobby(lobby, _joinedPlayerCount);
    }

    /// <summary>
    /// Repeats GetLobbyAsync until it returns a lobby. Rate-limited calls wait retryInterval
    /// milliseconds (3000 by default) and retry with no limit, while any other lobby error is
    /// logged and rethrown, faulting the returned task.
    /// </summary>
    private async Task<Lobby> FetchLobby(string lobbyId, int retryInterval = 3000)
    {
        Lobby theLobby = null;

        while (theLobby == null)
        {
            try
            {
                theLobby = await Lobbies.Instance.GetLobbyAsync(lobbyId);
            }
            catch (LobbyServiceException e)
            {
                if (e.Reason == LobbyExceptionReason.RateLimited)
                {
                    Debug.LogWarning("failed to get lobby");
                    await Task.Delay(retryInterval);
                    continue;
                }

                Debug.LogError(e.Reason);
                throw e;
            }

            break;
        }

        return theLobby;
    }

    /// <summary>
    /// Sends a heartbeat without awaiting it, then waits in real time so Time.timeScale does not
    /// stretch the interval; it runs until the coroutine is stopped.
    /// </summary>
    private IEnumerator HeartbeatLobbyCoroutine(string lobbyId, float waitTimeSeconds)
    {
        var delay = new WaitForSecondsRealtime(waitTimeSeconds);
        while (true)
        {
            Lobbies.Instance.SendHeartbeatPingAsync(lobbyId);
            yield return delay;
        }
    }

    /// <summary>
    /// Polls once a second and stores the player count before any exit check, so StartLobby sees
    /// the latest count. Example with MaxPlayers 8: at 5 players the text reads "Players in lobby 5
    /// / 8" and the loop continues; at 8, canStart ends it.
    /// </summary>
    private IEnumerator WaitForLobbyToFill(string lobbyId)
    {
        bool canStart = false;
        while (!canStart)
        {
            yield return new WaitForSeconds(1);
            var lobbyTask = FetchLobby(lobbyId);
            yield return new WaitUntil(() => lobbyTask.IsCompleted);
            var lobby = lobbyTask.Result;
            _joinedPlayerCount = lobby.Players.Count;
            if (_startIncomplete)
            {
                break;
            }

            // A join code means the host has already started its relay, so this player stops
            // waiting even if the lobby is not full.
            if (lobby.Data?[RelayJoinCodeParamName]?.Value != null)
            {
                Debug.Log("Found Relay JoinCode");
                break;
            }

            if (_joinedPlayerCount < lobby.MaxPlayers)
            {
                UpdateState($"Players in lobby {_joinedPlayerCount} / {lobby.MaxPlayers}");
            }
            else
            {
                canStart = true;
            }
        }
    }

    /// <summary>
    /// Throws ArgumentException when the local player id is not among the lobby's players.
    /// Otherwise the lobby's HostId decides whether this player starts the relay host or waits for
    /// the join code as a client.
    /// </summary>
    private void StartLobby(Lobby lobby, int playersCount)
    {
        string myId = AuthenticationService.Instance.PlayerId;
        if (lobby.Players.All(p => p.Id != myId))
        {
            throw new ArgumentException($"Did not find my id {myId} in player ids {string.Join(", ", lobby.Players.Select(p => p.Id))}");
        }

        if (lobby.HostId == myId)
        {
            UpdateState("starting host");
            StartCoroutine(CO_StartHost(lobby, playersCount));
        }
        else
        {
            UpdateState("Waiting for host");
            StartCoroutine(CO_WaitForRelay(lobby.Id));
        }
    }

    /// <summary>
    /// Polls the lobby every second until the host's join code is present, then joins the relay
    /// allocation. A faulted join is logged and ends the coroutine without starting the client. The
    /// RelayJoined flag is published only after StartClient, so the host does not count this player
    /// before its client is started.
    /// </summary>
    private IEnumerator CO_WaitForRelay(string lobbyId)
    {
        string joinCode = null;
        while (joinCode == null)
        {
            yield return new WaitForSeconds(1);
            var lobbyTask = FetchLobby(lobbyId);
            yield return new WaitUntil(() => lobbyTask.IsCompleted);
            var lobby = lobbyTask.Result;
            joinCode = lobby.Data?[RelayJoinCodeParamName]?.Value;
        }

        Debug.Log($"Joining {joinCode}");
        var joinRelayServerFromJoinCodeResultTask = JoinRelayServerFromJoinCode(joinCode);

        yield return new WaitUntil(() => joinRelayServerFromJoinCodeResultTask.IsCompleted);

        if (joinRelayServerFromJoinCodeResultTask.IsFaulted)
        {
            Debug.LogError("Exception thrown when attempting to connect to Relay Server. Exception: " + joinRelayServerFromJoinCodeResultTask.Exception.Message);
            yield break;
        }

        var (ipv4Address, port, allocationIdBytes, connectionData, hostConnectionData, key) = joinRelayServerFromJoinCodeResultTask.Result;

        // Attempt to join the relay server
        NetworkManager.Singleton
            .GetComponent<UnityTransport>()
            .SetRelayServerData(ipv4Address, port, allocationIdBytes, key, connectionData, hostConnectionData);

        NetworkManager.Singleton.StartClient();

        PublishRelayJoined(lobbyId, AuthenticationService.Instance.PlayerId);

        yield return null;
    }

    /// <summary>
    /// Requests a relay allocation for playersCount connections in the europe-west2 region and
    /// checks once a second whether it has finished; a faulted allocation is logged and no host is
    /// started.
    /// </summary>
    private IEnumerator CO_StartHost(Lobby lobby, int playersCount)
    {
        var serverRelayUtilityTask = AllocateRelayServerAndGetJoinCode(playersCount, "europe-west2");

        while (!serverRelayUtilityTask.IsCompleted)
        {
            Debug.Log("Waiting for relay server");
            yield return new WaitForSeconds(1);
        }

        if (serverRelayUtilityTask.IsFaulted)
        {
            Debug.LogError("Exception thrown when attempting to start Relay Server. Server not started. Exception: " + serverRelayUtilityTask.Exception.Message);
            yield break;
        }

        var (ipv4Address, port, allocationIdBytes, connectionData, key, joinCode) = serverRelayUtilityTask.Result;

        // Configure UnityTransport for the desired Relay server endpoint
        NetworkManager.Singleton
            .GetComponent<UnityTransport>()
            .SetRelayServerData(ipv4Address, port, allocationIdBytes, key, connectionData);

        // Start host
        NetworkManager.Singleton.StartHost();

        // PublishLobbyCode is async void and not awaited, so the wait below starts while the lobby
        // update is still in flight.
        PublishLobbyCode(lobby, joinCode);

        yield return WaitForPlayersToJoinRelay(lobby.Id, playersCount);

        StopCoroutine(_lobbyHeartbeatCo);

        // Load level
        GameState.Instance.ExpectedRealPlayers = playersCount;
        // Loading through the Netcode scene manager lets connected clients follow the host into
        // the battlefield scene.
        NetworkManager.Singleton.SceneManager.LoadScene("BattlefieldScene", LoadSceneMode.Single);
        yield return null;
    }

    /// <summary>
    /// Recounts from zero on each poll: the host always counts, and other players count only when
    /// their RelayJoined data is "true". Example with playersCount 3: the host plus one flagged
    /// client shows "2 / 3" and polls again.
    /// </summary>
    private IEnumerator WaitForPlayersToJoinRelay(string lobbyId, int playersCount)
    {
        int joinedPlayers = 0;
        while (joinedPlayers < playersCount)
        {
            yield return new WaitForSeconds(1);
            joinedPlayers = 0;

            var lobbyTask = FetchLobby(lobbyId);
            yield return new WaitUntil(() => lobbyTask.IsCompleted);
            var lobby = lobbyTask.Result;

            foreach (var p in lobby.Players)
            {
                if (p.Id == lobby.HostId || p.Data?[RelayJoinedParamName]?.Value == "true")
                {
                    joinedPlayers++;
                }
                else
                {
                    Debug.LogWarning($"Still waiting for {p.Id}");
                }
            }

            UpdateState($"{joinedPlayers} / {playersCount}");
        }
    }

    /// <summary>
    /// The update is awaited, so a failure ends matchmaking instead of leaving everyone waiting
    /// for the code.
    /// </summary>
    private async void PublishLobbyCode(Lobby lobby, string joinCode)
    {
        try
        {
            // Member visibility limits the join code to players in the lobby, who read it in
            // WaitForLobbyToFill and CO_WaitForRelay.
            await Lobbies.Instance.UpdateLobbyAsync(lobby.Id,
                new UpdateLobbyOptions
                {
                    HostId = AuthenticationService.Instance.PlayerId,
                    Data = new Dictionary<string, DataObject>
                    {
                        {
                            RelayJoinCodeParamName, new DataObject(DataObject.VisibilityOptions.Member, joinCode)
                        },
                    }
                });
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError(e);
            // Stopping all coroutines also stops WaitForPlayersToJoinRelay and the lobby
            // heartbeat.
            StopAllCoroutines();
            UpdateState("Matchmaking failed");
        }
    }

    /// <summary>
    /// Awaited like PublishLobbyCode, so a failure is reported instead of shown as a wait for the
    /// host.
    /// </summary>
    private async void PublishRelayJoined(string lobbyId, string playerId)
    {
        try
        {
            // Sets this player's RelayJoined flag, which WaitForPlayersToJoinRelay counts on the
            // host. Unlike PublishLobbyCode, a failure here stops no coroutines.
            await Lobbies.Instance.UpdatePlayerAsync(lobbyId, playerId,
                new UpdatePlayerOptions
                {
                    Data = new Dictionary<string, PlayerDataObject>
                    {
                        {
                            RelayJoinedParamName, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "true")
                        },
                    }
                });
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError(e);
            UpdateState("Matchmaking failed");
        }
    }

    /// <summary>
    /// Creates a public lobby with no lobby data and the local player as its first member, which
    /// makes this player the host. A LobbyServiceException is logged and yields null, which
    /// StartMatchmaking reports as a failure.
    /// </summary>
    private async Task<Lobby> CreateNewLobby()
    {
        try
        {
            var name = "standard lobby";
            // Lobby capacity; lobbies are quick-joined only while they have a free slot.
            var maxPlayers = 8;
            var options = new CreateLobbyOptions
            {
                IsPrivate = false,
                Data = new Dictionary<string, DataObject>(),
                Player = new Unity.Services.Lobbies.Models.Player(
                    id: AuthenticationService.Instance.PlayerId,
                    data: new Dictionary<string, PlayerDataObject>())
            };

            return await Lobbies.Instance.CreateLobbyAsync(name, maxPlayers, options);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError(e);
            return null;
        }
    }

    /*
     * Buttons
     */

    public void CancelMatchmaking()
    {
        stateText.text = "Matchmaking cancelled";

        // Ends the heartbeat and every wait, and leaves the lobby so nobody waits for this player.
        StopAllCoroutines();
        // _lobbyId is null when cancelling before a lobby was assigned; the removal request is not
        // awaited.
        if (_lobbyId != null)
        {
            Lobbies.Instance.RemovePlayerAsync(_lobbyId, AuthenticationService.Instance.PlayerId);
        }
    }

    /// <summary>
    /// Only sets the flag; WaitForLobbyToFill acts on it after its next poll, about a second later,
    /// or longer if the fetch is slow.
    /// </summary>
    public void StartWithAutoFill()
    {
        Debug.Log("Start with auto fill called");
        _startIncomplete = true;
    }

    /*
     * Static utility functions
     */

    public static async Task<(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] connectionData, byte[] key, string joinCode)>
        AllocateRelayServerAndGetJoinCode(int maxConnections, string region = null)
    {
        // Retries CreateAllocationAsync every 3 seconds on any exception, with no limit. It then
        // asks for a join code and throws when FetchJoinCode gives up with null, faulting the task
        // that CO_StartHost checks. The returned tuple carries the values SetRelayServerData needs
        // on the host.
        Allocation allocation = null;
        while (allocation == null)
        {
            try
            {
                Debug.Log("CreateAllocationAsync");
                allocation = await Relay.Instance.CreateAllocationAsync(maxConnections, region);
            }
            catch (Exception e)
            {
                Debug.LogError("Relay create allocation request failed " + e.Message);
                await Task.Delay(3000);
                continue;
            }
        }

        Debug.Log($"server: {allocation.ConnectionData[0]} {allocation.ConnectionData[1]}");
        Debug.Log($"server: {allocation.AllocationId}");

        string joinCode = await FetchJoinCode(allocation) ?? throw new Exception("No relay join code");

        return (
            ipv4Address: allocation.RelayServer.IpV4,
            port: (ushort)allocation.RelayServer.Port,
            allocationIdBytes: allocation.AllocationIdBytes,
            connectionData: allocation.ConnectionData,
            key: allocation.Key,
            joinCode: joinCode);
    }

    /// <summary>
    /// Retries ListRegionsAsync every 3 seconds on any exception until a region list arrives.
    /// </summary>
    public static async Task<List<Region>> GetRegions()
    {
        List<Region> regionsList = null;
        while (regionsList == null)
        {
            try
            {
                Debug.Log("CreateAllocationAsync");
                regionsList = await Relay.Instance.ListRegionsAsync();
            }
            catch (Exception e)
            {
                Debug.LogError("Relay create allocation request failed " + e.Message);
                await Task.Delay(3000);
                continue;
            }
        }

        return regionsList;
    }

    /// <summary>
    /// Waits 2 seconds before each attempt. After a failure it gives up once retryCount reaches
    /// retryLimit; otherwise it waits retryInterval and counts one more try. With the defaults that
    /// is 11 attempts, and null is returned after the last one fails.
    /// </summary>
    private static async Task<string> FetchJoinCode(Allocation allocation, int retryInterval = 3000, int retryLimit = 10)
    {
        string joinCode = null;
        int retryCount = 0;
        while (joinCode == null)
        {
            await Task.Delay(2000); // workaround until https://docs.unity.com/relay/release-notes.html#January_24_2022 is applied
            try
            {
                joinCode = await Relay.Instance.GetJoinCodeAsync(allocation.AllocationId);
                Debug.Log(joinCode);
                break;
            }
            catch (Exception e)
            {
                if (retryCount >= retryLimit)
                {
                    Debug.LogError("giving up");
                    break;
                }
                Debug.LogWarning("Relay create join code request failed " + e.Message);
                await Task.Delay(retryInterval);
                retryCount++;
            }
        }

        return joinCode;
    }

    /// <summary>
    /// Same retry pattern as FetchJoinCode without the leading 2-second wait: up to retryLimit + 1
    /// attempts, 11 by default, returning null if all fail.
    /// </summary>
    private static async Task<JoinAllocation> FetchAllocation(string joinCode, int retryInterval = 3000, int retryLimit = 10)
    {
        JoinAllocation allocation = null;
        int retryCount = 0;
        while (allocation == null)
        {
            try
            {
                allocation = await Relay.Instance.JoinAllocationAsync(joinCode);
            }
            catch
            {
                if (retryCount >= retryLimit)
                {
                    Debug.LogError("giving up");
                    break;
                }
                Debug.LogError("Relay join relay request failed");
                await Task.Delay(retryInterval);
                retryCount++;
            }
        }

        return allocation;
    }

    public static async Task<(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] connectionData, byte[] hostConnectionData, byte[] key)>
        JoinRelayServerFromJoinCode(string joinCode)
    {
        // Unlike the host tuple, the client result includes HostConnectionData, which
        // CO_WaitForRelay passes to SetRelayServerData.
        JoinAllocation allocation = await FetchAllocation(joinCode);

        Debug.Log($"client: {allocation.ConnectionData[0]} {allocation.ConnectionData[1]}");
        Debug.Log($"host: {allocation.HostConnectionData[0]} {allocation.HostConnectionData[1]}");
        Debug.Log($"client: {allocation.AllocationId}");

        return (
            ipv4Address: allocation.RelayServer.IpV4,
            port: (ushort)allocation.RelayServer.Port,
            allocationIdBytes: allocation.AllocationIdBytes,
            connectionData: allocation.ConnectionData,
            hostConnectionData: allocation.HostConnectionData,
            key: allocation.Key);
    }
}
