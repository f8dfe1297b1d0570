/*
 * Holds one player's match state (gold, life, experience, free rerolls, hand, shop offer, round
 * rewards and the attack and block battlefields) and turns changes to it into C# events for the
 * client UI. Client-side Try* and wrapper methods forward each request to a ServerRpc, which
 * checks it and changes server-owned NetworkVariables, NetworkLists and battlefield objects.
 * Buying passes through BuyUnit, which charges gold, removes the offer and calls CheckUnitCombine
 * to merge matching units into one of the next level, or to defer the merge into _unitCombineHold
 * until ClearUnitCombineHold runs. Phase changes, combat summaries, errors and opponent details go
 * from server to clients through ClientRpcs, each of which does nothing when the NetworkManager is
 * missing or not listening. Level is worked out from experience against the experiencePerLevel
 * breakpoint list, which has to be set before any experience change fires, because the level and
 * progress methods iterate it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using combat;
using ExtensionMethods;
using NetworkedCollections;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Shared
{
    public partial class PlayerState : NetworkBehaviour, model.IPlayerState
    {
        public event Action<IEnumerable<model.UnitDef?>> HandUpdated;
        public event Action<model.BattlefieldState.Type, model.NetworkedBattlefield> LanesUpdated;
        public event Action<model.BattlefieldState.Type> UnitAddedToBattlefield;
        public event Action<model.UnitDef> UnitLevelUp;
        public event Action<string, int> OpponentChanged;
        public event EventHandler<Tuple<int, int, int>> ExperienceChanged;
        public event EventHandler<int> PlayerLevelChanged;
        public event EventHandler<string> ErrorMessageCaused;
        public event EventHandler<Tuple<string, string>> NotificationMessageSent;
        public event EventHandler InvadersChanged;
        public event EventHandler BuyPhaseStarted;
        public event Action AttackPhaseStarted;
        public event Action BlockPhaseStarted;
        public event EventHandler<CombatResult> AttackPlaybackStarted;
        public event EventHandler<CombatResult> BlockPlaybackStarted;
        public event EventHandler<float> TimerChanged;
        public event EventHandler<List<PlayerState>> PlayerListSet;
        public event EventHandler<List<PlayerState>> MatchupOrderChanged;

        /// <summary>
        /// Initial value for _life, set in Awake.
        /// </summary>
        public const int PlayerStartingLife = 40;
        private readonly NetworkVariable<int> _gold = new NetworkVariable<int>();
        private NetworkVariable<int> _life;
        private NetworkVariable<int> _experience;
        /// <summary>
        /// NonSerialized keeps Unity from saving this counter with the component or showing it in
        /// the inspector.
        /// </summary>
        [NonSerialized] public int BonusUnitsNextRound;
        private NetworkVariable<int> _freeRerolls;
        /// <summary>
        /// Hand slots as nullable units; an empty slot holds null, and FirstOpenSlot,
        /// FirstFreeIndex and IndexOf work out positions from it.
        /// </summary>
        private NetworkedCollections.NetworkedUnitList _handState;
        private NetworkList<model.RewardDef> _roundRewards;
        private NetworkList<model.UnitDef> _availableUnits;
        /// <summary>
        /// Attack and block battlefields are plain server-side objects. Ownership checks, selling
        /// rules and the placement cap all read these two instances, and BattlefieldType and
        /// otherBattlefieldState tell them apart by reference.
        /// </summary>
        private readonly model.BattlefieldState _attackersPerBattlefield = new model.BattlefieldState();
        private readonly model.BattlefieldState _blockersPerBattlefield = new model.BattlefieldState();
        public GameObject unitPrefab;
        public PlayerAI AI;
        public int Gold => _gold.Value;

        /// <summary>
        /// Exposes the replicated life variable's change delegate, so subscribers receive the
        /// previous and new values on every replica.
        /// </summary>
        public NetworkVariable<int>.OnValueChangedDelegate LifeChanged
        {
            get => _life.OnValueChanged;
            set => _life.OnValueChanged = value;
        }

        public int Life => _life.Value;
        private readonly NetworkVariable<FixedString32Bytes> _name = new NetworkVariable<FixedString32Bytes>();
        private readonly NetworkVariable<int> _avatarIx = new NetworkVariable<int>();
        private int Experience => _experience.Value;
        private OpponentState _opponentState;
        public int FreeRerolls => _freeRerolls.Value;
        /// <summary>
        /// Cumulative experience thresholds, read in ascending order: reaching the n-th entry means
        /// level n+1.
        /// </summary>
        private List<short> experiencePerLevel;
        private List<string> _rewardLog;
        private List<string> _combatLog;
        /// <summary>
        /// Unit type and level pairs whose merge was put off during playback or block phase.
        /// ClearUnitCombineHold retries them and then empties the list.
        /// </summary>
        private readonly List<Tuple<model.UnitType, int>> _unitCombineHold = new List<Tuple<model.UnitType, int>>();
        
        [NonSerialized] public bool MarketLocked;
        
        /// <summary>
        /// Only updated by the phase ClientRpcs, so it reflects the most recent phase this replica
        /// was told about.
        /// </summary>
        public GamePhaseManager.Phase lastKnownPhase;

        /// <summary>
        /// The NetworkVariables and lists are built here, before the object spawns, so Netcode can
        /// register and sync them. The hand and experience change hooks are also attached here,
        /// once per instance.
        /// </summary>
        private void Awake()
        {
            _life = new NetworkVariable<int>(PlayerStartingLife);
            _experience = new NetworkVariable<int>(0);
            _freeRerolls = new NetworkVariable<int>();
            _roundRewards = new NetworkList<model.RewardDef>();
            _availableUnits = new NetworkList<model.UnitDef>(new List<model.UnitDef>());
            _handState = new NetworkedCollections.NetworkedUnitList();
            _handState.OnValueChanged += h => HandUpdated?.Invoke(h);
            // Each experience change first raises Level if needed, then reports progress inside
            // the current level, the size of the current level and the level. Example with
            // breakpoints [2, 6, 12] and 7 experience: (1, 6, 3).
            _experience.OnValueChanged += (_, _) =>
            {
                CheckLevelUp();
                ExperienceChanged?.Invoke(this, new Tuple<int, int, int>(ExpInThisLevel(), ExpForNextLevel(), Level));
            };
        }

        public NetworkVariable<int>.OnValueChangedDelegate GoldChanged
        {
            get => _gold.OnValueChanged;
            set => _gold.OnValueChanged = value;
        }

        public combat.CombatResult LastAttackCombatResult { get; private set; }
        public combat.CombatResult LastBlockCombatResult { get; private set; }

        public string Name
        {
            get => _name.Value.ToString();
            set => _name.Value = value;
        }

        public int AvatarIx
        {
            get => _avatarIx.Value;
            set => _avatarIx.Value = value;
        }

        /// <summary>
        /// Looks up OpponentState on the same GameObject the first time it is read and reuses the
        /// cached reference after that. It stays null if the component is absent.
        /// </summary>
        public OpponentState OpponentState
        {
            get
            {
                if (_opponentState == null)
                {
                    _opponentState = GetComponent<OpponentState>();
                }

                return _opponentState;
            }
        }

        /// <summary>
        /// Derived locally from experience by CheckLevelUp rather than replicated, so each replica
        /// computes its own value when experience changes.
        /// </summary>
        public int Level { get; private set; }

        public NetworkVariable<int>.OnValueChangedDelegate FreeRerollsChanged
        {
            get => _freeRerolls.OnValueChanged;
            set => _freeRerolls.OnValueChanged = value;
        }

        /// <summary>
        /// Subscribes the given handler to reward list changes. There is no matching unsubscribe
        /// here.
        /// </summary>
        public void OnRewardsChanged(NetworkList<model.RewardDef>.OnListChangedDelegate action)
        {
            _roundRewards.OnListChanged += action;
        }

        public void OnBuylistChanged(NetworkList<model.UnitDef>.OnListChangedDelegate action)
        {
            _availableUnits.OnListChanged += action;
        }

        /// <summary>
        /// Level only ever goes up here. A drop in experience leaves Level and the event unchanged.
        /// </summary>
        private void CheckLevelUp()
        {
            var calculatedLevel = LevelFromExp();
            if (calculatedLevel > Level)
            {
                Level = calculatedLevel;
                PlayerLevelChanged?.Invoke(this, Level);
            }
        }

        public void MakeAI()
        {
            AI = new PlayerAI(this);
        }

        /// <summary>
        /// Counts breakpoints at or below current experience, plus one. Example with [2, 6, 12] and
        /// 7 experience: it passes 2 and 6, stops at 12 and returns 3. With 12 or more experience
        /// it runs off the end and returns 4, one more than the list length.
        /// </summary>
        private int LevelFromExp()
        {
            var level = 1;
            foreach (var levelExpBreakpoint in experiencePerLevel)
            {
                if (levelExpBreakpoint > Experience)
                {
                    return level;
                }

                level++;
            }

            return level;
        }

        /// <summary>
        /// Width of the current level's band: the first breakpoint above current experience minus
        /// the breakpoint just before it, starting from 0. Example with [2, 6, 12] and 7
        /// experience: 12 - 6 = 6. It returns 0 once experience reaches the last breakpoint.
        /// </summary>
        public int ExpForNextLevel()
        {
            var levelStart = 0;
            foreach (var levelExpBreakpoint in experiencePerLevel)
            {
                if (levelExpBreakpoint > Experience)
                {
                    return levelExpBreakpoint - levelStart;
                }

                levelStart = levelExpBreakpoint;
            }

            return 0;
        }

        public void InformTimerChanged(float inSeconds)
        {
            InvokeTimerChangedClientRpc(inSeconds);
        }

        /// <summary>
        /// Runs on every client. The guard skips the event while networking is not running, for
        /// example during shutdown.
        /// </summary>
        [ClientRpc]
        public void InvokeTimerChangedClientRpc(float inSeconds)
        {
            if (!(NetworkManager is { IsListening: true }))
            {
                return;
            }

            TimerChanged?.Invoke(this, inSeconds);
        }

        /// <summary>
        /// Walks the breakpoints from highest to lowest and subtracts the first one at or below
        /// current experience. Example with [2, 6, 12] and 7 experience: 7 - 6 = 1. Below the first
        /// breakpoint it returns the raw experience.
        /// </summary>
        public int ExpInThisLevel()
        {
            foreach (var levelExpBreakpoint in experiencePerLevel.Reverse<short>())
            {
                if (levelExpBreakpoint <= Experience)
                {
                    return Experience - levelExpBreakpoint;
                }
            }

            return Experience;
        }

        /// <summary>
        /// Write to a NetworkVariable; only the server may call this. A negative amount subtracts,
        /// with no floor at zero.
        /// </summary>
        public void AddGold(int amount)
        {
            _gold.Value += amount;
        }

        public void AddFreeRerolls(int amount)
        {
            _freeRerolls.Value += amount;
        }

        /// <summary>
        /// Builds a multi-line summary from the last combat results and sends it through
        /// NotificationMessageSent. Without an attack result it sends nothing at all. Block lines
        /// appear only when a block result exists and has a positive value, because the
        /// null-conditional comparison is false for null.
        /// </summary>
        public void ShowCombatResults()
        {
            if (LastAttackCombatResult == null)
            {
                return;
            }
            string statement = "";
            foreach (var r in LastAttackCombatResult.RewardsGained)
            {
                statement += $"{r.FullRewardText()} gained\n";
            }
            if (LastAttackCombatResult.expForInvader > 0)
            {
                statement += $"{LastAttackCombatResult.expForInvader.ToString()} Exp gained from attacking\n";
            }
            if (LastAttackCombatResult.bonusGoldForInvader > 0)
            {
                statement += $"{LastAttackCombatResult.bonusGoldForInvader.ToString()} bonus gold gained\n";
            }
            if (LastBlockCombatResult?.expForDefender > 0)
            {
                statement += $"{LastBlockCombatResult.expForDefender.ToString()} Exp gained from defending\n";
            }
            if (LastBlockCombatResult?.damageToDefender > 0)
            {
                statement += $"{LastBlockCombatResult.damageToDefender.ToString()} life lost\n";
            }
            SendOutCombatSummary("Combat finished", statement);
        }

        public void SendOutCombatSummary(string notificationTitle, string summaryBody)
        {
            NotificationMessageSent?.Invoke(this, new Tuple<string, string>(notificationTitle, summaryBody));
        }

        /// <summary>
        /// Inserts at the front, so the newest entry comes first and rewardLogText returns the ten
        /// most recent.
        /// </summary>
        public void LogReward(string text)
        {
            _rewardLog.Insert(0, text);
        }

        public void LogCombat(string text)
        {
            _combatLog.Insert(0, text);
        }

        public void AddExp(int amount)
        {
            _experience.Value += amount;
        }

        /// <summary>
        /// Counts factions across both battlefields only; units in hand are left out.
        /// </summary>
        public Dictionary<Faction, int> AllFactions()
        {
            return AllFactions(_attackersPerBattlefield.AllUnits().Concat(_blockersPerBattlefield.AllUnits()));
        }

        /// <summary>
        /// Each distinct unit type is counted once, so two copies of the same type add 1 to each of
        /// its factions, not 2. Every faction the type lists is incremented.
        /// </summary>
        public static Dictionary<Faction, int> AllFactions(IEnumerable<model.UnitDef> units)
        {
            var unitInfos = units.Select(u => u.Type).Distinct().Select(UnitDatabase.Instance.GetByType);
            var factionCount = new Dictionary<Faction, int>();
            foreach (var unitInfo in unitInfos)
            {
                foreach (var faction in unitInfo.factions)
                {
                    if (!factionCount.ContainsKey(faction))
                    {
                        factionCount[faction] = 0;
                    }

                    factionCount[faction] += 1;
                }
            }

            return factionCount;
        }

        public Dictionary<Faction, int> ActiveFactions()
        {
            return ActiveFactions(AllFactions());
        }

        /// <summary>
        /// For each faction, finds the highest breakpoint not above its count and reports its
        /// 1-based tier. Example with breakpoints {2, 4, 6} and a count of 5: 4 is chosen, its
        /// index is 1, so the tier is 2. A count of 1 matches no breakpoint, LastOrDefault gives 0,
        /// and the faction is left out.
        /// </summary>
        public static Dictionary<Faction, int> ActiveFactions(Dictionary<Faction, int> allFactions)
        {
            var active = new Dictionary<Faction, int>();
            foreach (var faction in allFactions)
            {
                var breakpoints = UnitDatabase.FactionBreakpoints[(int) faction.Key];
                var activeBreakpoint = breakpoints.LastOrDefault(bp => bp <= faction.Value);
                if (activeBreakpoint > 0)
                {
                    active[faction.Key] = Array.IndexOf(breakpoints, activeBreakpoint) + 1;
                }
            }

            return active;
        }

        public IEnumerable<model.UnitDef> BuyableUnits()
        {
            foreach (var unit in _availableUnits)
            {
                yield return unit;
            }
        }

        /// <summary>
        /// Replaces the whole offer. Each Clear and Add is a separate replicated list change, so
        /// listeners see a clear followed by one add per unit.
        /// </summary>
        public void SetAvailableUnits(List<model.UnitDef> units)
        {
            _availableUnits.Clear();
            foreach (var unit in units)
            {
                _availableUnits.Add(unit);
            }
        }

        /// <summary>
        /// If the hand is full, FirstOpenSlot returns -1 and the server RPC then ignores the
        /// request.
        /// </summary>
        public void TryBuyingUnit(model.UnitDef unit)
        {
            TryBuyingUnit(unit, FirstOpenSlot());
        }


        public void TryBuyingUnitToBattlefield(model.UnitDef unit, model.BattlefieldState.Type battlefieldType,
            int laneIx, int slotIx)
        {
            BuyUnitToBattlefieldServerRpc(unit, battlefieldType, laneIx, slotIx);
        }

        public void TryBuyingUnit(model.UnitDef unit, int ix)
        {
            BuyUnitServerRpc(unit, ix);
        }

        /// <summary>
        /// Index of the first empty hand slot, or -1 when every slot is filled.
        /// </summary>
        private int FirstOpenSlot()
        {
            var n = 0;
            foreach (var slot in _handState)
            {
                if (!slot.HasValue)
                {
                    return n;
                }

                n++;
            }

            return -1;
        }

        /// <summary>
        /// Negative slots are dropped silently, and an occupied slot is rejected before any gold is
        /// spent. If BuyUnit merged the purchase into an upgrade, it returns false and the bought
        /// unit is not placed, because the merged unit is already in hand.
        /// </summary>
        [ServerRpc]
        public void BuyUnitServerRpc(model.UnitDef unit, int targetSlot)
        {
            if (targetSlot >= 0)
            {
                if (_handState.IsFull(targetSlot))
                {
                    Debug.LogError("Slot is not empty! " + targetSlot);
                    return;
                }

                if (BuyUnit(unit))
                {
                    _handState.PlaceUnit(targetSlot, unit);
                }
            }
        }

        /// <summary>
        /// Only an empty slot is bought into. As with hand purchases, a purchase that caused a
        /// merge places nothing here.
        /// </summary>
        [ServerRpc]
        public void BuyUnitToBattlefieldServerRpc(model.UnitDef unit, model.BattlefieldState.Type battlefieldType,
            int laneIx, int slotIx)
        {
            var battlefieldState = (battlefieldType == model.BattlefieldState.Type.Attack)
                ? _attackersPerBattlefield
                : _blockersPerBattlefield;
            var existing = battlefieldState[laneIx][slotIx];
            if (!existing.HasValue && BuyUnit(unit))
            {
                battlefieldState.PlaceUnit(laneIx, slotIx, unit);
            }
        }

        /// <summary>
        /// Order matters. Availability is checked first so an offer cannot be bought twice, and
        /// gold is deducted and the offer removed before the merge check, so a merge sees the cost
        /// already paid. True means the caller still has to place the unit; false means it failed
        /// or was merged.
        /// </summary>
        private bool BuyUnit(model.UnitDef unit)
        {
            if (!_availableUnits.Contains(unit))
            {
                Debug.LogWarning("Trying to buy unit that isn't available");
                return false;
            }

            var price = UnitDatabase.PriceFor(unit.Type);
            if (Gold >= price)
            {
                _gold.Value -= price;
                _availableUnits.Remove(unit);
                if (!CheckUnitCombine(unit.Type, unit.Level, unit))
                {
                    return true;
                }

                return false;
            }

            // Sent only to the owning client through a targeted ClientRpc.
            ErrorMessage("Not enough gold to buy unit");

            return false;
        }

        /// <summary>
        /// The threshold depends on whether the bought unit is already owned. When buying, it is
        /// not yet placed, so two owned matches plus the purchase reach three. Without it, three
        /// owned matches are needed. Example: owning two level-1 units of a type and buying a third
        /// gives 2 &gt; 1, both owned copies are removed and one level-2 unit goes into the first
        /// free hand slot.
        /// </summary>
        private bool CheckUnitCombine(model.UnitType unitType, int level, model.UnitDef? unownedUnit = null)
        {
            var matchingUnits = OwnedUnitsMatching(unitType, level);
            if (matchingUnits.Count > (unownedUnit.HasValue ? 1 : 2))
            {
                var inLanes = UnitsInLanes().ToList();
                // The merge is put off during playback if any matching unit sits in a lane, and
                // during block phase if any sits among attackers, so units already committed to
                // combat are not removed. A deferred case goes into _unitCombineHold and returns
                // false, so a purchase is still placed normally.
                if ((!GameState.Instance.gamePhaseManager.inPlaybackPhase()) ||
                    !matchingUnits.Any(u => inLanes.Contains(u)))
                {
                    if ((!GameState.Instance.gamePhaseManager.inBlockPhase()) ||
                        !(matchingUnits.Any(u => _attackersPerBattlefield.ContainsUnit(u))))
                    {
                        foreach (var unit in matchingUnits)
                        {
                            RemoveOwnedUnit(unit);
                        }

                        var newUnit = new model.UnitDef()
                        {
                            Id = Guid.NewGuid(), Type = matchingUnits[0].Type, Level = matchingUnits[0].Level + 1
                        };
                        _handState.PlaceUnit(_handState.FirstFreeIndex(), newUnit);
                        UnitLevelUpClientRpc(newUnit, OwnerClientParams);
                        // Recursion lets a new unit chain into further merges. Example: three
                        // level-2 units created in turn merge into a level 3. No unowned unit is
                        // passed, so three owned matches are needed at the higher level.
                        CheckUnitCombine(unitType, level + 1);
                        return true;
                    }
                }

                _unitCombineHold.Add(new Tuple<model.UnitType, int>(unitType, level));
                return false;
            }

            return false;
        }

        /// <summary>
        /// Distinct collapses repeated type and level pairs, because Tuple compares by value. Each
        /// retry runs without an unowned unit, so it needs three owned matches. The hold is cleared
        /// after the loop whether or not a retry merged anything.
        /// </summary>
        public void ClearUnitCombineHold()
        {
            foreach (var t in _unitCombineHold.Distinct().ToList())
            {
                Debug.Log("Checking " + t.Item1.ToString() + " " + t.Item2.ToString());
                if (!CheckUnitCombine(t.Item1, t.Item2))
                {
                    Debug.LogError("Unit combine hold clear failed for " + t.Item1.ToString() + " " + t.Item2.ToString() + " (" + string.Join(",", (OwnedUnits().Select(u => u.Type.ToString() + " " + u.Level.ToString()))) + ")");
                }
            }

            _unitCombineHold.Clear();
        }


        /// <summary>
        /// True when at least two other owned units share this unit's type and level. The unit
        /// itself is excluded by equality.
        /// </summary>
        public bool IsUnitCombinable(model.UnitDef unit)
        {
            return OwnedUnitsMatching(unit.Type, unit.Level).Count(u => !u.Equals(unit)) > 1;
        }

        private List<model.UnitDef> OwnedUnitsMatching(model.UnitType unitType, int level)
        {
            return OwnedUnits().Where(owned => owned.Type == unitType && owned.Level == level).ToList();
        }

        public IEnumerable<model.UnitDef> UnitsInLanes()
        {
            foreach (var unit in _attackersPerBattlefield.AllUnits())
            {
                yield return unit;
            }

            foreach (var unit in _blockersPerBattlefield.AllUnits())
            {
                yield return unit;
            }
        }

        /// <summary>
        /// Links the opponent on the server side, then sends the opponent's name and avatar only to
        /// this player's client.
        /// </summary>
        public void setOpponent(PlayerState op)
        {
            if (OpponentState == null)
            {
                Debug.LogError("Missing OpponentState Component");
            }

            OpponentState.setOppPlayerState(op);
            InformNewOpponentClientRpc(op.Name, op.AvatarIx, OwnerClientParams);
        }

        /// <summary>
        /// Restricts a ClientRpc to this object's owning client, so other players do not receive
        /// private messages such as errors or level-ups.
        /// </summary>
        private ClientRpcParams OwnerClientParams =>
            new ClientRpcParams {Send = {TargetClientIds = new[] {OwnerClientId}}};

        [ClientRpc]
        public void UnitLevelUpClientRpc(model.UnitDef unitDef, ClientRpcParams clientRpcParams = default)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            UnitLevelUp?.Invoke(unitDef);
        }


        [ClientRpc]
        public void InformNewOpponentClientRpc(string opponentName, int avatarIx,
            ClientRpcParams clientRpcParams = default)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            OpponentChanged?.Invoke(opponentName, avatarIx);
        }

        public void TrySendUnitToLane(model.UnitDef unit, model.BattlefieldState.Type battlefieldType, int laneIx, int slotIx)
        {
            SendUnitToLaneServerRpc(unit, battlefieldType, laneIx, slotIx);
        }

        public void TrySendUnitToLane(model.UnitDef unit, model.BattlefieldState.Type targetBattlefield, Tuple<int,int> slot)
        {
            SendUnitToLaneServerRpc(unit, targetBattlefield, slot.Item1, slot.Item2);
        }
        
        /// <summary>
        /// A unit coming from hand trades places with whatever occupies the target slot. The hand
        /// slot receives the target's previous unit, or null if the slot was empty. A unit already
        /// on a battlefield is moved into an empty target, or swaps with the occupant, which goes
        /// back to the mover's original slot. An unowned unit raises an exception instead of being
        /// ignored.
        /// </summary>
        [ServerRpc]
        public void SendUnitToLaneServerRpc(model.UnitDef unit, model.BattlefieldState.Type targetBattlefieldType, int laneIx, int unitIx)
        {
            if (!UnitOwned(unit))
            {
                throw new Exception("Unit is not owned " + unit);
            }

            var destinationBattlefield = (targetBattlefieldType == model.BattlefieldState.Type.Attack) ? _attackersPerBattlefield : _blockersPerBattlefield;
            var destinationUnit = destinationBattlefield[laneIx][unitIx];
            if (destinationUnit.Equals(unit))
            {
                Debug.Log("Unit is already in this slot");
                return;
            }

            var handUnitIx = _handState.IndexOf(unit);
            if (handUnitIx >= 0)
            {
                _handState.PlaceUnit(handUnitIx, destinationUnit);
                if (destinationUnit.HasValue)
                {
                    destinationBattlefield.RemoveUnit(destinationUnit.Value);
                }
                destinationBattlefield.PlaceUnit(laneIx, unitIx, unit);
                return;
            }

            // Unit is on one of the battlefields
            var fromBattlefield = IsUnitOnBattlefield(_attackersPerBattlefield, unit)
                ? _attackersPerBattlefield
                : IsUnitOnBattlefield(_blockersPerBattlefield, unit)
                    ? _blockersPerBattlefield
                    : null;
            // The origin slot has to be read before RemoveUnit so the displaced unit can go back
            // to the same place.
            var originSlot = fromBattlefield.IndexOfUnit(unit);
            if (!destinationUnit.HasValue)
            {
                fromBattlefield.RemoveUnit(unit);
                destinationBattlefield.PlaceUnit(laneIx, unitIx, unit);
                return;
            }

            // Swap battlefield spaces
            fromBattlefield.RemoveUnit(unit);
            destinationBattlefield.RemoveUnit(destinationUnit.Value);
            fromBattlefield.PlaceUnit(originSlot, destinationUnit.Value);
            destinationBattlefield.PlaceUnit(laneIx, unitIx, unit);
        }

        /// <summary>
        /// Maps one of this player's battlefields to the other. Any other instance raises
        /// ArgumentException.
        /// </summary>
        private model.BattlefieldState otherBattlefieldState(model.BattlefieldState battlefieldState)
        {
            if (battlefieldState == _attackersPerBattlefield)
            {
                return _blockersPerBattlefield;
            }

            if (battlefieldState == _blockersPerBattlefield)
            {
                return _attackersPerBattlefield;
            }

            throw new ArgumentException("Passed battlefield isn't one of the options");
        }

        public bool UnitOwned(model.UnitDef unit)
        {
            return _handState.Contains(unit) ||
                   _attackersPerBattlefield.ContainsUnit(unit) ||
                   _blockersPerBattlefield.ContainsUnit(unit);
        }

        public void TrySwapUnitInHand(model.UnitDef unit, int ix)
        {
            SwapUnitInHandServerRpc(unit, ix);
        }

        /// <summary>
        /// Finds the unit's current hand index and swaps it with the target index. The contents of
        /// both slots trade places.
        /// </summary>
        [ServerRpc]
        public void SwapUnitInHandServerRpc(model.UnitDef unit, int ix)
        {
            if (!NetworkManager.IsServer) return;
            var originIx = _handState.IndexOf(unit);
            _handState.Swap(originIx, ix);
        }

        public void TryMovingUnitFromLaneToHand(model.UnitDef unit)
        {
            MoveUnitFromLaneToHandServerRpc(unit);
        }

        [ServerRpc]
        public void MoveUnitFromLaneToHandServerRpc(model.UnitDef unit)
        {
            if (AttackerLaneState().ContainsUnit(unit))
            {
                MoveUnitFromLaneToHand(_attackersPerBattlefield, unit);
            }
            else if (BlockerLaneState().ContainsUnit(unit))
            {
                MoveUnitFromLaneToHand(_blockersPerBattlefield, unit);
            }
            else
            {
                Debug.Log("Tried removing unit that is not on either battlefield " + unit);
            }
        }

        /// <summary>
        /// Takes the first free hand slot. When the hand is full it returns false and leaves the
        /// unit on the battlefield, which ReturnExtraUnits relies on to decide whether to sell
        /// instead.
        /// </summary>
        public bool MoveUnitFromLaneToHand(model.BattlefieldState battlefieldState, model.UnitDef unit)
        {
            var handIx = _handState.FirstFreeIndex();
            if (handIx >= 0)
            {
                battlefieldState.RemoveUnit(unit);
                _handState[handIx] = unit;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gathers attackers, then blockers, then non-empty hand slots into a fresh list, so
        /// callers may change the hand or battlefields while using the result.
        /// </summary>
        public IEnumerable<model.UnitDef> OwnedUnits()
        {
            var owned = new List<model.UnitDef>(_attackersPerBattlefield.AllUnits());
            owned.AddRange(_blockersPerBattlefield.AllUnits());
            owned.AddRange(UnitsInHand.Where(u => u != null).Select(u => u.Value));
            return owned;
        }

        public IEnumerable<model.UnitDef?> UnitsInHand
        {
            get
            {
                foreach (var unit in _handState)
                {
                    yield return unit;
                }
            }
        }

        public model.IBattlefield BlockerLaneState()
        {
            return _blockersPerBattlefield;
        }

        public model.IBattlefield AttackerLaneState()
        {
            return _attackersPerBattlefield;
        }

        public model.BattlefieldState FullBlockerLaneState()
        {
            return _blockersPerBattlefield;
        }

        public model.BattlefieldState FullAttackerLaneState()
        {
            return _attackersPerBattlefield;
        }

        /// <summary>
        /// Checks by lane index, where -1 means the unit is in no lane.
        /// </summary>
        public bool IsUnitOnBattlefield(model.BattlefieldState battlefieldState, model.UnitDef unit)
        {
            return battlefieldState.LaneIndexOfUnit(unit) != -1;
        }

        public bool IsUnitOnBattlefield(model.UnitDef unit)
        {
            return IsUnitOnBattlefield(_attackersPerBattlefield, unit) ||
                   IsUnitOnBattlefield(_blockersPerBattlefield, unit);
        }

        /// <summary>
        /// Replaces the replicated reward list with the given rewards.
        /// </summary>
        public void AssignRewards(List<model.RewardDef> rewards)
        {
            _roundRewards.Clear();
            foreach (var reward in rewards)
            {
                _roundRewards.Add(reward);
            }
        }

        public IEnumerable<model.RewardDef> Rewards()
        {
            foreach (var reward in _roundRewards)
            {
                yield return reward;
            }
        }

        /// <summary>
        /// Clamped so life never goes below 0.
        /// </summary>
        public void takeDamage(int damage)
        {
            _life.Value = Math.Max(Life - damage, 0);
        }

        public string rewardLogText()
        {
            return string.Join("\n", _rewardLog.Take(10));
        }

        public string combatLogText()
        {
            return string.Join("\n", _combatLog.Take(10));
        }

        /// <summary>
        /// Replaces both logs with new empty lists, which LogReward, LogCombat and the log text
        /// methods then use.
        /// </summary>
        public void clearLogs()
        {
            _rewardLog = new List<string>();
            _combatLog = new List<string>();
        }

        /// <summary>
        /// Copies the current offer and then empties the replicated list, returning the units to
        /// the caller.
        /// </summary>
        public List<model.UnitDef> popAvailableUnits()
        {
            List<model.UnitDef> output = new List<model.UnitDef>();
            foreach (var unit in _availableUnits)
            {
                output.Add(unit);
            }

            _availableUnits.Clear();
            return output;
        }

        /// <summary>
        /// The permission check runs first on the caller, and SellUnitServerRpc repeats it on the
        /// server before paying out.
        /// </summary>
        public void TrySellingUnit(model.UnitDef unit)
        {
            if (SellingAllowed(unit))
            {
                SellUnitServerRpc(unit);
            }
            else
            {
                Debug.LogWarning("Unit can not be sold");
            }
        }

        /// <summary>
        /// Units in hand can always be sold. Attackers can be sold only in buy or attack phase.
        /// Blockers can be sold in buy, attack or block phase.
        /// </summary>
        public bool SellingAllowed(model.UnitDef unit)
        {
            if (!UnitOwned(unit))
            {
                Debug.LogWarning("Tried to sell unit that is not owned");
                return false;
            }

            if (UnitsInHand.Contains(unit))
            {
                return true;
            }

            if (_attackersPerBattlefield.ContainsUnit(unit))
            {
                return GameState.Instance.gamePhaseManager.inBuyPhase() ||
                       GameState.Instance.gamePhaseManager.inAttackPhase();
            }

            if (_blockersPerBattlefield.ContainsUnit(unit))
            {
                return GameState.Instance.gamePhaseManager.inBuyPhase() ||
                       GameState.Instance.gamePhaseManager.inAttackPhase() ||
                       GameState.Instance.gamePhaseManager.inBlockPhase();
            }

            throw new ArgumentException("Unit not found");
        }

        /// <summary>
        /// Gold is paid from the sell price for type and level, then the unit is removed from where
        /// it sits and returned to the shared pool through GameState.
        /// </summary>
        [ServerRpc]
        public void SellUnitServerRpc(model.UnitDef unit)
        {
            if (!SellingAllowed(unit))
            {
                throw new ArgumentException("Selling unit not allowed");
            }

            AddGold(UnitDatabase.SellPrice(unit.Type, unit.Level));
            RemoveOwnedUnit(unit);
            GameState.Instance.returnUnitToPool(unit);
        }

        /// <summary>
        /// Tries the hand first, then attackers, then blockers. Short-circuit evaluation stops at
        /// the first battlefield that removes the unit.
        /// </summary>
        public void RemoveOwnedUnit(model.UnitDef unit)
        {
            var handIx = _handState.IndexOf(unit);
            if (handIx >= 0)
            {
                _handState[handIx] = null;
                return;
            }

            if (!_attackersPerBattlefield.RemoveUnit(unit) && !_blockersPerBattlefield.RemoveUnit(unit))
            {
                Debug.LogError("Tried to remove unit that is not owned");
            }
        }

        public void markDead()
        {
            Dead = true;
        }

        public bool Dead { get; set; }

        public void TryMovingUnitFromBattlefieldToHand(model.UnitDef unit, int handIx)
        {
            MoveUnitFromBattlefieldToHandServerRpc(unit, handIx);
        }

        /// <summary>
        /// Places the battlefield unit into the given hand slot, on whichever battlefield currently
        /// holds it.
        /// </summary>
        [ServerRpc]
        public void MoveUnitFromBattlefieldToHandServerRpc(model.UnitDef unit, int handIx)
        {
            if (_attackersPerBattlefield.ContainsUnit(unit))
            {
                swapBetweenHandAndBattlefield(_attackersPerBattlefield, handIx, unit);
            }
            else if (_blockersPerBattlefield.ContainsUnit(unit))
            {
                swapBetweenHandAndBattlefield(_blockersPerBattlefield, handIx, unit);
            }
            else
            {
                Debug.LogError("Unit was not on battlefield " + unit.Type);
            }
        }

        /// <summary>
        /// The hand slot is overwritten first. A unit that was in that slot takes the moved unit's
        /// battlefield position through SwapUnits; an empty hand slot just vacates the battlefield
        /// spot.
        /// </summary>
        private void swapBetweenHandAndBattlefield(model.BattlefieldState battlefieldState, int handIx,
            model.UnitDef unit)
        {
            var handUnit = _handState[handIx];
            _handState[handIx] = unit;
            if (handUnit != null)
            {
                battlefieldState.SwapUnits(unit, handUnit.Value);
            }
            else
            {
                battlefieldState.RemoveUnit(unit);
            }
        }

        public void TryAutoPlacingUnitOnBattlefield(model.UnitDef unit, model.BattlefieldState.Type battlefieldStateType)
        {
            autoplaceUnitOnBattlefieldServerRpc(unit, battlefieldStateType);
        }

        /// <summary>
        /// Refuses once the battlefield already holds as many units as SlotsPerLevel allows for the
        /// current level. Otherwise it picks the lane with the fewest units and the first open slot
        /// there, then reuses the lane move logic, so a unit from hand or from the other
        /// battlefield is handled the same way. If no open slot is found, nothing happens.
        /// </summary>
        [ServerRpc]
        public void autoplaceUnitOnBattlefieldServerRpc(model.UnitDef unit, model.BattlefieldState.Type battlefieldStateType)
        {
            var battlefieldState = (battlefieldStateType == model.BattlefieldState.Type.Attack)
                ? _attackersPerBattlefield
                : _blockersPerBattlefield;
            var placed = battlefieldState.AllUnits().Count();
            if (placed >= model.GameConfig.SlotsPerLevel(Level))
            {
                Debug.Log("Not sending unit since max units is reached");
                return;
            }

            var lane = battlefieldState.laneWithLeastUnits();
            var targetIx = battlefieldState.FirstOpenSlotInLane(lane, 4);
            if (targetIx != null)
            {
                SendUnitToLaneServerRpc(unit, BattlefieldType(battlefieldState), targetIx.Item1, targetIx.Item2);
            }
        }

        /// <summary>
        /// Anything other than the attacker instance is reported as Block.
        /// </summary>
        public model.BattlefieldState.Type BattlefieldType(model.BattlefieldState battlefieldState)
        {
            return (battlefieldState == AttackerLaneState())
                ? model.BattlefieldState.Type.Attack
                : model.BattlefieldState.Type.Block;
        }

        public void ErrorMessage(string message)
        {
            DisplayErrorMessageClientRpc(message, OwnerClientParams);
        }

        [ClientRpc]
        public void DisplayErrorMessageClientRpc(string message, ClientRpcParams clientRpcParams = default)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            ErrorMessageCaused?.Invoke(this, message);
        }

        public bool isAI()
        {
            return AI != null;
        }

        /// <summary>
        /// Sends both playback RPCs together. Each acts only on the owning client.
        /// </summary>
        public void InformPlayback(float PlaybackAttackTime, float PlaybackBlockTime)
        {
            PlaybackAttackClientRpc();
            PlaybackBlocksClientRpc();
        }

        [ClientRpc]
        public void PlaybackAttackClientRpc()
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            lastKnownPhase = GamePhaseManager.Phase.Playback;
        }

        [ClientRpc]
        void PlaybackBlocksClientRpc()
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            StartCoroutine(CO_PlaybackBlocks());
        }

        /// <summary>
        /// Waits one frame at a time until a block result exists, so BlockPlaybackStarted is never
        /// raised with a null result.
        /// </summary>
        private IEnumerator CO_PlaybackBlocks()
        {
            while (LastBlockCombatResult == null)
            {
                yield return null;
            }

            BlockPlaybackStarted?.Invoke(this, LastBlockCombatResult);
        }


        /// <summary>
        /// The combat summary is sent before BuyPhaseStarted, so the notification goes out before
        /// buy-phase listeners react.
        /// </summary>
        [ClientRpc]
        public void InvokeBuyPhaseStartedClientRpc()
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            lastKnownPhase = GamePhaseManager.Phase.Buy;
            ShowCombatResults();
            BuyPhaseStarted?.Invoke(this, new EventArgs());
        }

        [ClientRpc]
        public void InvokeAttackPhaseClientRpc()
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            lastKnownPhase = GamePhaseManager.Phase.Attack;
            AttackPhaseStarted?.Invoke();
        }

        [ClientRpc]
        public void InvokeMatchupOrderChangedClientRpc(NetworkBehaviourReference[] playerList)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            MatchupOrderChanged?.Invoke(this, ResolvePlayers(playerList));
        }


        /// <summary>
        /// Sends references rather than objects, because only NetworkBehaviourReference can travel
        /// in an RPC. Each client turns them back into its local instances.
        /// </summary>
        public void InformPlayerList(List<PlayerState> playerStates)
        {
            InvokePlayerListSetClientRpc(
                playerStates.Select(ps => new NetworkBehaviourReference(ps)).ToArray());
        }

        [ClientRpc]
        public void InvokePlayerListSetClientRpc(NetworkBehaviourReference[] playerList)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            var players = ResolvePlayers(playerList);
            PlayerList = players;
            PlayerListSet?.Invoke(this, players);
        }

        /// <summary>
        /// A reference that fails to resolve becomes a null entry, which keeps the list's length
        /// and order the same as the server's.
        /// </summary>
        private static List<PlayerState> ResolvePlayers(NetworkBehaviourReference[] playerList)
        {
            return playerList.Select(playerRef =>
                {
                    if (playerRef.TryGet(out PlayerState player))
                    {
                        return player;
                    }

                    Debug.LogError("Failed to dereference playyer");
                    return null;
                })
                .ToList();
        }

        public List<PlayerState> PlayerList { get; private set; }

        public void Redraw()
        {
            InvokeRedrawServerRpc();
        }

        [ServerRpc]
        public void InvokeRedrawServerRpc()
        {
            GameState.Instance.redraw(this);
        }

        public void BuyExp()
        {
            InvokeBuyExpServerRpc();
        }

        [ServerRpc]
        public void InvokeBuyExpServerRpc()
        {
            GameState.Instance.BuyExp(this);
        }

        public void ToggleMarketLocked()
        {
            InvokeToggleMarketLockedServerRpc();
        }

        [ServerRpc]
        public void InvokeToggleMarketLockedServerRpc()
        {
            GameState.Instance.ToggleMarketLocked(this);
        }

        /// <summary>
        /// Finishing place received in InformLossClientRpc, so the loss scene can read it.
        /// </summary>
        public int EliminatedInPlace;

        [ClientRpc]
        public void InformWinClientRpc()
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            // Loaded additively, so the match scene stays loaded beneath it.
            SceneManager.LoadSceneAsync("WinScene", LoadSceneMode.Additive);
        }

        [ClientRpc]
        public void InformLossClientRpc(int place)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            EliminatedInPlace = place;
            Debug.Log(EliminatedInPlace);
            SceneManager.LoadSceneAsync("LossScene", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Each pass takes the first unit and either returns it to hand or sells it, so the count
        /// drops by one until it fits SlotsPerLevel for the current level.
        /// </summary>
        public void ReturnExtraUnits(model.BattlefieldState.Type battlefieldType)
        {
            var battlefieldState = (battlefieldType == model.BattlefieldState.Type.Attack)
                ? _attackersPerBattlefield
                : _blockersPerBattlefield;

            while (battlefieldState.AllUnits().Count() > model.GameConfig.SlotsPerLevel(Level))
            {
                var extraUnit = battlefieldState.AllUnits().First();
                if (!MoveUnitFromLaneToHand(battlefieldState, extraUnit))
                {
                    // Sell if there's no room in hand.
                    Debug.LogWarning("Failed to return unit to hand. Selling it.");
                    SellUnitServerRpc(extraUnit);
                }
            }
        }

        /// <summary>
        /// Both publish methods send results only to the owning client.
        /// </summary>
        public void PublishAttackResults(combat.CombatResult cr, combat.SerializableBattlefield serializableBattlefield)
        {
            AttackResultsClientRpc(cr, serializableBattlefield, OwnerClientParams);
        }

        public void PublishBlockResults(combat.CombatResult cr)
        {
            BlockResultsClientRpc(cr, OwnerClientParams);
        }

        /// <summary>
        /// Runs on the server so the name and avatar NetworkVariables are written by the side
        /// allowed to change them, then replicate to all clients.
        /// </summary>
        [ServerRpc]
        public void UpdatePlayerStatsServerRpc(string playerName, int avatarIx)
        {
            Name = playerName;
            AvatarIx = avatarIx;
        }

        /// <summary>
        /// Tags a battlefield change as attack or block so one LanesUpdated event covers both
        /// battlefields.
        /// </summary>
        private void LanesUpdatedAttackers(model.NetworkedBattlefield bf)
        {
            LanesUpdated?.Invoke(model.BattlefieldState.Type.Attack, bf);
        }

        private void LanesUpdatedBlockers(model.NetworkedBattlefield bf)
        {
            LanesUpdated?.Invoke(model.BattlefieldState.Type.Block, bf);
        }

        private void AddedAttacker()
        {
            UnitAddedToBattlefield?.Invoke(model.BattlefieldState.Type.Attack);
        }

        private void AddedBlocker()
        {
            UnitAddedToBattlefield?.Invoke(model.BattlefieldState.Type.Block);
        }
    }
}
