/*
 * Holds the combat grid of 4 lanes by 10 slots and answers placement, movement and targeting
 * queries for combat units. The constructor places both sides' units into the grid and into
 * UnitMap. After that, the movement methods keep each CombatUnit's Lane and Position in step with
 * the slot it occupies, and RemoveDeadUnit clears both records. The search methods scan the grid
 * lane by lane and then slot by slot, so ties resolve toward the lowest lane and slot.
 * StepToClosestEnemy runs a breadth-first search over empty slots to choose a single step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using model;

namespace combat
{
    internal class Board
    {
        /// <summary>
        /// Maps each placed unit's UnitDef to its CombatUnit. The constructor uses Add, so a
        /// UnitDef that appears twice on either side throws. RemoveDeadUnit is the only method here
        /// that drops entries, so killed units stay mapped until it is called.
        /// </summary>
        public readonly Dictionary<UnitDef, CombatUnit> UnitMap = new();
        /// <summary>
        /// Indexed as _board[lane][position]. Each of the 4 lanes holds 10 slots: 0 to 4 come from
        /// invaders and 5 to 9 from defenders, with null marking an empty slot.
        /// </summary>
        private readonly List<List<CombatUnit>> _board = new();
        /// <summary>
        /// Kept only so DebugPrint can list the starting rosters.
        /// </summary>
        private IBattlefield _invadersForDebug;
        private IBattlefield _defendersForDebug;

        /// <summary>
        /// Expects each battlefield to index 4 lanes of 5 slots. Defenders are mirrored: board lane
        /// L takes defender lane 3 - L. Defender slots are read from 4 down to 0, so defender slot
        /// 4 lands at board position 5 and slot 0 at position 9.
        /// </summary>
        public Board(IBattlefield invaders, IBattlefield defenders)
        {
            _invadersForDebug = invaders;
            _defendersForDebug = defenders;
            for (int lane = 0; lane < 4; lane++)
            {
                List<CombatUnit> boardlane = new List<CombatUnit>();
                _board.Add(boardlane);
                for (int i = 0; i < 5; i++)
                {
                    UnitDef? unit = invaders[lane][i];
                    CombatUnit combatUnit = null;
                    if (unit != null)
                    {
                        // A UnitDef with an empty Id is rejected before it is created or mapped.
                        if (unit.Value.Id == Guid.Empty)
                        {
                            throw new ArgumentException("Invalid UnitDef " + unit.Value.Type + " " + unit.Value.Level);
                        }
                        // Invaders get Direction 1, so they move toward position 9.
                        combatUnit = new CombatUnit(unit.Value, lane, i, /*invaders*/1, true);
                        UnitMap.Add(unit.Value, combatUnit);
                    }
                    boardlane.Add(combatUnit);
                }
                // Example: board lane 0 pairs with defender lane 3, and board lane 3 with defender
                // lane 0.
                int defenderLane = 4 - 1 - lane;
                for (int i = 5 - 1; i >= 0; i--)
                {
                    UnitDef? unit = defenders[defenderLane][i];
                    CombatUnit combatUnit = null;
                    if (unit != null)
                    {
                        if (unit.Value.Id == Guid.Empty)
                        {
                            throw new ArgumentException("Invalid UnitDef " + unit.Value.Type + " " + unit.Value.Level);
                        }
                        // boardlane.Count is the next free index, 5 through 9, and Direction -1
                        // makes defenders move toward position 0.
                        combatUnit = new CombatUnit(unit.Value, lane, boardlane.Count, /*Defenders*/ -1, false);
                        UnitMap.Add(unit.Value, combatUnit);
                    }
                    // Null is appended for empty slots too, so every lane ends with exactly 10
                    // entries and positions match list indexes.
                    boardlane.Add(combatUnit);
                }
            }
        }
        /// <summary>
        /// Yields up to 8 neighbours of pos, including diagonals, and skips pos itself and anything
        /// off the grid; a corner such as (0,0) yields 3. Results come in ascending x and then y
        /// order, which decides ties in StepToClosestEnemy.
        /// </summary>
        private IEnumerable<GridPosition> SurroundingPositions(GridPosition pos)
        {
            for (int xPos = pos.x - 1; xPos < pos.x + 2; xPos++)
            {
                if (xPos < 0 || xPos >= _board.Count)
                {
                    continue;
                }
                for (int yPos = pos.y - 1; yPos < pos.y + 2; yPos++)
                {
                    if (xPos == pos.x && yPos == pos.y)
                    {
                        continue;
                    }
                    if (yPos < 0 || yPos >= _board[xPos].Count)
                    {
                        continue;
                    }
                    yield return new GridPosition(xPos, yPos);
                }
            }
        }

        /// <summary>
        /// Builds one row per lane with one character per slot: '_' for empty, otherwise the first
        /// letter of the unit's name, upper-case for invaders and lower-case for defenders. The
        /// original rosters follow, and the text is also written to the Unity log as an error.
        /// </summary>
        public string DebugPrint()
        {
            string str = "Board " + GetHashCode() + " :\n";
            for (int l = 0; l < 4; l++)
            {
                for (int x = 0; x < 10; x++)
                {
                    CombatUnit unit = _board[l][x];
                    if (unit == null)
                    {
                        str += "_";
                        continue;
                    }
                    if (unit.IsInvader)
                    {
                        str += unit.Name.Substring(0, 1);
                    }
                    else
                    {
                        str += unit.Name.Substring(0, 1).ToLower();
                    }
                }
                str += "\n";
            }
            str += "Original Invaders: ";
            foreach (IEnumerable<UnitDef?> lane in _invadersForDebug)
            {
                foreach (UnitDef? ud in lane)
                {
                    if (ud.HasValue)
                    {
                        str += $"{ud.Value.Type}, ";
                    }
                }
            }
            str += "\n";
            str += "Original Defenders: ";
            foreach (IEnumerable<UnitDef?> lane in _defendersForDebug)
            {
                foreach (UnitDef? ud in lane)
                {
                    if (ud.HasValue)
                    {
                        str += $"{ud.Value.Type}, ";
                    }
                }
            }
            str += "\n";
            Debug.LogError(str);
            return str;
        }

        /// <summary>
        /// No bounds check here: an index outside the lane throws from the list indexer, unlike the
        /// GridPosition overload.
        /// </summary>
        public CombatUnit UnitAt(int lane, int position)
        {
            return _board[lane][position];
        }

        /// <summary>
        /// Does nothing for a unit that is not in UnitMap, so a second call for the same unit is
        /// harmless. It throws if the slot recorded on the unit holds a different unit.
        /// </summary>
        public void RemoveDeadUnit(UnitDef unit)
        {
            if (UnitMap.ContainsKey(unit))
            {
                CombatUnit mu = UnitMap[unit];
                if (_board[mu.Lane][mu.Position] != mu)
                {
                    throw new Exception("Wrong movable unit in location where we try to remove unit");
                }
                _board[mu.Lane][mu.Position] = null;
                UnitMap.Remove(unit);
            }
        }

        /// <summary>
        /// Only mapped units are considered, so removed units are excluded as well as killed ones.
        /// </summary>
        public List<CombatUnit> AliveUnits()
        {
            List<CombatUnit> list = new List<CombatUnit>();
            foreach (KeyValuePair<UnitDef, CombatUnit> keyValuePair in UnitMap)
            {
                if (!keyValuePair.Value.isKilled())
                {
                    list.Add(keyValuePair.Value);
                }
            }
            return list;
        }

        /// <summary>
        /// Jumps straight to the lane end. It stays in the same lane, and stays where it is while
        /// another unit occupies that slot.
        /// </summary>
        public GridPosition MoveToReward(CombatUnit mu)
        {
            List<CombatUnit> lane = _board[mu.Lane];
            GridPosition rewardPosition = RewardPosition(mu);
            // Returns the unchanged position when another unit holds the end slot. Example: an
            // invader at position 3 with slot 9 empty jumps straight to 9 and leaves 3 empty.
            if (lane[rewardPosition.y] != null && lane[rewardPosition.y] != mu)
            {
                return new GridPosition(mu.Lane, mu.Position);
            }
            // The old slot must be cleared before Position changes, because Position is the only
            // record of which slot to clear.
            lane[mu.Position] = null;
            mu.Position = rewardPosition.y;
            lane[mu.Position] = mu;
            return rewardPosition;
        }

        /// <summary>
        /// Defenders always count as at their reward; an invader counts only at position 9 of its
        /// current lane.
        /// </summary>
        public bool AtReward(CombatUnit mu)
        {
            if (!mu.IsInvader)
            {
                return true;
            }
            GridPosition gridPosition = RewardPosition(mu);
            return gridPosition.x == mu.Lane && gridPosition.y == mu.Position;
        }

        /// <summary>
        /// Steps one slot in Direction, or returns the current position unchanged when the step
        /// would leave the lane or hit an occupied slot.
        /// </summary>
        public GridPosition MoveForward(CombatUnit mu)
        {
            List<CombatUnit> combatUnitList = _board[mu.Lane];
            int index = mu.Position + mu.Direction;
            // With the Count - 1 bound, slot 9 is never entered here: an invader at 8 stays put,
            // while a defender may step from 1 to 0. Slot 9 is reached through MoveToReward.
            if (index < 0 || index >= combatUnitList.Count - 1 || combatUnitList[index] != null)
            {
                return new GridPosition(mu.Lane, mu.Position);
            }
            // A mismatch is only logged, and the move still goes ahead.
            if (combatUnitList[mu.Position] != mu)
            {
                Debug.LogError("Wrong unit in this pos");
            }
            if (combatUnitList[index] != null)
            {
                Debug.LogError("Trying to move to occupied position");
            }
            return MoveTo(mu, new GridPosition(mu.Lane, mu.Position + mu.Direction));
        }
        /// <summary>
        /// Moves to any target, including a slot in another lane. SlotFree throws for a target off
        /// the grid, and this method throws for an occupied target.
        /// </summary>
        public GridPosition MoveTo(CombatUnit mu, GridPosition target)
        {
            if (!SlotFree(target))
            {
                throw new ArgumentException("Slot is not free at " + target);
            }
            _board[mu.Lane][mu.Position] = null;
            mu.Lane = target.x;
            mu.Position = target.y;
            _board[mu.Lane][mu.Position] = mu;
            return target;
        }
        /// <summary>
        /// Indexes without a bounds check, so a unit at the lane end facing outward throws instead
        /// of returning false.
        /// </summary>
        public bool ForwardSlotFree(CombatUnit mu)
        {
            return _board[mu.Lane][mu.Position + mu.Direction] == null;
        }

        public bool SlotFree(GridPosition position)
        {
            return UnitAt(position) == null;
        }

        /// <summary>
        /// Unlike the public int overload, this throws an ArgumentException naming the offending
        /// coordinate when either coordinate is off the grid.
        /// </summary>
        private CombatUnit UnitAt(GridPosition position)
        {
            if (position.x >= _board.Count || position.x < 0)
            {
                throw new ArgumentException("x position is outside number of lanes " + position.x);
            }
            List<CombatUnit> list = _board[position.x];
            if (position.y >= list.Count || position.y < 0)
            {
                throw new ArgumentException("y position is outside length of lane " + position.y);
            }
            return list[position.y];
        }

        /// <summary>
        /// Requires mu to be mapped. Scans every slot for the other side and keeps the smallest
        /// Euclidean offset; the strict comparison keeps the first unit found on ties. Example:
        /// offset (1,2) gives about 2.24 and beats (0,3) at 3. With no enemies, the result holds a
        /// null unit and the (100,100) starting distance.
        /// </summary>
        public Tuple<CombatUnit, Distance> NextEnemyWithDistance(CombatUnit mu)
        {
            if (!UnitMap.ContainsValue(mu))
            {
                if (mu.isKilled())
                {
                    Debug.LogError("Called this with a dead unit " + mu.Name);
                }
                throw new Exception("Unit " + mu.Name + " not present in _unitMap");
            }
            CombatUnit nearest = null;
            Distance nearestDistance = new Distance(100, 100);
            foreach (List<CombatUnit> lane in _board)
            {
                foreach (CombatUnit combatUnit in lane)
                {
                    if (combatUnit != null && combatUnit.IsInvader != mu.IsInvader)
                    {
                        Distance distance = new Distance(combatUnit.Lane - mu.Lane, combatUnit.Position - mu.Position);
                        if (distance.euclideanDistance < nearestDistance.euclideanDistance)
                        {
                            nearest = combatUnit;
                            nearestDistance = distance;
                        }
                    }
                }
            }
            return new Tuple<CombatUnit, Distance>(nearest, nearestDistance);
        }

        /// <summary>
        /// Has the same mapping precondition as NextEnemyWithDistance, then delegates with the
        /// unit's own position, reach and side.
        /// </summary>
        internal CombatUnit FirstEnemyInReach(CombatUnit mu)
        {
            if (!UnitMap.ContainsValue(mu))
            {
                if (mu.isKilled())
                {
                    Debug.LogError("Called this with a dead unit " + mu.Name);
                }
                throw new Exception("Unit " + mu.Name + " not present in _unitMap");
            }
            return FirstEnemyInReach(mu.GridPosition, mu.Reach(), mu.IsInvader);
        }
        /// <summary>
        /// Returns the first enemy in lane-then-position order that is within reach, not the
        /// closest one, or null when none is.
        /// </summary>
        internal CombatUnit FirstEnemyInReach(GridPosition pos, int reach, bool invader)
        {
            return _board.SelectMany(lane => lane)
                .Where(other => other != null && other.IsInvader != invader)
                .FirstOrDefault(other => CanReach(pos, other.GridPosition, reach));
        }

        /// <summary>
        /// Picks the free neighbouring slot from which an enemy is reached in the fewest steps, or
        /// null when no free neighbour leads to an enemy. All candidates are passed as the ignore
        /// list, so a path measured from one candidate never passes through another.
        /// </summary>
        internal GridPosition? StepToClosestEnemy(CombatUnit mu)
        {
            if (!UnitMap.ContainsValue(mu))
            {
                if (mu.isKilled())
                {
                    Debug.LogError("Called this with a dead unit " + mu.Name);
                }
                throw new Exception("Unit " + mu.Name + " not present in _unitMap");
            }
            List<GridPosition> surrCandidates = SurroundingPositions(mu.GridPosition).Where(SlotFree).ToList();
            GridPosition? result = null;
            int shortestPath = int.MaxValue;
            foreach (GridPosition surrCandidate in surrCandidates)
            {
                // Example: candidates scoring 3, 1 and -1 yield the one at 1. A score of -1 marks
                // an unreachable candidate and is skipped, and a tie keeps the earlier candidate.
                int distance = DistanceToClosestEnemy(surrCandidate, surrCandidates, mu.IsInvader);
                if (distance >= 0 && distance < shortestPath)
                {
                    result = surrCandidate;
                    shortestPath = distance;
                }
            }
            return result;
        }

        /// <summary>
        /// Breadth-first flood through empty slots. The result is the path length from the unit to a
        /// slot next to an enemy, counting the first step as 1. Returns -1 if no enemy is
        /// reachable.
        /// </summary>
        private int DistanceToClosestEnemy(GridPosition pos, List<GridPosition> toIgnore, bool isInvader)
        {
            // Records each slot when it is queued, together with its distance, so a slot is queued
            // at most once.
            List<PathNode> fullChecked = new List<PathNode>();
            // A queue visits nodes in distance order and a slot is marked when it is queued, so the
            // first distance recorded for a slot is the shortest.
            Queue<PathNode> toCheck = new Queue<PathNode>();
            toCheck.Enqueue(new PathNode()
            {
                pos = pos,
                distance = 1
            });
            List<PathNode> enemyPositions = new List<PathNode>();
            while (toCheck.Any())
            {
                PathNode checking = toCheck.Dequeue();
                // Example: from start (1,3) at distance 1, with (1,4) empty and an enemy at (1,5),
                // slot (1,4) is queued at 2. The enemy next to (1,4) is then found, so 2 is
                // recorded.
                foreach (GridPosition surPos in SurroundingPositions(checking.pos))
                {
                    // Ignored slots, such as the moving unit's other candidate neighbours, are
                    // neither walked through nor checked for enemies.
                    if (toIgnore.Contains(surPos))
                    {
                        continue;
                    }
                    int possibleNewLowestDistance = checking.distance + 1;
                    PathNode alreadyChecked = fullChecked.FirstOrDefault(e => e.pos.Equals(surPos));
                    if (alreadyChecked != null)
                    {
                        if (alreadyChecked.distance > possibleNewLowestDistance)
                        {
                            //Path is shorter if we go around like this
                            alreadyChecked.distance = possibleNewLowestDistance;
                        }
                        continue;
                    }
                    // Occupied slots held by the same side, including the moving unit itself, fall
                    // through and block the path.
                    CombatUnit targetUnit = UnitAt(surPos);
                    if (targetUnit == null)
                    {
                        //Slot is free, add it as path option
                        PathNode next = new PathNode()
                        {
                            pos = surPos,
                            distance = possibleNewLowestDistance
                        };
                        toCheck.Enqueue(next);
                        fullChecked.Add(next);
                        continue;
                    }
                    // The recorded distance is that of the empty slot next to the enemy, not the
                    // enemy's own slot, so a start that already touches an enemy gives 1.
                    if (targetUnit.IsInvader != isInvader)
                    {
                        //enemy slot, log it and continue as we cannot path into this
                        enemyPositions.Add(checking);
                        continue;
                    }
                }
                fullChecked.Add(checking);
            }
            if (enemyPositions.Any())
            {
                // A node can be recorded once for each adjacent enemy; Min still returns the
                // smallest distance.
                return enemyPositions.Select(n => n.distance).Min();
            }
            return -1;
        }

        /// <summary>
        /// Uses Chebyshev distance, so a diagonal counts as one step: (0,2) to (1,4) is max(1,2) =
        /// 2, which is in reach for reach 2.
        /// </summary>
        private bool CanReach(GridPosition pos1, GridPosition pos2, int reach)
        {
            return Math.Max(Math.Abs(pos2.x - pos1.x), Math.Abs(pos2.y - pos1.y)) <= reach;
        }

        /// <summary>
        /// Fixed to the 10 slots per lane that the constructor builds.
        /// </summary>
        private bool positionInLaneBounds(int pos)
        {
            return pos >= 0 && pos < 10;
        }

        /// <summary>
        /// Looks the unit up by its UnitDef and reads the mapped unit's lane and slot. A UnitDef
        /// missing from UnitMap throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        internal GridPosition PositionOfUnit(CombatUnit unit)
        {
            CombatUnit boardUnit = UnitMap[unit.UnitDef];
            if (boardUnit == null)
            {
                throw new ArgumentException("Unit not on board " + unit.Name);
            }
            return new GridPosition(boardUnit.Lane, boardUnit.Position);
        }

        /// <summary>
        /// Direction 1 (invaders) ends at slot 9 and any other direction ends at 0, always in the
        /// unit's current lane.
        /// </summary>
        private GridPosition RewardPosition(CombatUnit unit)
        {
            int position = unit.Direction == 1 ? 9 : 0;
            return new GridPosition(unit.Lane, position);
        }

        /// <summary>
        /// Returns whatever occupies the single slot one step from target in direction, or null
        /// when that slot is empty or off the lane. Passing an attacker's Direction gives the slot
        /// beyond the target.
        /// </summary>
        internal CombatUnit UnitDirectlyBehind(CombatUnit target, int direction)
        {
            int index = target.Position + direction;
            if (!positionInLaneBounds(index))
            {
                return null;
            }
            return _board[target.Lane][index];
        }

        /// <summary>
        /// Walks from target in direction until the lane ends and returns the first occupant of
        /// either side, skipping empty slots; returns null if there is none.
        /// </summary>
        internal CombatUnit NextUnitBehind(CombatUnit target, int direction)
        {
            for (int index = target.Position + direction; positionInLaneBounds(index); index += direction)
            {
                if (_board[target.Lane][index] != null)
                {
                    return _board[target.Lane][index];
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only the same position in the lanes directly above and below, not diagonals or
        /// the unit's own lane, and returns units of either side.
        /// </summary>
        internal IEnumerable<CombatUnit> UnitsNextTo(CombatUnit target)
        {
            List<CombatUnit> result = new List<CombatUnit>();
            if (target.Lane > 0 && _board[target.Lane - 1][target.Position] != null)
            {
                result.Add(_board[target.Lane - 1][target.Position]);
            }
            if (target.Lane < _board.Count - 1 && _board[target.Lane + 1][target.Position] != null)
            {
                result.Add(_board[target.Lane + 1][target.Position]);
            }
            return result;
        }

        /// <summary>
        /// Reads the grid, so only units still placed in the unit's lane are returned.
        /// </summary>
        internal IEnumerable<CombatUnit> EnemiesInLane(CombatUnit unit)
        {
            return _board[unit.Lane].Where(e => e != null && e.IsInvader != unit.IsInvader);
        }

        /// <summary>
        /// Reads UnitMap without an isKilled filter, so killed units that have not yet been removed
        /// are included, unlike in AliveUnits.
        /// </summary>
        internal IEnumerable<CombatUnit> AllEnemies(CombatUnit unit)
        {
            return UnitMap.Values.Where(e => e.IsInvader != unit.IsInvader);
        }

        /// <summary>
        /// Uses Chebyshev distance, matching CanReach: units at (0,0) and (2,1) are 2 apart.
        /// </summary>
        internal int DistanceBetweenUnits(CombatUnit mu1, CombatUnit mu2)
        {
            return Math.Max(Math.Abs(mu1.Lane - mu2.Lane), Math.Abs(mu1.Position - mu2.Position));
        }

        public IEnumerable<CombatUnit> AllUnits()
        {
            return UnitMap.Values;
        }

        internal IEnumerable<CombatUnit> InvaderUnits()
        {
            return UnitMap.Values.Where(cu => cu.IsInvader);
        }
        internal IEnumerable<CombatUnit> DefenderUnits()
        {
            return UnitMap.Values.Where(cu => !cu.IsInvader);
        }

        /// <summary>
        /// Offsets are signed, target minus origin, and the derived distances use their absolute
        /// values.
        /// </summary>
        public class Distance
        {
            public int xOffset;
            public int yOffset;
            public Distance(int x, int y)
            {
                xOffset = x;
                yOffset = y;
            }
            public int xDistance => Math.Abs(xOffset);
            public int yDistance => Math.Abs(yOffset);
            public int maxDistance => Math.Max(xDistance, yDistance);

            /// <summary>
            /// Vector2Int.magnitude gives the float square root of the summed squares, for example
            /// 5 for offsets (3,4).
            /// </summary>
            public float euclideanDistance => new Vector2Int(xDistance, yDistance).magnitude;
        }

        /// <summary>
        /// This is a class rather than a struct, so a node found in fullChecked can have its
        /// distance changed in place.
        /// </summary>
        private class PathNode
        {
            public GridPosition pos;
            public int distance;
        }
    }

}
