/*
 * Tracks the current match phase and the wall-clock deadline for leaving it. StartTimer calls
 * GameState.StartNewRound once straight away and then every half second; that method acts only
 * after nextRoundAt has passed. StopTimer cancels the loop, and it needs StartTimer to have run
 * first, because only StartTimer assigns ticker.
 */
using System;
using TimeLogic;

namespace Shared
{
    public class GamePhaseManager
    {
        public enum Phase
        {
            Init,
            Buy,
            Attack,
            Block,
            Playback,
            Ended
        }
        
        private Phase _currentPhase = Phase.Init;
        
        private TimeLogic.Timer ticker;

        /// <summary>
        /// Starts at today's midnight, which has already passed, so the first tick finds the round
        /// finished.
        /// </summary>
        public DateTime nextRoundAt { get; set; } = DateTime.Today;

        public Phase CurrentPhase()
        {
            return _currentPhase;
        }

        public void ChangePhase(Phase newPhase)
        {
            _currentPhase = newPhase;
        }

        public bool inBuyPhase()
        {
            return (_currentPhase == Phase.Buy);
        }

        public bool inAttackPhase()
        {
            return (_currentPhase == Phase.Attack);
        }

        public bool inBlockPhase()
        {
            return (_currentPhase == Phase.Block);
        }

        public bool inPlaybackPhase()
        {
            return (_currentPhase == Phase.Playback);
        }

        public int SecondsInRound()
        {
            // Rounds to the nearest whole second, with ties going to even, and clamps a passed
            // deadline to 0. For example, 3.6 seconds left gives 4.
            return Math.Max(0, Convert.ToInt32((nextRoundAt - DateTime.Now).TotalSeconds));
        }

        public bool RoundFinished()
        {
            return nextRoundAt < DateTime.Now;
        }

        public void StartTimer(GameState gameState)
        {
            gameState.StartNewRound();
            ticker = TimeLogic.Timer.Register(0.5f, () => gameState.StartNewRound(), isLooped: true);
        }

        public void StopTimer()
        {
            ticker.Cancel();
        }
    }
}
