// Stand-in for the Unity Lobby service (Lobbies.Instance): lobbies kept in memory in this process, no lobby server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;

namespace Unity.Services.Lobbies
{
    // Inside the namespace so a game's global Player type cannot hide the model.
    using Unity.Services.Lobbies.Models;

    public enum LobbyExceptionReason
    {
        Unknown,
        BadRequest,
        Unauthorized,
        Forbidden,
        ValidationError,
        LobbyNotFound,
        PlayerNotFound,
        LobbyFull,
        LobbyConflict,
        NoOpenLobbies,
        RateLimited
    }

    public class LobbyServiceException : RequestFailedException
    {
        public LobbyServiceException(LobbyExceptionReason reason, string message, Exception innerException = null)
            : base((int)reason, message, innerException)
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
        public Player Player { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public string Name { get; set; }
        public int? MaxPlayers { get; set; }
        public bool? IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
        public string HostId { get; set; }
    }

    public class UpdatePlayerOptions
    {
        public string ConnectionInfo { get; set; }
        public string AllocationId { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public interface ILobbyServiceSDK
    {
        Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null);
        Task<Lobby> QuickJoinLobbyAsync(QuickJoinLobbyOptions options = null);
        Task<Lobby> GetLobbyAsync(string lobbyId);
        Task SendHeartbeatPingAsync(string lobbyId);
        Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options);
        Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options);
    }

    public static class Lobbies
    {
        public static InMemoryLobbies Instance { get; } = new InMemoryLobbies();
    }

    /// <summary>
    /// The lobby service for this process. Calls act as the signed-in player; the *As methods (stand-in only) act for
    /// another player, so tests can fill a lobby. Data the viewer may not see (another member's Private data) is left out.
    /// </summary>
    public class InMemoryLobbies : ILobbyServiceSDK
    {
        private const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private readonly List<LobbyRecord> _lobbies = new List<LobbyRecord>();
        private readonly object _lock = new object();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null) =>
            Run(() => Create(CurrentPlayerId(), lobbyName, maxPlayers, options));

        /// <summary>Joins the first public lobby with room that passes every filter; NoOpenLobbies when none does.</summary>
        public Task<Lobby> QuickJoinLobbyAsync(QuickJoinLobbyOptions options = null) => Run(() =>
        {
            var playerId = CurrentPlayerId();
            var lobby = _lobbies.FirstOrDefault(l => !l.IsPrivate && l.Players.Count < l.MaxPlayers
                && l.Players.All(p => p.Id != playerId) && (options?.Filter ?? new List<QueryFilter>()).All(f => Matches(l, f)));
            if (lobby == null)
            {
                throw new LobbyServiceException(LobbyExceptionReason.NoOpenLobbies, "Failed to find any open lobbies matching the search criteria");
            }

            return Join(playerId, lobby, options?.Player);
        });

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Run(() => Snapshot(Find(lobbyId), CurrentPlayerId()));

        public Task SendHeartbeatPingAsync(string lobbyId) => Run(() =>
        {
            var lobby = Find(lobbyId);
            RequireHost(lobby, CurrentPlayerId());
            lobby.LastHeartbeat = DateTime.UtcNow;
            return (Lobby)null;
        });

