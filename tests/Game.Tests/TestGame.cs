using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using model;
using Server;
using Shared;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game on the stand-in engine as the program joins it, without the host's UI.
    /// </summary>
    public static class TestGame
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>Every Exception and Error logged since the last Reset, as "Type: message".</summary>
        public static readonly List<string> Problems = new List<string>();

        public static IEnumerable<string> Exceptions => Problems.Where(p => p.StartsWith(nameof(LogType.Exception)));

        public static GameState State => GameState.Instance;

        public static GamePhaseManager.Phase CurrentPhase => GameState.Instance.gamePhaseManager.CurrentPhase();

        public static void Reset()
        {
            Engine.Reset();
            typeof(GameState).GetField("instance", Hidden).SetValue(null, null);
            typeof(LocalGameManager).GetField("instance", Hidden).SetValue(null, null);
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-playerprefs.json");
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
            Problems.Clear();
        }

        private static void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                Problems.Add(type + ": " + condition);
            }
        }

        public static void Frames(int n, float dt = 0.1f)
        {
            for (var i = 0; i < n; i++)
            {
                Engine.Step(dt);
            }
        }

        private static void FramesUntil(Func<bool> done, string what)
        {
            for (var i = 0; i < 100 && !done(); i++)
            {
                Engine.Step(0.1f);
            }

            if (!done())
            {
                throw new TimeoutException(what + "; logged: " + string.Join(" | ", Problems));
            }
        }

        /// <summary>
        /// Host a solo game (player prefab, StartHost, one expected real player, a GameManager with
        /// the bot prefab) and run frames until the first buy phase with eight players.
        /// </summary>
        public static PlayerState StartSoloGame()
        {
            Reset();
            // The host's player and bot prefabs.
            Host.Prefabs.Create();
            // The end-of-game scenes the game loads additively; their content is the host's.
            SceneManager.RegisterScene("WinScene", () => { });
            SceneManager.RegisterScene("LossScene", () => { });

            var networkObject = new GameObject("NetworkManager");
            var networkManager = networkObject.AddComponent<NetworkManager>();
            networkObject.AddComponent<UnityTransport>();
            networkManager.NetworkConfig.PlayerPrefab = Host.Prefabs.Player;
            networkManager.StartHost();
            GameState.Instance.ExpectedRealPlayers = 1;
            new GameObject("GameManager").AddComponent<GameManager>().aiPlayerPrefab = Host.Prefabs.Bot;

            FramesUntil(() => LocalGameManager.Instance.PlayerState != null &&
                              CurrentPhase == GamePhaseManager.Phase.Buy && State.allPlayerStates().Count == 8,
                "solo game did not reach the buy phase");
            Hold();
            return LocalGameManager.Instance.PlayerState;
        }

        /// <summary>Deadlines are wall-clock times: push the current one away so only Advance moves on.</summary>
        public static void Hold()
        {
            GameState.Instance.gamePhaseManager.nextRoundAt = DateTime.Now.AddHours(1);
        }

        /// <summary>The lock-in: skip to the next phase and run frames until the phase ticker changed it.</summary>
        public static GamePhaseManager.Phase Advance()
        {
            var from = CurrentPhase;
            GameState.Instance.skipToNextPhase();
            FramesUntil(() => CurrentPhase != from, "phase did not leave " + from);
            Hold();
            return CurrentPhase;
        }

        public static void AdvanceTo(GamePhaseManager.Phase phase)
        {
            do
            {
                Advance();
            } while (CurrentPhase != phase && CurrentPhase != GamePhaseManager.Phase.Ended);
        }

        public static UnitDef Unit(UnitType type, int level = 1)
        {
            return new UnitDef { Id = Guid.NewGuid(), Type = type, Level = level };
        }

        /// <summary>Replaces the player's market offers.</summary>
        public static UnitDef[] Offer(PlayerState ps, params UnitDef[] units)
        {
            ps.SetAvailableUnits(units.ToList());
            return units;
        }

        public static void SetGold(PlayerState ps, int gold)
        {
            ps.AddGold(gold - ps.Gold);
        }

        public static List<UnitDef> Hand(PlayerState ps)
        {
            return ps.UnitsInHand.Where(u => u.HasValue).Select(u => u.Value).ToList();
        }

        /// <summary>Total experience, from the level and the experience within it.</summary>
        public static int Exp(PlayerState ps)
        {
            return (ps.Level > 1 ? GameConfig.ExperiencePerLevel[ps.Level - 2] : 0) + ps.ExpInThisLevel();
        }

        /// <summary>The unit types left in each tier of a pool (reflection: the pool keeps them private).</summary>
        public static List<List<UnitType>> PoolContents(UnitPool pool)
        {
            var tiers = (List<List<UnitType>>)typeof(UnitPool).GetField("unitsPerTier", Hidden).GetValue(pool);
            return tiers.Select(t => t.ToList()).ToList();
        }

        public static UnitPool GamePool => (UnitPool)typeof(GameState).GetField("_unitPool", Hidden).GetValue(State);
    }

    /// <summary>
    /// One side of a combat: lanes, factions worked out by the game's own rules, and rewards.
    /// </summary>
    public class Side : IPlayerState
    {
        public readonly BattlefieldState Attackers = new BattlefieldState();
        public readonly BattlefieldState Blockers = new BattlefieldState();
        public readonly List<RewardDef> RewardList = new List<RewardDef>();

        public UnitDef Attack(UnitType type, int lane, int slot, int level = 1) => Place(Attackers, type, lane, slot, level);

        public UnitDef Block(UnitType type, int lane, int slot, int level = 1) => Place(Blockers, type, lane, slot, level);

        private static UnitDef Place(BattlefieldState side, UnitType type, int lane, int slot, int level)
        {
            var unit = TestGame.Unit(type, level);
            side.PlaceUnit(lane, slot, unit);
            return unit;
        }

        public Dictionary<Faction, int> ActiveFactions()
        {
            return PlayerState.ActiveFactions(PlayerState.AllFactions(Attackers.AllUnits().Concat(Blockers.AllUnits())));
        }

        public IBattlefield AttackerLaneState() => Attackers;

        public IBattlefield BlockerLaneState() => Blockers;

        public IEnumerable<RewardDef> Rewards() => RewardList;
    }
}
