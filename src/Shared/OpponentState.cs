/*
 * Holds one player's view of whichever player it is currently matched against. This view is a
 * reference to the opponent's real PlayerState, a networked copy of that player's rewards, and the
 * latest attacker and blocker lane snapshots. setOppPlayerState replaces the reward copy
 * wholesale. UpdateAttackers and UpdateBlockers swap in a new snapshot and raise the matching
 * event so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using combat;
using model;
using Unity.Netcode;
using UnityEngine;

namespace Shared
{
    public class OpponentState : NetworkBehaviour, IPlayerState
    {
        public PlayerState RealState;
        
        private SerializableBattlefield _attackersPerBattlefield;
        private SerializableBattlefield _blockersPerBattlefield;

        private NetworkList<RewardDef> _rewards;
        
        public event Action AttackersUpdated;
        public event Action BlockersUpdated;
        
        private void Awake()
        {
            // Built in Awake so the list exists before any setOppPlayerState call fills it.
            _rewards = new NetworkList<RewardDef>(new List<RewardDef>());
        }

        public void setOppPlayerState(PlayerState ps)
        {
            RealState = ps;
            _rewards.Clear();
            foreach (var rewardDef in RealState.Rewards())
            {
                _rewards.Add(rewardDef);
            }
        }

        public IEnumerable<RewardDef> Rewards()
        {
            foreach (RewardDef rewardDef in _rewards)
            {
                yield return rewardDef;
            }
        }

        public Dictionary<Faction, int> ActiveFactions()
        {
            // Returns null until both lanes have arrived; after that, factions are counted over
            // the units of both lanes together.
            return _attackersPerBattlefield == null || _blockersPerBattlefield == null ? null : 
                PlayerState.ActiveFactions(PlayerState.AllFactions(_attackersPerBattlefield.AllUnits()
                    .Concat(_blockersPerBattlefield.AllUnits())));
        }
        
        public IBattlefield BlockerLaneState() { return _blockersPerBattlefield; }
        
        public IBattlefield AttackerLaneState() { return _attackersPerBattlefield; }

        public void UpdateAttackers(SerializableBattlefield serializableBattlefield)
        {
            _attackersPerBattlefield = serializableBattlefield;
            AttackersUpdated?.Invoke();
        }

        public void UpdateBlockers(SerializableBattlefield serializableBattlefield)
        {
            _blockersPerBattlefield = serializableBattlefield;
            BlockersUpdated?.Invoke();
        }
    }
}
