using System.Collections.Generic;

namespace model
{
    /// <summary>
    /// What a combat needs from a side: its lanes, its active factions and its round rewards.
    /// </summary>
    public interface IPlayerState
    {
        Dictionary<Faction, int> ActiveFactions();
        IBattlefield AttackerLaneState();
        IBattlefield BlockerLaneState();
        IEnumerable<RewardDef> Rewards();
    }
}