        /// <summary>Host only. Data entries are merged (a null value removes the key); HostId must name a member.</summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options) => Run(() =>
        {
            var playerId = CurrentPlayerId();
            var lobby = Find(lobbyId);
            RequireHost(lobby, playerId);
            if (options.HostId != null && lobby.Players.All(p => p.Id != options.HostId))
            {
                throw new LobbyServiceException(LobbyExceptionReason.ValidationError, "The new host is not a member of the lobby");
            }

            if (options.MaxPlayers is { } max && (max < lobby.Players.Count || max < 1 || max > 100))
            {
                throw new LobbyServiceException(LobbyExceptionReason.ValidationError, "MaxPlayers is out of range");
            }

            lobby.Name = options.Name ?? lobby.Name;
            lobby.MaxPlayers = options.MaxPlayers ?? lobby.MaxPlayers;
            lobby.IsPrivate = options.IsPrivate ?? lobby.IsPrivate;
            lobby.HostId = options.HostId ?? lobby.HostId;
            lobby.Data = Merge(lobby.Data, options.Data, d => d.Value);
            lobby.LastUpdated = DateTime.UtcNow;
            return Snapshot(lobby, playerId);
        });

        /// <summary>A player updates their own entry; Data entries are merged (a null value removes the key).</summary>
        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options) =>
            Run(() => UpdatePlayer(CurrentPlayerId(), lobbyId, playerId, options));

        /// <summary>Stand-in only: another player creates a lobby (and is its host).</summary>
        public Lobby AddLobbyAs(string hostPlayerId, string lobbyName, int maxPlayers, CreateLobbyOptions options = null) =>
            Run(() => Create(hostPlayerId, lobbyName, maxPlayers, options)).GetAwaiter().GetResult();

        /// <summary>Stand-in only: another player joins the lobby.</summary>
        public Lobby JoinAs(string playerId, string lobbyId, Player player = null) => Run(() =>
        {
            var lobby = Find(lobbyId);
            if (lobby.Players.Count >= lobby.MaxPlayers)
            {
                throw new LobbyServiceException(LobbyExceptionReason.LobbyFull, "The lobby is full");
            }

            if (lobby.Players.Any(p => p.Id == playerId))
            {
                throw new LobbyServiceException(LobbyExceptionReason.LobbyConflict, "The player is already a member of the lobby");
            }

            return Join(playerId, lobby, player);
        }).GetAwaiter().GetResult();

        /// <summary>Stand-in only: another player updates their own player data.</summary>
        public Lobby UpdatePlayerAs(string playerId, string lobbyId, UpdatePlayerOptions options) =>
            Run(() => UpdatePlayer(playerId, lobbyId, playerId, options)).GetAwaiter().GetResult();

        /// <summary>Stand-in only: a player leaves; a leaving host hands over to the next member, an empty lobby is deleted.</summary>
        public void LeaveAs(string playerId, string lobbyId) => Run(() =>
        {
            var lobby = Find(lobbyId);
            var removed = lobby.Players.RemoveAll(p => p.Id == playerId);
            if (removed == 0)
            {
                throw new LobbyServiceException(LobbyExceptionReason.PlayerNotFound, "The player is not a member of the lobby");
            }

            if (lobby.Players.Count == 0)
            {
                _lobbies.Remove(lobby);
            }
            else if (lobby.HostId == playerId)
            {
                lobby.HostId = lobby.Players[0].Id;
            }

            return (Lobby)null;
        }).GetAwaiter().GetResult();

        /// <summary>Stand-in only: when the host last sent a heartbeat (null if never).</summary>
        public DateTime? LastHeartbeat(string lobbyId) => Run(() => Find(lobbyId).LastHeartbeat).GetAwaiter().GetResult();

        /// <summary>Stand-in only: forgets every lobby.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _lobbies.Clear();
            }
        }

        private Lobby Create(string hostId, string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            if (string.IsNullOrEmpty(lobbyName) || maxPlayers < 1 || maxPlayers > 100)
            {
                throw new LobbyServiceException(LobbyExceptionReason.ValidationError, "A lobby needs a name and 1 to 100 players");
            }

            var now = DateTime.UtcNow;
            var lobby = new LobbyRecord
            {
                Id = Guid.NewGuid().ToString("N"),
                LobbyCode = RandomNumberGenerator.GetString(CodeAlphabet, 6),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false,
                HostId = hostId,
                Data = Merge(null, options?.Data, d => d.Value),
                Created = now,
                LastUpdated = now
            };
            _lobbies.Add(lobby);
            return Join(hostId, lobby, options?.Player);
        }

        private Lobby Join(string playerId, LobbyRecord lobby, Player player)
        {
            var now = DateTime.UtcNow;
            lobby.Players.Add(new PlayerRecord
            {
                Id = playerId,
                ConnectionInfo = player?.ConnectionInfo,
                AllocationId = player?.AllocationId,
                Data = Merge(null, player?.Data, d => d.Value),
                Joined = now,
                LastUpdated = now
            });
            lobby.LastUpdated = now;
            return Snapshot(lobby, playerId);
        }

        private Lobby UpdatePlayer(string actorId, string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            var lobby = Find(lobbyId);
            var player = lobby.Players.FirstOrDefault(p => p.Id == playerId)
                ?? throw new LobbyServiceException(LobbyExceptionReason.PlayerNotFound, "The player is not a member of the lobby");
            if (actorId != playerId)
            {
                throw new LobbyServiceException(LobbyExceptionReason.Forbidden, "A player can only update their own data");
            }

            player.ConnectionInfo = options.ConnectionInfo ?? player.ConnectionInfo;
            player.AllocationId = options.AllocationId ?? player.AllocationId;
            player.Data = Merge(player.Data, options.Data, d => d.Value);
            player.LastUpdated = lobby.LastUpdated = DateTime.UtcNow;
            return Snapshot(lobby, actorId);
        }

        private Task<T> Run<T>(Func<T> action)
        {
            try
            {
                lock (_lock)
                {
                    return Task.FromResult(action());
                }
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        private static string CurrentPlayerId()
        {
            var auth = AuthenticationService.Instance;
            if (!auth.IsSignedIn)
            {
                throw new LobbyServiceException(LobbyExceptionReason.Unauthorized, "The player is not signed in");
            }

            return auth.PlayerId;
        }

        private LobbyRecord Find(string lobbyId)
        {
            return _lobbies.FirstOrDefault(l => l.Id == lobbyId)
                ?? throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, $"Lobby {lobbyId} not found");
        }

        private static void RequireHost(LobbyRecord lobby, string playerId)
        {
            if (lobby.HostId != playerId)
            {
                throw new LobbyServiceException(LobbyExceptionReason.Forbidden, "Only the host of the lobby can do this");
            }
        }

        /// <summary>A copy as the viewer sees it: Member data only for members, Private data only for its owner (the host for lobby data).</summary>
        private static Lobby Snapshot(LobbyRecord lobby, string viewerId)
        {
            var isMember = lobby.Players.Any(p => p.Id == viewerId);
            bool Visible(int visibility, string ownerId) => visibility == 1 || visibility == 2 && isMember || visibility == 3 && ownerId == viewerId;

            var players = lobby.Players.Select(p => new Player(p.Id, p.ConnectionInfo,
                Copy(p.Data, d => Visible((int)d.Visibility, p.Id)), p.AllocationId, p.Joined, p.LastUpdated)).ToList();
            return new Lobby(lobby.Id, lobby.LobbyCode, lobby.Name, lobby.MaxPlayers, lobby.MaxPlayers - lobby.Players.Count,
                lobby.IsPrivate, players, Copy(lobby.Data, d => Visible((int)d.Visibility, lobby.HostId)), lobby.HostId,
                lobby.Created, lobby.LastUpdated);
        }

        private static Dictionary<string, TData> Copy<TData>(Dictionary<string, TData> data, Func<TData, bool> visible)
        {
            var copy = data?.Where(kv => visible(kv.Value)).ToDictionary(kv => kv.Key, kv => kv.Value);
            return copy is { Count: > 0 } ? copy : null;
        }

        /// <summary>Sets each given key; a null object or value removes it. An empty result is null.</summary>
        private static Dictionary<string, TData> Merge<TData>(Dictionary<string, TData> data, Dictionary<string, TData> changes,
            Func<TData, string> valueOf) where TData : class
        {
            var merged = data == null ? new Dictionary<string, TData>() : new Dictionary<string, TData>(data);
            foreach (var (key, value) in changes ?? new Dictionary<string, TData>())
            {
                if (value == null || valueOf(value) == null)
                {
                    merged.Remove(key);
                }
                else
                {
                    merged[key] = value;
                }
            }

            return merged.Count > 0 ? merged : null;
        }

        private static bool Matches(LobbyRecord lobby, QueryFilter filter)
        {
            var field = filter.Field;
            var name = field.ToString();
            double? number = null;
            string text = null;
            switch (field)
            {
                case QueryFilter.FieldOptions.MaxPlayers:
                    number = lobby.MaxPlayers;
                    break;
                case QueryFilter.FieldOptions.AvailableSlots:
                    number = lobby.MaxPlayers - lobby.Players.Count;
                    break;
                case QueryFilter.FieldOptions.Name:
                    text = lobby.Name;
                    break;
                case >= QueryFilter.FieldOptions.S1 and <= QueryFilter.FieldOptions.N5:
                    var value = lobby.Data?.Values.FirstOrDefault(d => d.Index.ToString() == name)?.Value;
                    if (value == null)
                    {
                        return false;
                    }

                    if (name[0] == 'S')
                    {
                        text = value;
                    }
                    else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                    {
                        number = parsed;
                    }
                    else
                    {
                        return false;
                    }

                    break;
                default:
                    throw new LobbyServiceException(LobbyExceptionReason.ValidationError, $"Filtering on {field} is not supported");
            }

            int comparison;
            if (number != null)
            {
                if (filter.Op == QueryFilter.OpOptions.CONTAINS
                    || !double.TryParse(filter.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var wanted))
                {
                    throw new LobbyServiceException(LobbyExceptionReason.ValidationError, $"Invalid filter on {field}: {filter.Op} {filter.Value}");
                }

                comparison = number.Value.CompareTo(wanted);
            }
            else
            {
                if (filter.Op == QueryFilter.OpOptions.CONTAINS)
                {
                    return text.Contains(filter.Value ?? "", StringComparison.OrdinalIgnoreCase);
                }

                comparison = string.Compare(text, filter.Value, StringComparison.OrdinalIgnoreCase);
            }

            return filter.Op switch
            {
                QueryFilter.OpOptions.EQ => comparison == 0,
                QueryFilter.OpOptions.NE => comparison != 0,
                QueryFilter.OpOptions.LT => comparison < 0,
                QueryFilter.OpOptions.LE => comparison <= 0,
                QueryFilter.OpOptions.GT => comparison > 0,
                QueryFilter.OpOptions.GE => comparison >= 0,
                _ => throw new LobbyServiceException(LobbyExceptionReason.ValidationError, $"Unknown filter operator {filter.Op}")
            };
        }

        private class LobbyRecord
        {
            public string Id;
            public string LobbyCode;
            public string Name;
            public int MaxPlayers;
            public bool IsPrivate;
            public string HostId;
            public Dictionary<string, DataObject> Data;
            public List<PlayerRecord> Players = new List<PlayerRecord>();
            public DateTime Created;
            public DateTime LastUpdated;
            public DateTime? LastHeartbeat;
        }

        private class PlayerRecord
        {
            public string Id;
            public string ConnectionInfo;
            public string AllocationId;
            public Dictionary<string, PlayerDataObject> Data;
            public DateTime Joined;
            public DateTime LastUpdated;
        }
    }
}
