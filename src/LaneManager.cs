/*
 * Shows a battlefield's units as scene objects placed in lane slots, and replays combat results as
 * timed animations on those objects. Subclasses supply the battlefield, the active player, the
 * phase test, a drag-handler hook and the grid-position translation. UpdateLanes walks the
 * battlefield lane by lane. It creates missing unit objects through RenderUnit, moves each one
 * into its slot and destroys objects whose units are gone. The unitObjects map is shared by
 * rendering, replay and death handling. ReplayBattle schedules replayTurn for each turn through
 * Timer at cumulative offsets, then the victory cheer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using combat;
using model;
using Shared;
using TimeLogic;
using UI;
using UnityEngine;

public abstract class LaneManager : MonoBehaviour
{
    [SerializeField] protected BattlefieldUnitLimitText unitLimitText;
    /// <summary>
    /// Indexed as [lane][position]. It must already hold a slot for every lane and position that
    /// UpdateLanes reaches, because laneSlotAt indexes it directly.
    /// </summary>
    protected List<List<GameObject>> _laneSlots = new();
    [SerializeField] protected GameObject highlightObject;
    public GameObject unitContainerPrefab;
    public GameObject unitStatsPrefab;
    public GameObject damageTextPrefab;
    public GameObject levelUpFxPrefab;
    public CombatFx combatFx;
    /// <summary>
    /// Maps each rendered UnitDef to its controller. Entries are dropped by UpdateLanes, by
    /// cleanLanes, or after a death's delay in PlayUnitDeath.
    /// </summary>
    protected Dictionary<UnitDef, UnitController> unitObjects = new();
    /// <summary>
    /// Uniform scale applied to each lane model in RenderUnit.
    /// </summary>
    private const int UnitScale = 4;

    /// <summary>
    /// When true, cheerForVictory makes every unit cheer even if no rewards were gained.
    /// </summary>
    protected bool defenseLane;
    /// <summary>
    /// Y angle in degrees used for DefaultUnitRotation.
    /// </summary>
    protected float laneRotation;

    [SerializeField] private UnitModelDatabase unitModelDatabase;

    // =============== Subclasses interface
    protected abstract IBattlefield BattlefieldState();
    protected abstract IPlayerState ActivePlayer();
    protected abstract bool InActivePhase(GamePhaseManager.Phase currentPhase);
    protected abstract void registerDragHandler(DragHandler dragHandler);
    /// <summary>
    /// Converts a combat grid position to the cell used for this lane's scene positions. It is used
    /// for replayed moves and for attack facing.
    /// </summary>
    private protected abstract GridPosition translateLanePosition(GridPosition position);

    // =============== Game State
    protected PlayerState playerState =>
        LocalGameManager.Instance.PlayerState;

    /// <summary>
    /// Looked up on each access, so a BattlefieldGrid must sit on the same GameObject.
    /// </summary>
    protected BattlefieldGrid grid =>
        GetComponent<BattlefieldGrid>();

    /// <summary>
    /// Destroys each unit's parent drag panel, so the model and its stats go with it; the lane
    /// slots themselves stay.
    /// </summary>
    public void cleanLanes()
    {
        foreach (KeyValuePair<UnitDef, UnitController> destroyUnit in unitObjects)
            if (destroyUnit.Value.transform != null)
                Destroy(destroyUnit.Value.transform.parent.gameObject);

        unitObjects.Clear();
    }

    /// <summary>
    /// Either index outside _laneSlots throws.
    /// </summary>
    public GameObject laneSlotAt(int laneIx, int unitIx)
    {
        return _laneSlots[laneIx][unitIx];
    }

    protected async Task UpdateLanes()
    {
        var laneIx = 0;

        var unitObjectsToDelete = new Dictionary<UnitDef, UnitController>(unitObjects);

        foreach (var lane in BattlefieldState())
        {
            // unitIx also counts empty positions, so slot index equals battlefield position; for a
            // lane [empty, A], A goes to slot 1.
            var unitIx = 0;
            
            foreach (var unit in lane)
            {
                if (unit.HasValue)
                {
                    if (!unitObjects.ContainsKey(unit.Value))
                    {
                        // Awaited one unit at a time, so lanes are filled in order. An update that
                        // overlaps this one may render the same unit meanwhile; the later copy goes.
                        var newUnit = await RenderUnit(unit.Value);
                        if (unitObjects.TryAdd(unit.Value, newUnit))
                            HealthBarsUI.Register(newUnit);
                        else
                            Destroy(newUnit.transform.parent.gameObject);
                    }

                    // Runs for existing units too, so a unit that moved during a replay snaps back
                    // into its slot.
                    sendUnitToSlot(unitObjects[unit.Value], laneSlotAt(laneIx, unitIx));
                    // Health bars stay hidden outside a replay; ReplayBattle turns them back on.
                    unitObjects[unit.Value].healthBar.ChangeActive(false);
                    // What remains in the copy after both loops is exactly the units no longer on
                    // the battlefield.
                    unitObjectsToDelete.Remove(unit.Value);
                }
                unitIx++;
            }

            laneIx++;
        }

        // delete units that should be gone!
        foreach(KeyValuePair<UnitDef, UnitController> destroyUnit in unitObjectsToDelete)
        {
            if(destroyUnit.Value.transform != null)
                Destroy(destroyUnit.Value.transform.parent.gameObject);
            
            unitObjects.Remove(destroyUnit.Key);
        }
        
        UpdateUnitLimitText();
    }

    /// <summary>
    /// Shows the count only in the subclass's active phase. The limit comes from the level of the
    /// opponent's RealState when ActivePlayer is an OpponentState with a RealState, and otherwise
    /// from the local playerState.
    /// </summary>
    protected void UpdateUnitLimitText()
    {
        if (unitLimitText)
        {
            if (InActivePhase(playerState.lastKnownPhase))
            {
                unitLimitText.Display(
                    BattlefieldState().AllUnits().Count(),
                    GameConfig.SlotsPerLevel(((ActivePlayer() as OpponentState)?.RealState ?? playerState).Level)
                );
            }
            else
            {
                unitLimitText.Hide();
            }
        }
    }

    protected void Highlight()
    {
        if (highlightObject)
            highlightObject.SetActive(true);
    }

    /// <summary>
    /// Also hides the unit limit text, unlike Highlight, which leaves it alone.
    /// </summary>
    protected void StopHighlighting()
    {
        if (unitLimitText)
        {
            unitLimitText.Hide();
        }
        
        if (highlightObject)
            highlightObject.SetActive(false);
    }

    private Quaternion DefaultUnitRotation =>
        Quaternion.Euler(new Vector3(0, laneRotation, 0));

    /// <summary>
    /// Checks once per frame until the invader has any reward, then computes a combat result and
    /// previews its rewards. If no reward ever appears, it keeps waiting.
    /// </summary>
    public IEnumerator CO_ApplyStatChangePreview(IPlayerState invader, IPlayerState defender)
    {
        while (!invader.Rewards().Any())
        {
            yield return null;
        }

        var combatRunner = new CombatRunner(invader, defender, true);
        ApplyStatChangePreview(combatRunner.CalculateResults());
    }

    /// <summary>
    /// Skipped when the result has no turns; otherwise the rewards go to whichever reward manager
    /// components sit on this GameObject.
    /// </summary>
    public void ApplyStatChangePreview(CombatResult combatResult)
    {
        if (combatResult.turns.Any())
        {
            GetComponent<RewardManager>()?.setRewardedPreview(combatResult.RewardsGained);
            GetComponent<DefenseRewardManager>()?.setRewardedPreview(combatResult.RewardsGained);
        }
    }

    /// <summary>
    /// The drag panel is the model's parent. It is reparented with its local values kept and then
    /// zeroed, so it sits exactly on the slot.
    /// </summary>
    private void sendUnitToSlot(UnitController unitObj, GameObject laneSlotObj)
    {
        var dragPanel = unitObj.transform.parent;

        dragPanel.SetParent(laneSlotObj.transform, false);
        dragPanel.localPosition = Vector3.zero;

        unitObj.GetComponent<MovableUnit>().ResetTo(Vector3.zero, DefaultUnitRotation);
        unitObj.GetComponent<UnitController>().ResetToDefault();
    }

    /// <summary>
    /// Builds the drag panel first and lets the subclass register its drag handler, then loads the
    /// model by type and level. After the load it adds stats, starts combat mode, adds MovableUnit,
    /// scales the model and places it under the panel. The panel is the parent that other methods
    /// destroy.
    /// </summary>
    private async Task<UnitController> RenderUnit(UnitDef unit)
    {
        var dragPanelObj = Instantiate(unitContainerPrefab, new Vector3(0, 1.2f, -0.5f), Quaternion.identity);
        dragPanelObj.AddComponent<LaneUnit>();
        dragPanelObj.GetComponent<UnitData>().unit = unit;
        registerDragHandler(dragPanelObj.GetComponent<DragHandler>());

        var op = unitModelDatabase
            .FindModel(unit.Type, unit.Level)
            .InstantiateAsync(Vector3.zero, DefaultUnitRotation, null);

        // Nothing below runs until the model has loaded, so until then the panel exists without a
        // model.
        await op.Task;

        var unitObj = op.Result.GetComponent<UnitController>();

        var statObj = Instantiate(unitStatsPrefab, new Vector3(-0.5f, 2.5f, 0.0f), DefaultUnitRotation);
        statObj.GetComponent<UIUnitStats>().setUnit(unit);
        statObj.transform.SetParent(unitObj.transform, false);
        unitObj.GetComponent<UnitController>().startCombat();
        unitObj.gameObject.AddComponent<MovableUnit>();

        // Scaling before the reparent with worldPositionStays false keeps the local scale at 4.
        unitObj.transform.localScale = new Vector3(UnitScale, UnitScale, UnitScale);

        unitObj.transform.SetParent(dragPanelObj.transform, false);

        return unitObj;
    }

    /// <summary>
    /// Each turn starts once the durations of all earlier turns have passed. With durations 2 and
    /// 3, turn 0 runs at 0, turn 1 at 2 and the cheer at 5.
    /// </summary>
    protected void ReplayBattle(CombatResult cr)
    {
        foreach (var unit in unitObjects.Values)
        {
            unit.healthBar.ChangeActive(true);
        }

        var offset = 0f;
        
        cr.turns.ForEach(t => {
            Timer.Register(offset, () =>
            {
                replayTurn(t);
            });

            offset += CombatResult.TurnDuration(t);
        } );
        
        Timer.Register(offset, () => cheerForVictory(cr));
    }

    /// <summary>
    /// Only units still in unitObjects cheer, so units whose death delay has passed are left out.
    /// </summary>
    private void cheerForVictory(CombatResult cr)
    {
        var rewards = cr.RewardsGained;

        foreach (var unitObject in unitObjects)
        {
            if (defenseLane || rewards.Any())
            {
                unitObject.Value.GetComponent<UnitController>().startCheering();
            }
        }
    }

    /// <summary>
    /// A turn runs in phases: casts at 0, effects at tCast, moves at tFx, attacks at tMove. With
    /// casts and moves, tMove = ReplayCastTime + ReplaySpellFxTime + ReplayMoveTime. Without casts,
    /// tCast and tFx are 0 and moves start at once.
    /// </summary>
    protected void replayTurn(CombatResult.Turn t)
    {
        var tCast = t.preMoveCasts.Any() ? GameConfig.ReplayCastTime : 0;
        var tFx = tCast + (t.preMoveCasts.Any() ? GameConfig.ReplaySpellFxTime : 0);
        var tMove = tFx + (t.unitMoves.Any() ? GameConfig.ReplayMoveTime : 0);

        t.preMoveCasts.ForEach(uc =>
        {
            if (unitObjects.ContainsKey(uc.Source))
            {
                // Make the source of the cast flash real quick.
                unitObjects[uc.Source].GetComponent<UnitController>().startCasting();
            }
        });

        Timer.Register(tCast, () =>
        {
            t.preMoveCasts.ForEach(uc =>
            {
                foreach (UnitDef unit in uc.Targets)
                {
                    // Targets that were never rendered, or were already removed, are skipped.
                    if (!unitObjects.ContainsKey(unit)) continue;

                    var unitObject = unitObjects[unit];

                    // Curse, Fireball and LightningStrike also play the hit reaction; AllyBuff
                    // only shows its effect; any other type logs an error.
                    switch (uc.CastType)
                    {
                        case CombatResult.UnitCast.UnitCastType.Curse:
                            playFxOnUnit(unitObject, combatFx.curseFxPrefab);
                            unitObject.GetComponent<UnitController>().Hit();
                            break;
                        case CombatResult.UnitCast.UnitCastType.AllyBuff:
                            playFxOnUnit(unitObject, combatFx.buffFxPrefab);
                            break;
                        case CombatResult.UnitCast.UnitCastType.Fireball:
                            playFxOnUnit(unitObject, combatFx.fireballFxPrefab);
                            unitObject.GetComponent<UnitController>().Hit();
                            break;
                        case CombatResult.UnitCast.UnitCastType.LightningStrike:
                            playFxOnUnit(unitObject, combatFx.lightningStrikeFxPrefab);
                            unitObject.GetComponent<UnitController>().Hit();
                            break;
                        default:
                            Debug.LogError("CastType not implemented " + uc.CastType);
                            break;
                    }
                }
            });
        });

        Timer.Register(tFx, () =>
        {
            // Stat changes, stat updates, deaths and moves all start together at tFx.
            t.unitStatChanges.ForEach(sc =>
            {
                if (unitObjects.ContainsKey(sc.Unit))
                {
                    unitObjects[sc.Unit].healthBar.UpdateStats(sc.stats);
                }
            });

            t.preMoveStatUpdates.ForEach(sc =>
            {
                if (unitObjects.ContainsKey(sc.unit))
                {
                    var unitObject = unitObjects[sc.unit];
                    ApplyStatUpdate(unitObject, sc);
                }
            });

            t.preMoveDeaths.ForEach(unit =>
            {
                if (unitObjects.ContainsKey(unit))
                {
                    PlayUnitDeath(unit);
                }
            });

            t.unitMoves.ForEach(m =>
            {
                if (unitObjects.ContainsKey(m.unit))
                {
                    var unitObject = unitObjects[m.unit];
                    var unitController = unitObject.GetComponent<UnitController>();
                    unitController.startRunning();
                    unitObject.GetComponent<MovableUnit>().MoveTo(grid.cellPos(translateLanePosition(m.To)),
                        GameConfig.ReplayMoveTime);

                    // Only moves into a terminal position stop running after the move time. Other
                    // runners stop when a turn with attacks reaches its attack phase.
                    if (m.EndsInTerminalPosition())
                    {
                        Timer.Register(GameConfig.ReplayMoveTime, () =>
                        {
                            if (unitObject)
                                unitObject.GetComponent<UnitController>().stopRunning();
                        });
                    }
                }
            });
        });

        Timer.Register(tMove, () =>
        {
            // Runners stop only in turns that have attacks.
            if (t.unitAttacks.Any())
            {
                foreach (var unit in unitObjects.Values)
                {
                    unit.GetComponent<UnitController>().stopRunning();
                }
            }

            t.unitAttacks.ForEach(a =>
            {
                if (unitObjects.ContainsKey(a.source))
                {
                    var unitObject = unitObjects[a.source];
                    var unitController = unitObject.GetComponent<UnitController>();
                    // The attacker turns to face the target's cell before attacking.
                    unitController.LookAt(grid.cellPos(translateLanePosition(a.TargetPosition)));
                    unitController.Attack();
                }

                // The hit lands after the attack animation: the damage shows, then a killed target
                // dies.
                Timer.Register(GameConfig.ReplayAttackTime, () =>
                {
                    if (unitObjects.ContainsKey(a.target))
                    {
                        var unitObject = unitObjects[a.target];
                        markDamage(unitObject, a.Damage);

                        if (a.TargetKilled)
                        {
                            PlayUnitDeath(a.target);
                        }
                    }
                });
            });

            // With attacks, post-attack stat changes wait ReplayAttackTime so they land with the
            // hits; otherwise they apply right at tMove.
            Timer.Register(t.unitAttacks.Any() ? GameConfig.ReplayAttackTime : 0, () =>
            {
                t.postAttackStatChanges.ForEach(sc =>
                {
                    if (unitObjects.ContainsKey(sc.unit))
                    {
                        var unitObject = unitObjects[sc.unit];
                        ApplyStatUpdate(unitObject, sc);
                    }
                });
            });
        });
    }

    /// <summary>
    /// Dead units are ignored. Life is the only stat type handled; any other type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void ApplyStatUpdate(UnitController unitController, UnitStatUpdate sc)
    {
        if (unitController.Dead)
        {
            return;
        }

        if (sc.statType == UnitStatUpdate.StatType.Life)
        {
            unitController.healthBar.UpdateHealth(sc.newValue);
            return;
        }

        throw new System.ArgumentOutOfRangeException();
    }

    /// <summary>
    /// The unit must be in unitObjects, because the indexer throws otherwise; callers check first.
    /// The entry is removed only after ReplayDeathTime, so events in that window still find the
    /// unit.
    /// </summary>
    private void PlayUnitDeath(UnitDef unit)
    {
        var unitObject = unitObjects[unit];
        unitObject.Die();
        unitObject.healthBar.ChangeActive(false);

        Timer.Register(GameConfig.ReplayDeathTime, () =>
        {
            // The panel may already be gone, for example if cleanLanes ran during the delay.
            if (unitObject != null && unitObject.transform.parent != null)
            {
                Destroy(unitObject.transform.parent.gameObject);
            }

            unitObjects.Remove(unit);
        });
    }

    /// <summary>
    /// Because SetParent keeps local values, the spawn point (0, 1.5, 0) becomes an offset above
    /// the unit. The world rotation is then copied from the main camera so the text faces it.
    /// </summary>
    protected void markDamage(UnitController unitObj, int dmg)
    {
        var textContainer = Instantiate(damageTextPrefab, new Vector3(0, 1.5f, 0), Quaternion.identity);
        textContainer.GetComponent<FloatingText>().SetText(dmg.ToString());
        textContainer.transform.SetParent(unitObj.transform, false);

        textContainer.transform.rotation = Camera.main.transform.rotation;
    }

    /// <summary>
    /// Returns false when the unit has no rendered object.
    /// </summary>
    public bool PlayUnitLevelUp(UnitDef unitDef)
    {
        if (!unitObjects.ContainsKey(unitDef))
        {
            return false;
        }
        
        unitObjects[unitDef].PlayLevelUp();

        return true;
    }

    /// <summary>
    /// The effect is parented to the drag panel's parent with its world pose kept, so it stays in
    /// place while the unit moves. Hierarchy scaling lets the 2x transform scale on the root and
    /// its direct children enlarge the particles. The prefab root needs a ParticleSystem.
    /// </summary>
    private void playFxOnUnit(UnitController obj, GameObject fxPrefab)
    {
        void setFxObjProps(Transform fx)
        {
            fx.localScale = new Vector3(2, 2, 2);
        }

        void setFxProps(ParticleSystem ps)
        {
            ps.scalingMode = ParticleSystemScalingMode.Hierarchy;
            ps.GetComponent<ParticleSystemRenderer>().alignment = ParticleSystemRenderSpace.Local;
        }

        if (obj == null) return;

        var objPos = obj.transform.position;
        var explFx = Instantiate(fxPrefab, objPos, obj.transform.rotation);
        explFx.transform.SetParent(obj.transform.parent.parent, true);

        explFx.transform.position = objPos;

        var ps = explFx.GetComponent<ParticleSystem>();
        setFxProps(ps);
        foreach (var child in explFx.transform)
        {
            setFxObjProps((Transform) child);
        }

        foreach (var child in explFx.GetComponentsInChildren<ParticleSystem>())
        {
            setFxProps(child);
        }

        setFxObjProps(explFx.transform);

        ps.Play();
    }
}
