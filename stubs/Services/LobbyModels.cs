// Stand-in for the Unity Lobby SDK's models (Lobby, Player, DataObject, PlayerDataObject, QueryFilter).
using System;
using System.Collections.Generic;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public Lobby(string id = null, string lobbyCode = null, string name = null, int maxPlayers = 0, int availableSlots = 0,
            bool isPrivate = false, List<Player> players = null, Dictionary<string, DataObject> data = null, string hostId = null,
            DateTime created = default, DateTime lastUpdated = default)
        {
            Id = id;
            LobbyCode = lobbyCode;
            Name = name;
            MaxPlayers = maxPlayers;
            AvailableSlots = availableSlots;
            IsPrivate = isPrivate;
            Players = players;
            Data = data;
            HostId = hostId;
            Created = created;
            LastUpdated = lastUpdated;
        }

        public string Id { get; }
        public string LobbyCode { get; }
        public string Name { get; }
        public int MaxPlayers { get; }
        public int AvailableSlots { get; }
        public bool IsPrivate { get; }
        public List<Player> Players { get; }
        /// <summary>Null while the lobby has no data.</summary>
        public Dictionary<string, DataObject> Data { get; }
        public string HostId { get; }
        public DateTime Created { get; }
        public DateTime LastUpdated { get; }
    }

    public class Player
    {
        public Player(string id = null, string connectionInfo = null, Dictionary<string, PlayerDataObject> data = null,
            string allocationId = null, DateTime joined = default, DateTime lastUpdated = default)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            Data = data;
            AllocationId = allocationId;
            Joined = joined;
            LastUpdated = lastUpdated;
        }

        public string Id { get; }
        public string ConnectionInfo { get; }
        /// <summary>Null while the player has no data.</summary>
        public Dictionary<string, PlayerDataObject> Data { get; }
        public string AllocationId { get; }
        public DateTime Joined { get; }
        public DateTime LastUpdated { get; }
    }

    public class DataObject
    {
        public enum VisibilityOptions
        {
            Public = 1,
            Member = 2,
            Private = 3
        }

        public enum IndexOptions
        {
            S1 = 1, S2, S3, S4, S5, N1, N2, N3, N4, N5
        }

        public DataObject(VisibilityOptions visibility, string value = null, IndexOptions index = default)
        {
            Visibility = visibility;
            Value = value;
            Index = index;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
        public IndexOptions Index { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions
        {
            Public = 1,
            Member = 2,
            Private = 3
        }

        public PlayerDataObject(VisibilityOptions visibility, string value = null)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class QueryFilter
    {
        public enum FieldOptions
        {
            MaxPlayers = 1, AvailableSlots, Name, Created, LastUpdated,
            S1, S2, S3, S4, S5, N1, N2, N3, N4, N5
        }

        public enum OpOptions
        {
            CONTAINS = 1, EQ, NE, LT, LE, GT, GE
        }

        public QueryFilter(FieldOptions field, string value, OpOptions op)
        {
            Field = field;
            Value = value;
            Op = op;
        }

        public FieldOptions Field { get; }
        public string Value { get; }
        public OpOptions Op { get; }
    }
}
