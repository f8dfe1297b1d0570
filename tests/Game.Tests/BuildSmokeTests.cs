using System;
using System.Collections.Generic;
using System.Linq;
using combat;
using model;
using Shared;
using Xunit;

public class BuildSmokeTests
{
    private class Side : IPlayerState
    {
        public readonly BattlefieldState Attackers = new BattlefieldState();
        public readonly BattlefieldState Blockers = new BattlefieldState();
        public readonly List<RewardDef> RewardList = new List<RewardDef>();

        public Dictionary<Faction, int> ActiveFactions() =>
            PlayerState.ActiveFactions(PlayerState.AllFactions(Attackers.AllUnits().Concat(Blockers.AllUnits())));

        public IBattlefield AttackerLaneState() => Attackers;
        public IBattlefield BlockerLaneState() => Blockers;
        public IEnumerable<RewardDef> Rewards() => RewardList;
    }

    [Fact]
    public void SurvivingAttackerTakesTheRewardFromAnEmptyDefence()
    {
        var invader = new Side();
        invader.Attackers.PlaceUnit(0, 0, new UnitDef { Id = Guid.NewGuid(), Type = UnitType.Militia, Level = 1 });
        invader.RewardList.Add(new RewardDef { Type = RewardType.Gold, Amount = 3, Health = 5 });

        var result = new CombatRunner(invader, new Side()).CalculateResults();

        Assert.Single(result.turns);
        Assert.Equal(invader.RewardList, result.RewardsGained);
        Assert.Equal(5, result.damageToDefender);
    }
}
