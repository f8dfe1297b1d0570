/*
 * Makes buying, attacking and blocking choices for one computer-controlled player; the game loop
 * calls each method once in its phase. Buying gathers candidates in priority order and tries each
 * one once, then tries everything still on offer while gold remains. Attacking and blocking place
 * units from the hand at random with a coin flip for each, and stop once the lane holds as many
 * units as the player's level allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using model;
using UnityEngine;

namespace Shared
{
    public class PlayerAI
    {
        private PlayerState _playerState;

        private System.Random rand = new System.Random();

        public PlayerAI(PlayerState playerState)
        {
            _playerState = playerState;
        }

        /// <summary>
        /// Units are picked in this order:
        /// 
        /// 1) Units matching currently owned units
        /// 2) Units sharing a faction with owned units
        /// 3) Units belonging to the most common faction in the market
        /// 4) Any remaining gold is spent on whatever is still buyable
        ///
        /// </summary>
        public void simulateBuys()
        {
            List<UnitDef> unitsToBuy = new List<UnitDef>();

            List<UnitType> ownedTypes = _playerState.OwnedUnits().Select(u => u.Type).ToList();

            foreach (UnitDef unit in _playerState.BuyableUnits().Where(unit => ownedTypes.Contains(unit.Type)))
            {
                unitsToBuy.Add(unit);
            }

            List<Faction> ownedFactions =
                _playerState.AllFactions().Select(f => f.Key).ToList();
            
            foreach (UnitDef unit in _playerState.BuyableUnits().Where(unit =>
                         UnitDatabase.Instance.GetByType(unit.Type).factions.Any(f => ownedFactions.Contains(f))))
            {
                unitsToBuy.Add(unit);
            }
            
            // Counts every faction across the market units and takes the most frequent. Ties go to
            // the faction seen first, because OrderByDescending is stable, and First throws if the
            // market shows no factions at all.
            Faction mostCommonFaction = _playerState.BuyableUnits()
                .SelectMany(u => UnitDatabase.Instance.GetByType(u.Type).factions).GroupBy(i => i,
                    grp => grp,
                    (key, grp) => new { Key = key, Count = grp.Count() })
                .OrderByDescending(grp => grp.Count)
                .Select(grp => grp.Key).First();

            foreach (UnitDef unit in _playerState.BuyableUnits())
            {
                if (UnitDatabase.Instance.GetByType(unit.Type).factions.Contains(mostCommonFaction))
                {
                    unitsToBuy.Add(unit);
                }
            }

            // Distinct keeps the order of first occurrence, so the priority order is preserved and
            // a unit matched by several rules is tried only once.
            foreach (UnitDef unitDef in unitsToBuy.Distinct())
            {
                _playerState.TryBuyingUnit(unitDef);
            }

            if (_playerState.Gold > 0)
            {
                // The remaining offer is copied into a list before buying, instead of enumerating
                // BuyableUnits while purchases are being made.
                unitsToBuy.Clear();
                foreach (UnitDef unit in _playerState.BuyableUnits())
                    unitsToBuy.Add(unit);
                foreach (UnitDef unit in unitsToBuy)
                {
                    _playerState.TryBuyingUnit(unit);
                }
            }
        }

        public void simulateAttacks()
        {
            foreach (UnitDef? ud in _playerState.UnitsInHand)
            {
                if (!ud.HasValue) continue;
                // Each unit in the hand is placed with even odds.
                if (rand.Next(2) == 1)
                {
                    _playerState.autoplaceUnitOnBattlefieldServerRpc(ud.Value, BattlefieldState.Type.Attack);

                    // Stops once the attacker lane holds as many units as the level allows.
                    if (_playerState.AttackerLaneState().AllUnits().Count() >=
                        GameConfig.SlotsPerLevel(_playerState.Level))
                    {
                        return;
                    }
                }
            }
        }

        public void simulateBlocks()
        {
            BattlefieldState blockerLane = _playerState.FullBlockerLaneState();
            int slotsPerLane = GameConfig.LaneSlotsPerLevel(_playerState.Level);
            foreach (UnitDef? ud in _playerState.UnitsInHand)
            {
                if (!ud.HasValue) continue;
                int attackerLaneIx = 0;
                foreach (IEnumerable<UnitDef?> lane in
                         _playerState.OpponentState.AttackerLaneState())
                {
                    // Each lane of the opponent's attack that holds at least one unit is blocked
                    // with even odds.
                    if ((lane.Any(u => u.HasValue)) && (rand.Next(2) == 1))
                    {
                        Tuple<int, int> firstOpenSlot =
                            blockerLane.FirstOpenSlotInLane(3 - attackerLaneIx, slotsPerLane-1);
                        if (firstOpenSlot != null)
                        {
                            _playerState.TrySendUnitToLane(ud.Value, BattlefieldState.Type.Block,
                                firstOpenSlot);
                            if (_playerState.BlockerLaneState().AllUnits().Count() >=
                                GameConfig.SlotsPerLevel(_playerState.Level))
                            {
                                // This leaves only the lane loop; later units in the hand are
                                // still tried.
                                break;
                            }
                        }
                    }

                    attackerLaneIx++;
                }
            }
        }
    }
}
