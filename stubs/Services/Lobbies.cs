// Stand-in for the Unity Lobby service (Lobbies.Instance): lobbies kept in memory in this process, no lobby server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies
{
    public enum LobbyExceptionReason
    {
        LobbyNotFound,
        PlayerNotFound,
        NoOpenLobbies,
        RateLimited
    }

    public class LobbyServiceException : RequestFailedException
    {
        public LobbyServiceException(LobbyExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }

        public LobbyExceptionReason Reason { get; }
    }

    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class QuickJoinLobbyOptions
    {
        public List<QueryFilter> Filter { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
        public string HostId { get; set; }
    }

    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public static class Lobbies
    {
        public static InMemoryLobbies Instance { get; } = new InMemoryLobbies();
    }

    /// <summary>
    /// The lobby service for this process; calls act as the signed-in player. Callers get copies, as from a server.
    /// </summary>
    public class InMemoryLobbies
    {
        private readonly List<Lobby> _lobbies = new List<Lobby>();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null) =>
            Run(() => AddLobbyAs(AuthenticationService.Instance.PlayerId, lobbyName, maxPlayers, options));

        /// <summary>Joins the first public lobby with room that passes every filter; NoOpenLobbies when none does.</summary>
        public Task<Lobby> QuickJoinLobbyAsync(QuickJoinLobbyOptions options = null) => Run(() =>
        {
            var playerId = AuthenticationService.Instance.PlayerId;
            var lobby = _lobbies.FirstOrDefault(l => !l.IsPrivate && l.AvailableSlots > 0 && l.Players.All(p => p.Id != playerId)
                && (options?.Filter ?? new List<QueryFilter>()).All(f => Matches(l, f)))
                ?? throw new LobbyServiceException(LobbyExceptionReason.NoOpenLobbies, "No open lobby fits the filter");
            lobby.Players.Add(new Player(playerId));
            return Copy(lobby);
        });

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Run(() => Copy(Find(lobbyId)));

        /// <summary>
        /// This only checks that the lobby exists, so any player may send it and lobbies never go
        /// inactive, unlike the Lobby service, where only the host may send it and a lobby left
        /// without one goes inactive.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId) => Run(() => Find(lobbyId));

        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options) => Run(() =>
        {
            var lobby = Find(lobbyId);
            // Any signed-in player may change the host and data here, while the Lobby service lets
            // only the host update the lobby.
            lobby.HostId = options.HostId ?? lobby.HostId;
            lobby.Data = Merge(lobby.Data, options.Data);
            return Copy(lobby);
        });

        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options) => Run(() =>
        {
            var lobby = Find(lobbyId);
            var player = lobby.Players.FirstOrDefault(p => p.Id == playerId)
                ?? throw new LobbyServiceException(LobbyExceptionReason.PlayerNotFound, $"Player {playerId} is not in the lobby");
            player.Data = Merge(player.Data, options.Data);
            return Copy(lobby);
        });

        /// <summary>The player leaves; a lobby left empty is gone.</summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId) => Run(() =>
        {
            var lobby = Find(lobbyId);
            if (lobby.Players.RemoveAll(p => p.Id == playerId) == 0)
            {
                throw new LobbyServiceException(LobbyExceptionReason.PlayerNotFound, $"Player {playerId} is not in the lobby");
            }

            // The host id stays as it is even when the host leaves, unlike the Lobby service,
            // which picks a new host from the players left.
            if (lobby.Players.Count == 0)
            {
                _lobbies.Remove(lobby);
            }

            return lobby;
        });

        /// <summary>Stand-in only: a lobby created by another player (its host).</summary>
        public Lobby AddLobbyAs(string hostPlayerId, string lobbyName, int maxPlayers, CreateLobbyOptions options = null)
        {
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                HostId = hostPlayerId,
                MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false,
                Data = Merge(null, options?.Data)
            };
            lobby.Players.Add(new Player(hostPlayerId, Merge(null, options?.Player?.Data)));
            _lobbies.Add(lobby);
            return Copy(lobby);
        }

        /// <summary>Stand-in only: forgets every lobby.</summary>
        public void Clear()
        {
            _lobbies.Clear();
        }

        private static Task<T> Run<T>(Func<T> action)
        {
            try
            {
                // The call runs before the task is returned, so every task is already finished or
                // faulted, where the real service answers later over the network.
                return Task.FromResult(action());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        private Lobby Find(string lobbyId)
        {
            return _lobbies.FirstOrDefault(l => l.Id == lobbyId)
                ?? throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, $"Lobby {lobbyId} not found");
        }

        private static Lobby Copy(Lobby lobby)
        {
            return new Lobby
            {
                Id = lobby.Id,
                HostId = lobby.HostId,
                MaxPlayers = lobby.MaxPlayers,
                IsPrivate = lobby.IsPrivate,
                Data = Merge(null, lobby.Data),
                Players = lobby.Players.Select(p => new Player(p.Id, Merge(null, p.Data))).ToList()
            };
        }

        /// <summary>A copy with the changes set over it; null while it has no keys.</summary>
        private static Dictionary<string, T> Merge<T>(Dictionary<string, T> data, Dictionary<string, T> changes)
        {
            var merged = new Dictionary<string, T>(data ?? new Dictionary<string, T>());
            foreach (var (key, value) in changes ?? new Dictionary<string, T>())
            {
                merged[key] = value;
            }

            return merged.Count > 0 ? merged : null;
        }

        private static bool Matches(Lobby lobby, QueryFilter filter)
        {
            var actual = filter.Field == QueryFilter.FieldOptions.AvailableSlots ? lobby.AvailableSlots : lobby.MaxPlayers;
            var comparison = actual.CompareTo(int.Parse(filter.Value));
            return filter.Op switch
            {
                QueryFilter.OpOptions.EQ => comparison == 0,
                QueryFilter.OpOptions.NE => comparison != 0,
                QueryFilter.OpOptions.LT => comparison < 0,
                QueryFilter.OpOptions.LE => comparison <= 0,
                QueryFilter.OpOptions.GT => comparison > 0,
                _ => comparison >= 0
            };
        }
    }
}
