// Stand-in for the Unity Lobby SDK's models (Lobby, Player, DataObject, PlayerDataObject, QueryFilter).
using System.Collections.Generic;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string HostId { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public List<Player> Players { get; set; } = new List<Player>();
        /// <summary>Null until a key is set.</summary>
        public Dictionary<string, DataObject> Data { get; set; }
        public int AvailableSlots => MaxPlayers - Players.Count;
    }

    public class Player
    {
        public Player(string id = null, Dictionary<string, PlayerDataObject> data = null)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; }
        /// <summary>Null until a key is set.</summary>
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions
        {
            Member
        }

        /// <summary>
        /// The visibility is dropped and no Visibility property is kept, unlike the Lobby SDK's
        /// DataObject and PlayerDataObject, which keep it.
        /// </summary>
        public DataObject(VisibilityOptions visibility, string value = null)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions
        {
            Member
        }

        public PlayerDataObject(VisibilityOptions visibility, string value = null)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class QueryFilter
    {
        public enum FieldOptions
        {
            MaxPlayers,
            AvailableSlots
        }

        public enum OpOptions
        {
            EQ,
            NE,
            LT,
            LE,
            GT,
            GE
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
