/*
 * Client-side handlers for the phase and combat messages sent to a PlayerState, plus spawn setup
 * that subscribes to the lane and unit events of the attacker and blocker battlefields. Each RPC
 * returns at once when NetworkManager is null or not listening. Otherwise it stores the phase or
 * combat result and passes the opponent's battlefield to OpponentState. The block and attack RPCs
 * then raise their matching event, after OpponentState has been updated.
 */
using System.Collections.Generic;
using combat;
using Unity.Netcode;

namespace Shared
{
    public partial class PlayerState
    {
        public override void OnNetworkSpawn()
        {
            // The List constructor copies the config array, so later edits to experiencePerLevel
            // leave GameConfig.ExperiencePerLevel unchanged.
            experiencePerLevel = new List<short>(model.GameConfig.ExperiencePerLevel);
            _attackersPerBattlefield.LanesChanged += LanesUpdatedAttackers;
            _blockersPerBattlefield.LanesChanged += LanesUpdatedBlockers;
            _attackersPerBattlefield.UnitAdded += AddedAttacker;
            _blockersPerBattlefield.UnitAdded += AddedBlocker;
        }

        [ClientRpc]
        public void InvokeBlockPhaseClientRpc(SerializableBattlefield opponentAttackers)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            lastKnownPhase = GamePhaseManager.Phase.Block;
            OpponentState.UpdateAttackers(opponentAttackers);
            BlockPhaseStarted?.Invoke();
        }

        [ClientRpc]
        public void AttackResultsClientRpc(CombatResult combatResult, SerializableBattlefield opponentBlockers,
            ClientRpcParams clientRpcParams = default)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            LastAttackCombatResult = combatResult;
            OpponentState.UpdateBlockers(opponentBlockers);
            AttackPlaybackStarted?.Invoke(this, combatResult);
        }

        [ClientRpc]
        public void BlockResultsClientRpc(CombatResult combatResult, ClientRpcParams clientRpcParams = default)
        {
            if (NetworkManager is not {IsListening: true})
            {
                return;
            }

            LastBlockCombatResult = combatResult;
        }
    }
}
