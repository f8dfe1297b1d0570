/*
 * Simulates an automatic battle between an invading side and a defending side and returns a
 * CombatResult with one entry per turn. CalculateResults builds a Board from each side's lane
 * state. On the first turn it applies faction bonuses and before-combat keyword effects, then
 * removes any units those effects killed. Every turn it records changed stats, gives both sides
 * four rounds of movement and then resolves attacks. Play stops when a side has no living units,
 * after 100 turns, or when a later turn has no moves and no attacks. The invader's surviving
 * attack is then spent on rewards. CombatUnit holds each unit's state: level-scaled base stats,
 * summed buffs, and damage tracked apart from life.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using model;
using UnityEngine;

namespace combat
{
    public class CombatRunner
    {
        /// <summary>
        /// Either player may be null; that side then fights with an empty BattlefieldState and gets
        /// no faction bonuses.
        /// </summary>
        [NonSerialized] 
        IPlayerState _invader;
        [NonSerialized] 
        IPlayerState _defender;

        [NonSerialized] 
        IBattlefield _invaderState;
        [NonSerialized] 
        IBattlefield _defenderState;

        /// <summary>
        /// Faction levels are read once, in the constructor, and stay null for a missing player;
        /// ApplyFactions skips a null map.
        /// </summary>
        [NonSerialized] 
        Dictionary<Faction, int> _invaderFactions;
        [NonSerialized] 
        Dictionary<Faction, int> _defenderFactions;

        [NonSerialized] 
        readonly bool _preview;
        /// <summary>
        /// Rebuilt at the start of every CalculateResults call, together with both battlefield
        /// states.
        /// </summary>
        [NonSerialized] 
        Board _board;

        /// <summary>
        /// Replaced at the start of each CalculateResults; CheckUnitDeath adds experience to it
        /// while damage is resolved.
        /// </summary>
        CombatResult _result;

        /// <summary>
        /// Factions are captured here, but lane states are only read when CalculateResults runs, so
        /// the two can come from different moments.
        /// </summary>
        public CombatRunner(IPlayerState invader, IPlayerState defender, bool preview = false)
        {
            this._invader = invader;
            this._defender = defender;
            if (invader != null)
            {
                _invaderFactions = invader.ActiveFactions();
            }

            if (defender != null)
            {
                _defenderFactions = defender.ActiveFactions();
            }

            this._preview = preview;
        }

        public CombatResult CalculateResults()
        {
            this._result = new CombatResult();
            // The board is built from deepDup() results, so every buff, curse and damage below
            // acts on those results.
            _invaderState = _invader != null ? _invader.AttackerLaneState().deepDup() : new BattlefieldState();
            _defenderState = _defender != null ? _defender.BlockerLaneState().deepDup() : new BattlefieldState();
            _board = new Board(_invaderState, _defenderState);

            // Each unit of both sides must have its own UnitMap entry; any mismatch in the count
            // aborts the combat before turn one.
            if (_board.UnitMap.Count != _invaderState.AllUnits().Count() + _defenderState.AllUnits().Count())
                throw new Exception("Did not add units properly");
            
            // The first turn always runs, even when the board already counts as resolved; after
            // that, turns continue until resolution or a cap of 100 turns.
            while (_result.turns.Count == 0 || (!IsResolved(_board) && _result.turns.Count < 100))
            {
                var turn = new CombatResult.Turn();
                _result.turns.Add(turn);

                // Setup happens only on turn one, in this order: faction buffs, then invader
                // effects, then defender effects. The defender Where filter is evaluated lazily,
                // so defenders killed by invader spells are skipped in the defender pass.
                if (_result.turns.Count == 1)
                {
                    ApplyFactions(turn);
                    // Apply before combat effects
                    applyBeforeCombatEffects(_board.InvaderUnits().Where(e => !e.isKilled()), turn, true);
                    applyBeforeCombatEffects(_board.DefenderUnits().Where(e => !e.isKilled()), turn, false);
                    // Units reduced below 1 life by setup spells are logged as pre-move deaths and
                    // taken off the board before any movement.
                    foreach (var killedDuringSetup in _board.AllUnits().Where(u => u.isKilled()))
                    {
                        turn.preMoveDeaths.Add(killedDuringSetup.UnitDef);
                        _board.RemoveDeadUnit(killedDuringSetup.UnitDef);
                    }
                }

                // Only units whose stats changed since the last snapshot are recorded. New units
                // start flagged, so turn one records every unit.
                foreach (var unit in _board.AllUnits())
                {
                    if (unit.StatsChanged)
                    {
                        turn.TrackUnitStats(unit);
                        unit.MarkStatsUnchanged();
                    }
                }
           

                // Four movement passes per turn. Units with the higher Position are an invader's
                // front, so invaders are sorted descending and defenders ascending; in both cases
                // the leading units step first.
                for (var i = 0; i < 4; i++)
                {
                    MoveUnits(_board.InvaderUnits().OrderByDescending(cu => cu.Position), turn, true);
                    MoveUnits(_board.DefenderUnits().OrderBy(cu => cu.Position), turn, false);
                }

                ResolveDamageTurn(turn);

                // From turn two on, a turn with no moves and no attacks ends the loop as a
                // stalemate. The error log only fires if the board counts as resolved anyway.
                if (_result.turns.Count > 1 && turn.unitMoves.Count == 0 && turn.unitAttacks.Count == 0)
                {
                    if (IsResolved(_board))
                        Debug.LogError("Combat somehow resolved without moves or attacks " + _board.DebugPrint());
                    if (_board.InvaderUnits().Any() && _board.DefenderUnits().Any())
                    {
                        Debug.Log("Assuming stalemate combat");
                        _board.DebugPrint();
                    }
                    break;
                }
            }

            if (_result.turns.Count == 100)
            {
                Debug.LogError("Combat never finished " + _board.DebugPrint());
            }

            // Without an invader or a reward list, the result holds only turns and experience,
            // with no gold and no defender damage.
            if (_invader?.Rewards() == null)
            {
                return _result;
            }

            // Only invader units still on the board count. Each surviving Minelayer adds gold
            // equal to its Level.
            int invaderAttack = 0;
            foreach (var unit in _board.InvaderUnits())
            {
                invaderAttack += unit.Attack;
                if (unit.hasKeyword(CreatureKeywords.Minelayer))
                {
                    _result.bonusGoldForInvader += unit.Level;
                }
            }
            
            // Rewards are bought greedily in list order. With attack 150 and reward healths 100,
            // 80, 40, the loop takes 100 (50 left), skips 80 and takes 40, for 140 damage to the
            // defender.
            foreach (var reward in _invader.Rewards())
            {
                if (invaderAttack >= reward.Health)
                {
                    _result.RewardsGained.Add(reward);
                    _result.damageToDefender += reward.Health;
                    invaderAttack -= reward.Health;
                }
            }

            return _result;
        }

        private void ApplyFactions(CombatResult.Turn turn)
        {
            if (_invaderFactions != null)
                ApplyFactions(_board.InvaderUnits(), _invaderFactions, turn);
            
            if (_defenderFactions != null)
                ApplyFactions(_board.DefenderUnits(), _defenderFactions, turn);
        }

        /// <summary>
        /// Level 3 or higher gives the top amount, level 2 the middle amount, and any other level
        /// the lowest. The units are materialised once so every faction sees the same set. Buff
        /// adds up, so bonuses from different factions stack.
        /// </summary>
        private void ApplyFactions(IEnumerable<CombatUnit> allyUnits, Dictionary<Faction, int> factions,
            CombatResult.Turn turn)
        {
            var units = allyUnits.ToList();
            foreach (var (faction, level) in factions)
            {
                switch (faction)
                {
                    // Armor boost 
                    case Faction.EarthenGuardians:
                        // For example, level 3 gives every ally +80 armor and level 1 gives +20.
                        var armor = level > 2 ? 80 : level > 1 ? 40 : 20;
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats { armor = armor });
                        }

                        break;
                    // Total attack boost
                    case Faction.StoneHands:
                        // The per-member amount is multiplied by the number of StoneHands allies
                        // and given to every ally, members or not. At level 2 with three members,
                        // each ally gains +30 attack.
                        var startingAttackFromStoneHands = (level > 2 ? 20 : level > 1 ? 10 : 5) *
                                                           units.Count(u => u.IsFaction(Faction.StoneHands));
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats { attack = startingAttackFromStoneHands });
                        }

                        break;
                    // Focused Attack Boost
                    case Faction.Clan100:
                        // Only the ally with the highest current Attack is buffed. That Attack
                        // includes faction buffs already applied earlier in this loop, and on ties
                        // the first unit in list order wins.
                        if (units.Any())
                        {
                            var mu = units.OrderByDescending(u => u.Attack).First();
                            mu.Buff(new UnitStats
                            {
                                attack = level > 2 ? 120 : level > 1 ? 60 : 30,
                                life = level > 2 ? 400 : level > 1 ? 200 : 100,
                                armor = level > 2 ? 150 : level > 1 ? 100 : 50
                            });
                        }

                        break;
                    // Magic Boost
                    case Faction.HeirsOfMagic:
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats
                            {
                                magicPower = level > 2 ? 45 : level > 1 ? 25 : 15,
                                magicResistance = level > 2 ? 30 : level > 1 ? 20 : 10
                            });
                        }

                        break;

                    // Attack boost and extra range
                    case Faction.Silvershot:
                        // Range +1 is the same at every level; only the attack bonus scales.
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats { attack = level > 2 ? 40 : level > 1 ? 20 : 10, range = 1 });
                        }

                        break;

                    // Attack boost, magic resist
                    case Faction.HoodsOfShadows:
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats
                            {
                                attack = level > 2 ? 40 : level > 1 ? 20 : 10,
                                magicResistance = level > 2 ? 35 : level > 1 ? 25 : 15
                            });
                        }

                        break;

                    // Life, magic
                    case Faction.ChosenOnes:
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats
                            {
                                magicPower = level > 2 ? 30 : level > 1 ? 15 : 10, life = level > 2 ? 100 : level > 1 ? 50 : 25
                            });
                        }

                        break;

                    // Attack and life boost per unit of this faction
                    case Faction.PackMasters:
                        // Only PackMasters members are buffed, scaled by their own count. At level
                        // 1 with four members, each gains +16 attack and +40 life.
                        var packMastersUnits = units.Where(u => u.IsFaction(Faction.PackMasters)).ToList();
                        var count = packMastersUnits.Count;
                        foreach (var mu in packMastersUnits)
                        {
                            mu.Buff(new UnitStats
                            {
                                attack = (level > 2 ? 25 : level > 1 ? 10 : 4) * count,
                                life = (level > 2 ? 35 : level > 1 ? 15 : 10) * count
                            });
                        }

                        break;

                    // Damage invasion
                    case Faction.RavensCall:
                        // Only units flagged as invaders benefit, so this faction gives the
                        // defending side nothing.
                        foreach (var mu in units.Where(u => u.IsInvader))
                        {
                            mu.Buff(new UnitStats { attack = level > 2 ? 100 : level > 1 ? 45 : 20 });
                        }

                        break;
                    case Faction.Macareans:
                        foreach (var mu in units)
                        {
                            mu.Buff(new UnitStats
                            {
                                attack = level > 2 ? 40 : level > 1 ? 20 : 10, armor = level > 2 ? 35 : level > 1 ? 25 : 15
                            });
                        }

                        break;
                    // A faction with no case here throws, which aborts the whole calculation.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Runs every keyword effect a unit has, in this fixed order. offense limits ShadowBoxer to
        /// the invading side and Defender to the defending side. Curses, fireballs and lightning
        /// are negative Buff calls, so they lower Life itself and never touch damage taken or the
        /// evasion shield.
        /// </summary>
        private void applyBeforeCombatEffects(IEnumerable<CombatUnit> units, CombatResult.Turn turn, bool offense)
        {
            foreach (var unit in units)
            {
                // Every unit given to this method must already have an entry in the board's
                // UnitMap.
                if (!_board.UnitMap.ContainsKey(unit.UnitDef))
                {
                    _board.DebugPrint();
                    throw new Exception("Unit " + unit.Name + " not present in _unitMap");
                }

                // The cast is recorded even when no ally stands in front of the unit. Each ally in
                // front gains 30 life per Level.
                if (unit.hasKeyword(CreatureKeywords.Leader))
                {
                    var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.AllyBuff);
                    foreach (var cu in AlliesInFront(unit))
                    {
                        cast.AddTarget(cu);
                        cu.Buff(new UnitStats { life = 30 * unit.Level });
                    }
                }

                // Affects allies within one step in both lane and position, diagonals included.
                if (unit.hasKeyword(CreatureKeywords.NoShoesNoShirtNoProblems))
                {
                    var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.AllyBuff);
                    foreach (var cu in AlliesNextTo(unit))
                    {
                        cast.AddTarget(cu);
                        cu.Buff(new UnitStats { attack = 20 * unit.Level });
                    }
                }

                // Unlike Leader, no cast is recorded when the lane holds no other allies.
                if (unit.hasKeyword(CreatureKeywords.CheerLeader))
                {
                    var allies = AlliesInLane(unit);
                    if (allies.Any())
                    {
                        var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.AllyBuff);
                        foreach (var cu in allies)
                        {
                            cast.AddTarget(cu);
                            cu.Buff(new UnitStats { attack = 10 * unit.Level, life = 10 * unit.Level });
                        }
                    }
                }

                // The bonus is the number of other ShadowBoxers within distance 2. A level 2 unit
                // with one such neighbour gains +40 attack and +20 life.
                if (offense && unit.hasKeyword(CreatureKeywords.ShadowBoxer))
                {
                    var shadowBoxerBonus = InvaderBonusFor(unit);
                    if (shadowBoxerBonus > 0)
                        unit.Buff(new UnitStats { attack = 20 * shadowBoxerBonus * unit.Level, life = 10 * shadowBoxerBonus * unit.Level });
                }

                // Works like ShadowBoxer for defenders. A level 1 Defender with two neighbouring
                // Defenders gains +20 attack and +40 life.
                if (!offense && unit.hasKeyword(CreatureKeywords.Defender))
                {
                    var defenderBonus = DefenderBonusFor(unit);
                    if (defenderBonus > 0)
                        unit.Buff(new UnitStats { attack = 10 * defenderBonus * unit.Level, life = 20 * defenderBonus * unit.Level });
                }

                // Curses only the nearest enemy and does nothing if none exists. Attack never
                // drops below 1, because the Attack property is floored there.
                if (unit.hasKeyword(CreatureKeywords.Hexer))
                {
                    var enemy = _board.NextEnemyWithDistance(unit);
                    if (enemy.Item1 != null)
                    {
                        var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.Curse);
                        cast.AddTarget(enemy.Item1);
                        CurseUnit(turn, enemy.Item1, unit);
                    }
                }

                // The cast is built even when the lane has no enemies, in which case it has no
                // targets.
                if (unit.hasKeyword(CreatureKeywords.HexCaster))
                {
                    var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.Curse);
                    foreach (var enemy in _board.EnemiesInLane(unit))
                    {
                        cast.AddTarget(enemy);
                        CurseUnit(turn, enemy, unit);
                    }
                }

                if (unit.hasKeyword(CreatureKeywords.HexMaster))
                {
                    var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.Curse);
                    foreach (var enemy in _board.AllEnemies(unit))
                    {
                        cast.AddTarget(enemy);
                        CurseUnit(turn, enemy, unit);
                    }
                }

                // The first hit deals 50 per Level plus the levels of allied Wizards. A level 2
                // caster with one level 3 Wizard ally deals 103, then 51 (integer half) to the
                // unit directly behind the target along the caster's direction.
                if (unit.hasKeyword(CreatureKeywords.FireBolt))
                {
                    var enemy = _board.NextEnemyWithDistance(unit);
                    if (enemy.Item1 != null)
                    {
                        var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.Fireball);
                        cast.AddTarget(enemy.Item1);
                        var hitDamage = 50 * unit.Level + WizardBonusFor(unit);
                        FireballUnit(turn, enemy.Item1, hitDamage);
                        var secondHitDamage = hitDamage / 2;
                        if (secondHitDamage > 0)
                        {
                            var unitBehind = _board.UnitDirectlyBehind(enemy.Item1, unit.Direction);
                            if (unitBehind != null)
                            {
                                cast.AddTarget(unitBehind);
                                FireballUnit(turn, unitBehind, secondHitDamage);
                            }
                        }
                    }
                }

                // Hits the enemy in the caster's lane with the highest Attack, for 80 per Level
                // plus allied Wizard levels.
                if (unit.hasKeyword(CreatureKeywords.Lightning))
                {
                    var enemy = StrongestEnemy(unit);
                    if (enemy != null)
                    {
                        var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.LightningStrike);
                        cast.AddTarget(enemy);
                        LightningStrikeUnit(turn, enemy, unit);
                    }
                }

                // Recorded as a Curse cast, but it only weakens enemies in the lane whose tier is
                // strictly below the caster's.
                if (unit.hasKeyword(CreatureKeywords.Teacher))
                {
                    var cast = turn.BuildPreMoveCast(unit, CombatResult.UnitCast.UnitCastType.Curse);
                    foreach (var e in _board.EnemiesInLane(unit))
                    {
                        if (e.Tier < unit.Tier)
                        {
                            cast.AddTarget(e);
                            e.Buff(new UnitStats { attack = -10 * unit.Level, life = -20 * unit.Level });
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Counts other defender-side units with the Defender keyword within distance 2; the unit
        /// itself is excluded.
        /// </summary>
        int DefenderBonusFor(CombatUnit unit)
        {
            return _board.DefenderUnits().Count(u =>
                u != unit && u.hasKeyword(CreatureKeywords.Defender) && _board.DistanceBetweenUnits(unit, u) < 2);
        }

        int InvaderBonusFor(CombatUnit unit)
        {
            return _board.InvaderUnits().Count(u =>
                u != unit && u.hasKeyword(CreatureKeywords.ShadowBoxer) && _board.DistanceBetweenUnits(unit, u) < 2);
        }

        /// <summary>
        /// Returns null when the lane has no enemies. On equal Attack, the Aggregate keeps the
        /// later unit.
        /// </summary>
        CombatUnit StrongestEnemy(CombatUnit unit)
        {
            var units = _board.EnemiesInLane(unit);
            if (!units.Any()) return null;
            return units.Aggregate((x, y) => x.Attack > y.Attack ? x : y);
        }

        /// <summary>
        /// An invader's front is the higher Position and a defender's front the lower one. The
        /// comparison uses the board's recorded position for the caster.
        /// </summary>
        private IEnumerable<CombatUnit> AlliesInFront(CombatUnit unit)
        {
            var gp = _board.PositionOfUnit(unit);
            return unit.IsInvader
                ? _board.InvaderUnits().Where(u => u != unit && u.Position > gp.y)
                : _board.DefenderUnits().Where(u => u != unit && u.Position < gp.y);
        }

        private IEnumerable<CombatUnit> AlliesInLane(CombatUnit unit)
        {
            return unit.IsInvader
                ? _board.InvaderUnits().Where(u => u != unit && u.Lane == unit.Lane)
                : _board.DefenderUnits().Where(u => u != unit && u.Lane == unit.Lane);
        }

        /// <summary>
        /// Sums the levels of the other allied Wizards. A caster's own Wizard keyword adds nothing.
        /// Two allied Wizards of levels 1 and 2 add 3.
        /// </summary>
        private int WizardBonusFor(CombatUnit unit)
        {
            var units = unit.IsInvader ? _board.InvaderUnits() : _board.DefenderUnits();
            return units.Where(u => u != unit && u.hasKeyword(CreatureKeywords.Wizard)).Select(u => u.Level).Sum();
        }

        private IEnumerable<CombatUnit> AlliesNextTo(CombatUnit unit)
        {
            var units = unit.IsInvader ? _board.InvaderUnits() : _board.DefenderUnits();

            // An ally counts here if both its position and its lane are within one step of the
            // caster; the caster itself does not.
            return units.Where(u => u != unit && Math.Abs(u.Position - unit.Position) < 2 && Math.Abs(u.Lane - unit.Lane) < 2);
        }

        /// <summary>
        /// Permanent stat loss of 10 attack and 20 life per caster Level. Enough lost life can kill
        /// the unit through isKilled.
        /// </summary>
        private void CurseUnit(CombatResult.Turn turn, CombatUnit enemy, CombatUnit unit)
        {
            enemy.Buff(new UnitStats { attack = -10 * unit.Level, life = -20 * unit.Level });
        }

        /// <summary>
        /// Damage is applied as lost Life rather than damage taken, so an evasion shield does not
        /// stop it.
        /// </summary>
        private void FireballUnit(CombatResult.Turn turn, CombatUnit enemy, int amount)
        {
            enemy.Buff(new UnitStats { life = -amount });
        }

        private void LightningStrikeUnit(CombatResult.Turn turn, CombatUnit enemy, CombatUnit unit)
        {
            enemy.Buff(new UnitStats { life = -(80 * unit.Level + WizardBonusFor(unit)) });
        }

        /// <summary>
        /// Each living unit attacks the nearest enemy if that enemy's maxDistance is within the
        /// unit's Reach. Removal waits until every unit has acted, so the board is not changed
        /// while AliveUnits is being enumerated.
        /// </summary>
        private void ResolveDamageTurn(CombatResult.Turn turn)
        {
            var killedUnits = new List<CombatUnit>();
            foreach (var mu in _board.AliveUnits())
            {
                var (enemy, distance) = _board.NextEnemyWithDistance(mu);
                if (enemy != null && distance.maxDistance <= mu.Reach())
                {
                    // Deal base damage to target.
                    FightUnit(turn, enemy, mu, killedUnits);

                    // Cleave strikes the unit directly behind the target along the attacker's
                    // direction, at full damage.
                    if (mu.hasKeyword(CreatureKeywords.Cleave))
                    {
                        var secondaryTarget = _board.UnitDirectlyBehind(enemy, mu.Direction);
                        if (secondaryTarget != null)
                        {
                            FightUnit(turn, secondaryTarget, mu, killedUnits);
                        }
                    }

                    if (mu.hasKeyword(CreatureKeywords.Crush))
                    {
                        var secondaryTargets = _board.UnitsNextTo(enemy);
                        foreach (var secondaryTarget in secondaryTargets)
                        {
                            FightUnit(turn, secondaryTarget, mu, killedUnits);
                        }
                    }

                    // Nurser heals itself by 5 life per Tier after each attack it makes, through a
                    // permanent life buff.
                    if (mu.hasKeyword(CreatureKeywords.Nurser))
                    {
                        mu.Buff(new UnitStats { life = 5 * mu.Tier });
                    }
                }
            }

            foreach (var unit in killedUnits)
            {
                _board.RemoveDeadUnit(unit.UnitDef);
            }
        }

        /// <summary>
        /// Damage is computed once and reused. A target that is already dead is skipped and returns
        /// null, so each unit enters killedUnits and gives experience at most once. Flanker adds a
        /// second hit of the same size only if the first did not kill and no limit was given. For
        /// damage 30 against 50 remaining life: the first hit leaves 20, the second kills, and 60
        /// is reported.
        /// </summary>
        private CombatResult.UnitAttack FightUnit(CombatResult.Turn turn, CombatUnit enemy, CombatUnit attackerMu,
            List<CombatUnit> killedUnits, int? damageLimit = null)
        {
            if (enemy.isKilled()) return null;
            var damage = attackerMu.DamageTo(enemy);
            if (damageLimit != null) damage = Math.Min(damage, (int)damageLimit);
            int totalDamage = 0;
            
            var dmgStat = CreateAttackDamage(enemy, damage);
            totalDamage += damage;
            
            CombatResult.UnitAttack attack;
            // The stat update is only queued while the target survives. A killing hit appears only
            // through the killed flag on the UnitAttack.
            if (!CheckUnitDeath(enemy, killedUnits))
            {
                turn.postAttackStatChanges.Add(dmgStat);

                if (attackerMu.hasKeyword(CreatureKeywords.Flanker) && damageLimit == null)
                {
                    var dmgStat2 = CreateAttackDamage(enemy, damage);
                    totalDamage += damage;
                    
                    if (!CheckUnitDeath(enemy, killedUnits))
                        turn.postAttackStatChanges.Add(dmgStat2);
                }
            }

            attack = new CombatResult.UnitAttack(enemy, totalDamage,
                enemy.isKilled(), attackerMu,
                enemy.GridPosition);
            turn.unitAttacks.Add(attack);
            return attack;
        }

        /// <summary>
        /// Experience goes to the side opposite the dead unit: one point per kill.
        /// </summary>
        private bool CheckUnitDeath(CombatUnit targetMu, List<CombatUnit> killedUnits)
        {
            if (targetMu.isKilled())
            {
                killedUnits.Add(targetMu);
                if (targetMu.IsInvader)
                {
                    _result.expForDefender += 1;
                }
                else
                {
                    _result.expForInvader += 1;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// An unused evasion shield absorbs one whole hit and is then spent. The returned update
        /// carries the life remaining either way.
        /// </summary>
        private static UnitStatUpdate CreateAttackDamage(CombatUnit target, int dmg)
        {
            if (target.isKilled())
                Debug.LogError("Trying to mark damage on unit that is already dead");
            if (target.hasKeyword(CreatureKeywords.EvasionShield) && !target.EvasionShieldUsed)
            {
                target.removeEvasionShield();
            }
            else
            {
                target.markDamage(dmg);
            }

            // Unlike the queued update, the reported totalDamage still counts a hit the shield
            // absorbed.
            return new UnitStatUpdate { unit = target.UnitDef, newValue = target.lifeAfterDamage(),  statType = UnitStatUpdate.StatType.Life};
        }

        /// <summary>
        /// A unit moves only when no enemy is in reach and the Board returns a step. The recorded
        /// destination is whatever MoveTo returns.
        /// </summary>
        private void MoveUnits(IEnumerable<CombatUnit> units, CombatResult.Turn turn, bool offence)
        {
            foreach (var combatUnit in units)
            {
                var unitInReach = _board.FirstEnemyInReach(combatUnit);
                GridPosition? maybeNewPosition;
                if (unitInReach == null && (maybeNewPosition = _board.StepToClosestEnemy(combatUnit)) != null)
                {
                    var oldPosition = _board.PositionOfUnit(combatUnit);
                    var gridPosition = (GridPosition)maybeNewPosition;
                    if (gridPosition.Equals(oldPosition))
                    {
                        Debug.LogError("Something went wrong. New position is original position " +
                                      maybeNewPosition + " " + oldPosition);
                    }
                    turn.unitMoves.Add(new CombatResult.UnitMove(combatUnit, oldPosition, _board.MoveTo(combatUnit, gridPosition)));
                }
            }
        }


        /// <summary>
        /// Resolved when either side has no living units, or when no living unit has positive
        /// Attack.
        /// </summary>
        private static bool IsResolved(Board board)
        {
            var invaders = board.InvaderUnits().Where(u => !u.isKilled()).ToList();
            var defenders = board.DefenderUnits().Where(u => !u.isKilled()).ToList();
            if (invaders.Any() && defenders.Any())
            {
                if (invaders.Concat(defenders).Any(e => e.Attack > 0)) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Combat state for a single unit. Effective stats are level-scaled base stats plus the sum of
    /// every Buff; damage taken is kept apart and subtracted from Life.
    /// </summary>
    internal class CombatUnit
    {
        /// <summary>
        /// Kept apart from Life so life buffs and curses change the maximum while damage keeps
        /// accumulating; remaining life is Life minus this.
        /// </summary>
        private int damageTaken = 0;

        public List<CreatureKeywords> _keywords;
        public int Lane;
        public int Position;
        public int Direction;
        public bool IsInvader;
        /// <summary>
        /// The evasion shield works once per unit; after one absorbed hit, this stays true.
        /// </summary>
        bool _evasionShieldUsed;

        readonly UnitStats _baseStats;

        /// <summary>
        /// Each level above 1 adds 40% to attack and life and 100% to armor and magic resistance.
        /// </summary>
        const float AttackBonusPerLevel = .4f;
        const float LifeBonusPerLevel = .4f;
        const float DefenseBonusPerLevel = 1f;

        /// <summary>
        /// The running sum of every Buff call, negative ones included. It is never reset.
        /// </summary>
        UnitStats _permanentStatBuff;


        /// <summary>
        /// Taken from the UnitDef; it scales the stats and the per-level effects.
        /// </summary>
        public int Level {
            get { return _level; }
            
        }

        private int _level = 1;
        /// <summary>
        /// Starts true so the first stat snapshot records every unit.
        /// </summary>
        private bool _statsChanged = true;

        /// <summary>
        /// Tier, base stats and keywords come from the database entry for the unit's type. The
        /// keywords are copied into a new list, and Level comes from the UnitDef.
        /// </summary>
        public CombatUnit(UnitDef unit, int lane, int position, int direction, bool isInvader)
        {
            UnitDef = unit;
            // Load tier, base stats and keywords.
            var info = UnitDatabase.Instance.GetByType(unit.Type);

            this.Tier = info.tier;
            this._baseStats = info.stats;
            this._keywords = new List<CreatureKeywords>(info.keywords);
            this.Lane = lane;
            this.Position = position;
            this.Direction = direction;
            this.IsInvader = isInvader;
            this._level = unit.Level;
        }

        public GridPosition GridPosition => new GridPosition(Lane, Position);

        /// <summary>
        /// Armor 100 gives 0.5 (half damage) and armor 0 gives 0. The Armor and MagicResist
        /// properties are floored at 0, so callers here never pass a negative value.
        /// </summary>
        public static float DamageReductionAt(int armor)
        {
            return 1 - (100f / (100 + armor));
        }

        int AttackModifier => _permanentStatBuff.attack;
    
        int MagicPowerModifier => _permanentStatBuff.magicPower;
        int MagicResistModifier => _permanentStatBuff.magicResistance;
        
        int LifeModifier => _permanentStatBuff.life;
        int ArmorModifier => _permanentStatBuff.armor;
        public UnitDef UnitDef { get; }

        public string Name => UnitDef.Type.ToString();


        /// <summary>
        /// Base 50 at level 3 becomes 50 × 1.8 = 90.
        /// </summary>
        public static int ScaleAttack(int baseAttack, int level)
        {
            return Mathf.RoundToInt(baseAttack * (1 + (AttackBonusPerLevel * (level - 1))));
        }

        public static int ScaleLife(int baseLife, int level)
        {
            return Mathf.RoundToInt(baseLife * (1 + (LifeBonusPerLevel * (level - 1))));
        }

        public static int ScaleArmor(int baseArmor, int level)
        {
            // Base 20 at level 3 becomes 20 × 3 = 60.
            return Mathf.RoundToInt(baseArmor * (1 + (DefenseBonusPerLevel * (level - 1))));
        }

        /// <summary>
        /// Attack and MagicPower never drop below 1, however strong the curses. Life and Armor
        /// floor at 0.
        /// </summary>
        public int Attack => Math.Max(1,ScaleAttack(_baseStats.attack, Level) + AttackModifier);

        public int MagicPower => Math.Max(1,ScaleAttack(_baseStats.magicPower, Level) + MagicPowerModifier);


        public int Life => Math.Max(0,ScaleLife(_baseStats.life, Level) + LifeModifier);
        
        public int Armor => Math.Max(0,ScaleArmor(_baseStats.armor, Level) + ArmorModifier);

        /// <summary>
        /// Magic resistance grows with level at the armor rate, not the attack rate.
        /// </summary>
        public int MagicResist => Math.Max(0,ScaleArmor(_baseStats.magicResistance, Level) + MagicResistModifier);

        public int Tier { get;  }
        public List<CreatureKeywords> Keywords => _keywords;
        public bool EvasionShieldUsed => _evasionShieldUsed;

        /// <summary>
        /// Contains only attack, life, armor and magic resistance; magic power and range are left
        /// out.
        /// </summary>
        public UnitStats SerializedStats => new UnitStats
            { attack = this.Attack, life = this.Life, armor = this.Armor, magicResistance = this.MagicResist };

        public int Reach()
        {
            // Range buffs added through Buff, such as Silvershot's, extend the base range.
            return _baseStats.range + _permanentStatBuff.range;
        }

        public bool hasKeyword(CreatureKeywords keyword)
        {
            return Keywords.Contains(keyword);
        }

        /// <summary>
        /// Checks the database entry each time it is called, rather than a value stored on the
        /// unit.
        /// </summary>
        public bool IsFaction(Faction faction)
        {
            return UnitDatabase.Instance.GetByType(this.UnitDef.Type).factions.Contains(faction);
        }

        public void markDamage(int damage)
        {
            damageTaken += damage;
        }

        /// <summary>
        /// Dead once remaining life falls below 1. This can also happen through a negative life
        /// buff with no damage taken.
        /// </summary>
        public bool isKilled()
        {
            return lifeAfterDamage() < 1;
        }

        /// <summary>
        /// Ruthless ignores armor. Magic damage always applies, since MagicPower is at least 1.
        /// Attack 100 against armor 100 gives 50; MagicPower 1 against resistance 0 adds 1; the hit
        /// is 51. The total is never below 1.
        /// </summary>
        public int DamageTo(CombatUnit target)
        {
            float physicalDamage = 0;
            float magicDamage = 0;

            if (hasKeyword(CreatureKeywords.Ruthless))
                physicalDamage = Attack;
            else
                physicalDamage = Attack * (1 - DamageReductionAt(target.Armor));
            
            magicDamage = MagicPower * (1 - DamageReductionAt(target.MagicResist));
    
            return Math.Max(1, Mathf.RoundToInt((physicalDamage + magicDamage)));
        }

        public bool StatsChanged => _statsChanged;

        public void MarkStatsUnchanged()
        {
            _statsChanged = false;
        }

        public int lifeAfterDamage()
        {
            return Life - damageTaken;
        }


        public void removeEvasionShield()
        {
            _evasionShieldUsed = true;
        }

        /// <summary>
        /// Adds every field to the running buff and flags the stats as changed. Negative values are
        /// how curses and spell damage are applied.
        /// </summary>
        public void Buff(UnitStats unitStats)
        {
            this._permanentStatBuff.armor += unitStats.armor;
            this._permanentStatBuff.attack += unitStats.attack;
            this._permanentStatBuff.life += unitStats.life;
            this._permanentStatBuff.range += unitStats.range;
            this._permanentStatBuff.magicPower += unitStats.magicPower;
            this._permanentStatBuff.magicResistance += unitStats.magicResistance;
            this._permanentStatBuff.manaPerTurn += unitStats.manaPerTurn;
                        
            _statsChanged = true;
        }
    }
}
