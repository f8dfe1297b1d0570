/*
 * A lazily created singleton, not a MonoBehaviour, that holds the local player's state and relays
 * UI requests to it. Code that starts before the player state exists registers through
 * OnPlayerState and is called when the setter runs. It also maps the last known phase to a label
 * and picks the battlefield for auto-placement.
 */
using System;
using model;
using Shared;
using UnityEngine.Localization;

public class LocalGameManager
{
    private static LocalGameManager instance;

    public static LocalGameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LocalGameManager();
            }

            return instance;
        }
    }

    private PlayerState _playerState;

    public PlayerState PlayerState
    {
        get => _playerState;
        set
        {
            _playerState = value;
            // Every assignment, null included, invokes the queued callbacks, which stay subscribed
            // and run again on each later set.
            PlayerStateSet?.Invoke(value);
        }
    }

    private event Action<PlayerState> PlayerStateSet;

    public event EventHandler<UnitDef> UnitSelected;

    public void selectUnit(UnitDef unit)
    {
        UnitSelected?.Invoke(this, unit);
    }

    public string phaseText()
    {
        switch (PlayerState.lastKnownPhase)
        {
            // Init shows the same label as Buy.
            case GamePhaseManager.Phase.Init:
                return "Buy Phase";
            case GamePhaseManager.Phase.Buy:
                return "Buy Phase";
            case GamePhaseManager.Phase.Attack:
                return "Attack Phase";
            case GamePhaseManager.Phase.Block:
                return "Block Phase";
            case GamePhaseManager.Phase.Playback:
                return "Combat Phase";
            default:
                // Any phase outside these five throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void autoplaceUnitOnActiveBattlefield(UnitDef unit) {
        // Outside the Attack and Block phases, nothing is placed.
        if (PlayerState.lastKnownPhase == GamePhaseManager.Phase.Attack)
        {
            PlayerState.TryAutoPlacingUnitOnBattlefield(unit, BattlefieldState.Type.Attack);
        }
        else if (PlayerState.lastKnownPhase == GamePhaseManager.Phase.Block)
        {
            PlayerState.TryAutoPlacingUnitOnBattlefield(unit, BattlefieldState.Type.Block);
        }
        
    }

    public void OnPlayerState(Action<PlayerState> func)
    {
        if (PlayerState != null)
        {
            func(PlayerState);
        }
        else
        {
            PlayerStateSet += func;
        }
    }
}
