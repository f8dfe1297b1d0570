/*
 * Runs the authoritative match loop on the host. A lazily created singleton owns every
 * PlayerState, the unit and reward pools and the latest combat results, and it steps through Init,
 * Buy, Attack, Block and Playback, then back to Buy until Ended. StartNewRound is driven by the
 * phase manager's repeating timer and does nothing until the deadline passes. Each phase starter
 * then sets the next deadline, informs living human players by RPC and lets AI players act.
 * Players are added with AddPlayerState, and SetupNewGame runs before RegisterTimers starts the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using combat;
using ExtensionMethods;
using model;
using Server;
using Unity.Netcode;
using UnityEngine;

namespace Shared
{
    public class GameState
    {
        /// <summary>
        /// Created on the first read of Instance. reset uses this field directly, so Instance must
        /// have been read before reset is called.
        /// </summary>
        private static GameState instance;
        public int ExpectedRealPlayers { get; set; } = 8;

        private int _roundCount = 1;

        private UnitPool _unitPool;
        private RewardPool _rewardPool;
        private List<PlayerState> _playerStates = new();
        private Dictionary<CombatResult, Tuple<PlayerState, PlayerState>> _combatResults = new();
        private readonly GamePhaseManager _gamePhaseManager;
        public GamePhaseManager gamePhaseManager => _gamePhaseManager;

        public static GameState Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameState();
                }
                return instance;
            }
        }

        private GameState()
        {
            _gamePhaseManager = new();
        }

        public static void reset()
        {
            instance.SetupNewGame();
        }
        
        public void SetupNewGame()
        {
            // Only the host prepares a game. On a client this method only logs an error and
            // changes nothing.
            if (NetworkManager.Singleton.IsHost)
            {
                gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Init);
                _unitPool = new UnitPool();
                _rewardPool = new RewardPool();
                // Having too few players is only logged; setup still goes on with the players
                // registered so far.
                if (_playerStates.Count < 8)
                {
                    Debug.LogError("Not enough players " + string.Join(", ", _playerStates.Select(ps => ps.Name)));
                }

                OnAllAliveRealPlayers(ps => ps.InformPlayerList(_playerStates));
            }
            else
            {
                Debug.LogError("Tried to set up game not on host");
            }
        }

        public void RegisterTimers()
        {
            gamePhaseManager.StartTimer(this);
        }

        public void AddPlayerState(PlayerState playerState)
        {
            if (playerState == null)
            {
                throw new Exception("Trying to add null player state");
            }
            _playerStates.Add(playerState);
        }

        /// <summary>
        /// The deadline is measured from now, and clients are sent the duration rather than the
        /// absolute time.
        /// </summary>
        public void setNextRoundTimer(float inSeconds)
        {
            gamePhaseManager.nextRoundAt = DateTime.Now.AddSeconds(inSeconds);
            OnAllAliveRealPlayers(ps => ps.InformTimerChanged(inSeconds));
        }

        public void OnAllAliveRealPlayers(Action<PlayerState> f)
        {
            foreach (PlayerState ps in _playerStates.Where(ps => !ps.Dead && !ps.isAI()))
            {
                f(ps);
            }
        }

        public void StartNewRound()
        {
            // The timer calls this every half second, and each call returns here until the
            // deadline passes, so a phase lasts as long as the last setNextRoundTimer asked.
            if (!gamePhaseManager.RoundFinished()) return;
            switch (gamePhaseManager.CurrentPhase())
            {
                default:
                    break;
                case GamePhaseManager.Phase.Init:
                    StartBuyPhase();
                    break;
                case GamePhaseManager.Phase.Buy:
                    startAttackPhase();
                    break;
                case GamePhaseManager.Phase.Attack:
                    startBlockPhase();
                    break;
                case GamePhaseManager.Phase.Block:
                    StartPlaybackPhase();
                    break;
                // At the end of Playback, rewards are applied and unbought units are returned
                // before the end check. A new Buy phase starts only if the game goes on.
                case GamePhaseManager.Phase.Playback:
                    cleanup();
                    if (!checkGameEnded())
                    {
                        StartBuyPhase();
                    }
                    break;
                // checkGameEnded set a half-second deadline before switching to Ended, so shutdown
                // happens on the tick after that deadline.
                case GamePhaseManager.Phase.Ended:
                    shutDownGame();
                    break;
            }
        }

        public void shutDownGame()
        {
            Debug.LogError("Stopping host");
            NetworkManager.Singleton.Shutdown();
            _playerStates.Clear();
            gamePhaseManager.StopTimer();
        }

        public void combatAndRewards()
        {
            // All logs are cleared before any combat runs. Each player receives attack results
            // from its own fight and block results from its opponent's fight, so clearing inside
            // the second loop would wipe results that were already published.
            foreach (PlayerState playerState in alivePlayerStates())
            {
                playerState.clearLogs();
            }

            _combatResults.Clear();
            // Each living player attacks its opponent's real state, so a mutual pairing is fought
            // twice, once in each direction.
            foreach (PlayerState playerState in alivePlayerStates())
            {
                CombatRunner combatRunner =
                    new CombatRunner(playerState, playerState.OpponentState.RealState, false);
                CombatResult cr = combatRunner.CalculateResults();
                _combatResults.Add(cr, new Tuple<PlayerState, PlayerState>(playerState, playerState.OpponentState.RealState));
                playerState.PublishAttackResults(cr, new SerializableBattlefield(playerState.OpponentState.RealState.BlockerLaneState()));
                playerState.OpponentState.RealState.PublishBlockResults(cr);
            }
        }

        public List<PlayerState> allPlayerStates()
        {
            // Returns a copy, so later changes to _playerStates, such as Clear in shutDownGame, do
            // not disturb callers that are enumerating it.
            return _playerStates.ToList();
        }

        public void cleanup()
        {
            // Item1 of each stored tuple is the attacker and Item2 the defender, matching the
            // order used in combatAndRewards.
            foreach (CombatResult combatResult in _combatResults.Keys)
            {
                ApplyCombatResultRewards(combatResult, _combatResults[combatResult].Item1, _combatResults[combatResult].Item2);
            }
            
            foreach (PlayerState playerState in allPlayerStates())
            {
                // A locked market keeps its offer for the next Buy phase. Otherwise unbought units
                // go back to the shared pool.
                if (!playerState.MarketLocked)
                {
                    _unitPool.returnToPool(playerState.popAvailableUnits());
                }
            }
        }

        public bool checkGameEnded()
        {
            // Every loss is marked before any win is checked, so when several players fall in one
            // round the count of survivors is already final.
            foreach (PlayerState playerState in alivePlayerStates())
            {
                checkLossState(playerState);
            }
            foreach (PlayerState playerState in alivePlayerStates())
            {
                if (checkWinState(playerState))
                {
                    return true;
                }
            }
            // When the last players fall in the same round nobody is left to win; the game ends
            // all the same.
            if (!alivePlayerStates().Any())
            {
                setNextRoundTimer(0.5f);
                gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Ended);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The invader gains reward effects, exp and bonus gold, and the defender gains exp and
        /// takes damage. Each amount is applied only when it is positive, so zero or negative
        /// values are ignored.
        /// </summary>
        private static void ApplyCombatResultRewards(CombatResult cr, PlayerState invader, PlayerState defender)
        {
            foreach (RewardDef rewardDef in cr.RewardsGained)
            {
                rewardDef.ApplyTo(invader);
            }
            if (cr.expForInvader > 0)
            {
                invader.AddExp(cr.expForInvader);
            }

            if (cr.bonusGoldForInvader > 0)
            {
                invader.AddGold(cr.bonusGoldForInvader);
            }

            if (cr.expForDefender > 0)
            {
                defender.AddExp(cr.expForDefender);
            }
            if (cr.damageToDefender > 0)
            {
                defender.takeDamage(cr.damageToDefender);
            }
        }

        private void checkLossState(PlayerState ps)
        {
            // Example: living players at Life 12, 5 and -2 give the -2 player placement 3. The
            // player still counts as living while the rank is computed, because markDead comes
            // afterwards.
            if (ps.Life <= 0)
            {
                // Placement ranks the players not yet out by Life from highest to lowest. The sort
                // is stable, so ties keep registration order.
                int placement = _playerStates.Where(s => !s.Dead).OrderByDescending(s => s.Life).ToList().IndexOf(ps) + 1;
                Debug.Log("Player Lost " + ps.Name);
                ps.markDead();
                if (!ps.isAI())
                {
                    ps.InformLossClientRpc(placement);
                }
            }
        }

        private bool checkWinState(PlayerState ps)
        {
            // Already-dead players count toward this condition, so when a single living player is
            // left, that player wins. The half-second deadline and the Ended phase let the
            // following tick shut the game down.
            if (_playerStates.Where(o => o != ps).All(o => o.Dead))
            {
                Debug.Log("Player won: " + ps.Name);
                setNextRoundTimer(0.5f);
                gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Ended);
                if (!ps.isAI())
                {
                    ps.InformWinClientRpc();
                }
                return true;
            }
            return false;
        }

        public void returnUnitToPool(UnitDef unit)
        {
            _unitPool.returnToPool(unit);
        }

        private void StartPlaybackPhase()
        {
            ReturnExtraUnits(BattlefieldState.Type.Block);
            combatAndRewards();
            gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Playback);
            // Playback lasts as long as the longest replay. Prepend(0) makes Max return 0 instead
            // of throwing when there were no combats.
            float playbacktime = _combatResults.Keys.Select(cr => cr.ReplayTime()).Prepend(0).Max();
            setNextRoundTimer(playbacktime);
            OnAllAliveRealPlayers(ps => ps.InformPlayback(playbacktime, playbacktime));
        }

        private void StartBuyPhase()
        {
            // The count is raised before the Attack and Block timers read it. The first Buy phase
            // raises it to 2, so the first Attack phase lasts 5 + 2 = 7 seconds, and each later
            // round lasts one second longer.
            _roundCount++;
            setNextRoundTimer(4);
            gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Buy);
            foreach (var playerState in alivePlayerStates())
            {
                playerState.ClearUnitCombineHold();
                // Interest is computed on the gold held before this round's income. For example,
                // 27 gold earns 5 + 2 = 7, ending at 34.
                playerState.AddGold(5 + InterestFrom(playerState.Gold));
                playerState.AddExp(GameConfig.BaseExpPerRound);
                // Bonus units are reset here even when the market is locked; in that case no new
                // units are drawn and last round's offer stays.
                int newUnitCount = 5 + playerState.BonusUnitsNextRound;
                playerState.BonusUnitsNextRound = 0;
                if (playerState.MarketLocked)
                {
                    playerState.MarketLocked = false;
                }
                else
                {
                    AssignNewAvailableUnits(playerState, newUnitCount);
                }
            }

            // AI players buy only after every living player's market has been handled.
            foreach (PlayerState aiPlayerState in _playerStates.Where(ps => !ps.Dead && ps.isAI()))
            {
                aiPlayerState.AI.simulateBuys();
            }

            OnAllAliveRealPlayers(ps => ps.InvokeBuyPhaseStartedClientRpc());
        }

        private static int InterestFrom(int currentGold)
        {
            return Mathf.FloorToInt(currentGold / 10f);
        }

        private void AssignNewAvailableUnits(PlayerState playerState, int numUnits)
        {
            playerState.SetAvailableUnits(_unitPool.draw(numUnits, playerState.Level));
        }

        public void startAttackPhase()
        {
            // Each living player gets one reward generated for its level at the start of Attack,
            // before the players are paired.
            foreach (PlayerState playerState in alivePlayerStates())
            {
                AssignRewards(playerState);
            }

            matchUpPlayers();
            gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Attack);
            setNextRoundTimer(5 + _roundCount);
            OnAllAliveRealPlayers(ps => ps.InvokeAttackPhaseClientRpc());
            foreach (PlayerState aiPlayerState in _playerStates.Where(ps => !ps.Dead && ps.isAI()))
            {
                aiPlayerState.AI.simulateAttacks();
            }
        }

        public void startBlockPhase()
        {
            // Extra attack-lane units are returned when Attack ends, and extra block-lane units
            // when Block ends at the start of Playback.
            ReturnExtraUnits(BattlefieldState.Type.Attack);
            gamePhaseManager.ChangePhase(GamePhaseManager.Phase.Block);
            setNextRoundTimer(5 + _roundCount);
            // Each human player is sent a snapshot of its opponent's attacker lane to plan blocks
            // against.
            OnAllAliveRealPlayers(ps => ps.InvokeBlockPhaseClientRpc(new SerializableBattlefield(ps.OpponentState.RealState.AttackerLaneState())));
            foreach (PlayerState aiPlayerState in _playerStates.Where(ps => !ps.Dead && ps.isAI()))
            {
                // AI players get no RPC, so their view of the opponent is updated directly before
                // they choose blocks.
                aiPlayerState.OpponentState.UpdateAttackers(new SerializableBattlefield(aiPlayerState.OpponentState.RealState.AttackerLaneState()));
                aiPlayerState.AI.simulateBlocks();
            }
        }

        private void ReturnExtraUnits(BattlefieldState.Type battlefieldType)
        {
            foreach (PlayerState playerState in _playerStates)
            {
                playerState.ReturnExtraUnits(battlefieldType);
            }
        }

        public void AssignRewards(PlayerState playerState)
        {
            playerState.AssignRewards(new List<RewardDef>() { _rewardPool.GenerateRewardFor(playerState.Level) });
        }

        public void matchUpPlayers()
        {
            // Players are sorted by Life, highest first, and neighbours are paired. For example,
            // Lives 20, 15, 12, 8 and 3 give 20 vs 15, 12 vs 8, and 3 vs the first dead player.
            List<PlayerState> playersByLife = alivePlayerStates().OrderBy(a => -a.Life).ToList();
            // An odd count is padded with the first dead player. This needs at least one dead
            // player, because First throws on an empty sequence.
            if (playersByLife.Count % 2 == 1)
            {
                playersByLife.Add(deadPlayerStates().First());
            }
            for (int i = 0; i < playersByLife.Count / 2; i++)
            {
                PlayerState ps1 = playersByLife[i * 2];
                PlayerState ps2 = playersByLife[i * 2 + 1];
                // Both sides get an opponent, including a padded dead player, but only living
                // players attack in combatAndRewards.
                ps1.setOpponent(ps2);
                ps2.setOpponent(ps1);
            }
            OnAllAliveRealPlayers(
                ps => ps.InvokeMatchupOrderChangedClientRpc(
                    playersByLife
                        .Select(p => new NetworkBehaviourReference(p))
                        .ToArray()));
        }

        public IEnumerable<PlayerState> alivePlayerStates()
        {
            return allPlayerStates().Where(ps => !ps.Dead);
        }

        public IEnumerable<PlayerState> deadPlayerStates()
        {
            return allPlayerStates().Where(ps => ps.Dead);
        }

        /// <summary>
        /// Setting the deadline to now lets the next timer tick advance the phase.
        /// </summary>
        public void skipToNextPhase()
        {
            setNextRoundTimer(0);
        }

        public void redraw(PlayerState playerState)
        {
            // Free rerolls are used before gold; otherwise a reroll costs 2 gold. The new draw
            // always has 5 units and ignores bonus units.
            if (playerState.Gold >= 2 || playerState.FreeRerolls > 0)
            {
                if (playerState.FreeRerolls > 0)
                {
                    playerState.AddFreeRerolls(-1);
                }
                else
                {
                    playerState.AddGold(-2);
                }
                _unitPool.returnToPool(playerState.popAvailableUnits());
                AssignNewAvailableUnits(playerState, 5);
            }
            else
            {
                playerState.ErrorMessage("Not enough gold to refresh market");
            }
        }

        public void BuyExp(PlayerState playerState)
        {
            if (playerState.Gold >= 5)
            {
                playerState.AddGold(-5);
                playerState.AddExp(5);
            }
            else
            {
                playerState.ErrorMessage("Not enough gold to buy exp");
            }
        }

        public void ToggleMarketLocked(PlayerState playerState)
        {
            // The flag is read in cleanup and in StartBuyPhase, and both keep the current offer
            // while it is set.
            playerState.MarketLocked = !playerState.MarketLocked;
        }

        public bool AllPlayerJoined()
        {
            // A surplus of players is only logged; the method still reports that everyone has
            // joined.
            if (_playerStates.Count > ExpectedRealPlayers)
            {
                Debug.LogError("More players than expected " + _playerStates.Count + " > " + ExpectedRealPlayers);
            }

            return _playerStates.Count >= ExpectedRealPlayers;
        }
    }
}
