/*
 * Picks the battlefield cells that each ability action affects. Get first gathers the cells of the
 * action's side (caster, allies or enemies) with GetTargetsBySide. GetTargets then narrows them by
 * the action's target rule. A single main cell, found by GetDefault, a health ranking, a taunting
 * unit or a random pick, is placed at index 0, ahead of any neighbouring or extra cells. Results
 * of both steps are cached in static collections for one Get call, and each action's Condition
 * removes cells at the end. All working collections are static fields, so calls into this class
 * cannot run concurrently or overlap.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    public static class AbilityTargets
    {
        /// <summary>
        /// Seeded from the current millisecond divided by 3, so only seeds 0 to 333 occur.
        /// </summary>
        private static Random Random = new Random(DateTime.Now.Millisecond / 3);

        /// <summary>
        /// Per-call cache of GetTargetsBySide results, keyed by action side. It is cleared at the
        /// start of every call to the list overload of Get.
        /// </summary>
        private static EnumCollection<ActionSide, List<ICell>> localVar_targetsBySide = new EnumCollection<ActionSide, List<ICell>>();
        /// <summary>
        /// Per-call cache of GetTargets results, keyed by side and then by target kind. The first
        /// action that computes a pair stores its own list here, and later actions with the same
        /// pair receive copies of it.
        /// </summary>
        private static EnumCollection<ActionSide, EnumCollection<ActionTarget, List<ICell>>> localVar_targets =
            new EnumCollection<ActionSide, EnumCollection<ActionTarget, List<ICell>>>();
        /// <summary>
        /// Scratch list of cells tied for the lowest health percentage; GetWithMinHealth reuses it
        /// and empties it before returning.
        /// </summary>
        private static List<ICell> localVar_cellsWithMinHealth = new List<ICell>(6);
        /// <summary>
        /// Scratch list of cells tied for the highest health percentage; GetWithMaxHealth empties
        /// it before returning.
        /// </summary>
        private static List<ICell> localVar_cellsWithMaxHealth = new List<ICell>(6);
        /// <summary>
        /// Scratch list of candidate cells; GetRandom empties it before returning a pick.
        /// </summary>
        private static List<ICell> localVar_randomCells = new List<ICell>();

        /// <summary>
        /// Creates an inner collection for every ActionSide value up front. This lets the list
        /// overload of Get index localVar_targets[action.Side] without checking for a missing key.
        /// </summary>
        static AbilityTargets()
        {
            foreach (ActionSide actionSide in Enum.GetValues(typeof(ActionSide)))
            {
                localVar_targets[actionSide] = new EnumCollection<ActionTarget, List<ICell>>();
            }
        }

        /// <summary>
        /// Returns one dictionary per action group: index 0 holds the main Actions and index i + 1
        /// holds AdditionalActions[i]. All actions are resolved together in one call to the list
        /// overload, so they share its caches, and the results are then split back into groups.
        /// Example: with two additional groups the array has 3 entries.
        /// </summary>
        public static Dictionary<AbilityAction, List<ICell>>[] Get(IUnit caster, AbilityData abilityData,
            IList<ICell> cells, IList<ICell> predefinedTargets = null)
        {
            Dictionary<AbilityAction, List<ICell>>[] targetsListByCaster = new Dictionary<AbilityAction, List<ICell>>[1 + abilityData.AdditionalActions.Count];
            for (int i = 0; i < targetsListByCaster.Length; i++)
            {
                targetsListByCaster[i] = new Dictionary<AbilityAction, List<ICell>>();
            }

            List<AbilityAction> allActions = new List<AbilityAction>(abilityData.Actions);
            foreach (var additionalAction in abilityData.AdditionalActions)
            {
                allActions.AddRange(additionalAction.Actions);
            }

            var allActionTargetsByCaster = Get(caster, allActions, cells, predefinedTargets);

            foreach (var action in abilityData.Actions)
            {
                List<ICell> targets = null;
                if (allActionTargetsByCaster.TryGetValue(action, out targets) && targets != null)
                {
                    targetsListByCaster[0][action] = targets;
                }
            }
            for (int i = 0; i < abilityData.AdditionalActions.Count; i++)
            {
                foreach (var action in abilityData.AdditionalActions[i].Actions)
                {
                    // Indexed directly because the list overload assigns an entry for every action
                    // it is given. If one AbilityAction instance appears in several groups, every
                    // group receives the same list object.
                    targetsListByCaster[i + 1][action] = allActionTargetsByCaster[action];
                }
            }

            return targetsListByCaster;
        }

        /// <summary>
        /// Resolves targets for each action in order. The side's cells come from
        /// localVar_targetsBySide, computed once per side, and the target list comes from
        /// localVar_targets, computed once per side and target pair. Each action's Condition then
        /// filters its own list. Example: two Enemy/All actions cause one GetTargets call; the
        /// first action keeps the computed list and the second gets a copy.
        /// </summary>
        public static Dictionary<AbilityAction, List<ICell>> Get(IUnit caster, IList<AbilityAction> actions,
            IList<ICell> cells, IList<ICell> predefinedTargets = null)
        {
            Dictionary<AbilityAction, List<ICell>> targetsByCaster = new Dictionary<AbilityAction, List<ICell>>(actions.Count);
            // Both caches are emptied first, so no result carries over from an earlier call made
            // with different cells or units.
            localVar_targetsBySide.Clear();
            foreach (var targetsByActionTarget in localVar_targets.Values)
            {
                targetsByActionTarget.Clear();
            }

            foreach (var action in actions)
            {
                List<ICell> targets = null;
                List<ICell> actionTargets = null;
                if (localVar_targetsBySide.ContainsKey(action.Side))
                {
                    targets = localVar_targetsBySide[action.Side];
                }
                else
                {
                    targets = GetTargetsBySide(action, caster, cells);
                    localVar_targetsBySide[action.Side] = targets;
                }
                if (localVar_targets[action.Side].ContainsKey(action.Target))
                {
                    // A copy is handed out because each action's list is later filtered in place
                    // by its own condition. The cached list object is the first action's own
                    // result.
                    actionTargets = new List<ICell>(localVar_targets[action.Side][action.Target]);
                }
                else
                {
                    actionTargets = GetTargets(action, caster, targets, cells, predefinedTargets);
                    localVar_targets[action.Side][action.Target] = actionTargets;
                }
                targetsByCaster[action] = actionTargets;
            }

            // Conditions run only after every action has its list, so copies taken from the cache
            // were made before any removals.
            foreach (var pair in targetsByCaster)
            {
                var action = pair.Key;
                var targets = pair.Value;
                for (int i = 0; i < targets.Count; i++)
                {
                    if (!action.Condition.IsTrue(caster, targets[i], cells))
                    {
                        // Decrementing i makes the next pass check the element that shifted into
                        // the removed slot.
                        targets.RemoveAt(i--);
                        continue;
                    }
                }
            }

            return targetsByCaster;
        }

        /// <summary>
        /// Self yields the caster's cell, or an empty list if the caster is dead. Ally keeps cells
        /// whose Side equals the caster's and Enemy keeps cells whose Side differs, occupied or
        /// not. Any other side throws.
        /// </summary>
        private static List<ICell> GetTargetsBySide(AbilityAction action, IUnit caster, IList<ICell> cells)
        {
            List<ICell> targets = null;

            switch (action.Side)
            {
                default:
                    throw new NotImplementedException(string.Format("Case for {0} not implemented", action.Side));

                case ActionSide.Self:
                    targets = caster.IsDead ? new List<ICell>() : new List<ICell>() { caster.Cell };
                    break;

                case ActionSide.Ally:
                    targets = GetAllies(caster, cells);
                    break;

                case ActionSide.Enemy:
                    targets = GetEnemies(caster, cells);
                    break;
            }

            return targets;
        }

        /// <summary>
        /// Builds the list for one target rule from the side's cells. Rules that name a single main
        /// cell set center, which ends up at index 0 ahead of any other cells. Rules that only
        /// produce groups leave center null. Neighbour and Cell rules do not check occupancy, so
        /// they can return empty cells.
        /// </summary>
        private static List<ICell> GetTargets(AbilityAction action, IUnit caster,
            IList<ICell> targetsBySide, IList<ICell> cells, IList<ICell> predefinedTargets = null)
        {
            List<ICell> targets = null;

            ICell center = null;
            // Default cell among occupied cells with living units: a taunting enemy first,
            // otherwise the cell nearest the caster's position. Neighbour rules measure left and
            // right from this cell.
            ICell standard = GetDefault(
                action.Side,
                caster,
                targetsBySide,
                (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell));
            switch (action.Target)
            {
                case ActionTarget.DefaultAndLeft:
                    // Same call as for standard, so the result is [default, left neighbour], or
                    // just [default] when no cell sits to its left.
                    center = GetDefault(action.Side, caster, targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell));
                    targets = GetLeftTarget(caster, standard, targetsBySide, action.Space);
                    break;

                case ActionTarget.DefaultAndRight:
                    center = GetDefault(action.Side, caster, targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell));
                    targets = GetRightTarget(caster, standard, targetsBySide, action.Space);
                    break;

                case ActionTarget.LeftAndRight:
                    // Left and right neighbours are joined without the default cell itself. Both
                    // are null only when no default exists, which leaves an empty list.
                    targets = GetLeftTarget(caster, standard, targetsBySide, action.Space);
                    var another = GetRightTarget(caster, standard, targetsBySide, action.Space);
                    if (targets == null)
                    {
                        targets = another;
                    }
                    else if (another != null)
                    {
                        targets.AddRange(another);
                    }
                    break;

                case ActionTarget.Left:
                    targets = GetLeftTarget(caster, standard, targetsBySide, action.Space);
                    break;

                case ActionTarget.Right:
                    targets = GetRightTarget(caster, standard, targetsBySide, action.Space);
                    break;

                case ActionTarget.CellLeft:
                    // Cell rules select by absolute position, not relative to the default.
                    // Positions are mirrored for a Defender caster when Space is Side.
                    targets = GetLeftCell(caster, targetsBySide, action.Space);
                    break;

                case ActionTarget.CellCenter:
                    targets = GetCenterCell(caster, targetsBySide, action.Space);
                    break;

                case ActionTarget.CellRight:
                    targets = GetRightCell(caster, targetsBySide, action.Space);
                    break;

                case ActionTarget.CellLeftAndCenter:
                    targets = GetLeftCell(caster, targetsBySide, action.Space);
                    var centerTarget = GetCenterCell(caster, targetsBySide, action.Space);
                    if (targets == null)
                    {
                        targets = centerTarget;
                    }
                    else if (centerTarget != null)
                    {
                        targets.AddRange(centerTarget);
                    }
                    break;

                case ActionTarget.CellRightAndCenter:
                    targets = GetRightCell(caster, targetsBySide, action.Space);
                    var centerTarget2 = GetCenterCell(caster, targetsBySide, action.Space);
                    if (targets == null)
                    {
                        targets = centerTarget2;
                    }
                    else if (centerTarget2 != null)
                    {
                        targets.AddRange(centerTarget2);
                    }
                    break;

                case ActionTarget.Default:
                    center = standard;
                    break;

                case ActionTarget.All:
                    targets = GetCellsWhere(targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell));
                    break;

                case ActionTarget.AllCells:
                    // Copies the whole side list, including empty cells and dead units.
                    targets = new List<ICell>(targetsBySide);
                    break;

                case ActionTarget.AllExceptCaster:
                    targets = GetCellsWhere(targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell) && cell != caster.Cell);
                    break;

                case ActionTarget.MinHealth:
                    // A taunting opposing unit overrides the health ranking; the same holds for
                    // Random and RandomExceptCaster.
                    if (!TryGetProvoker(caster, targetsBySide, out center))
                    {
                        center = GetWithMinHealth(caster, targetsBySide, null);
                    }
                    break;

                case ActionTarget.MaxHealth:
                    if (!TryGetProvoker(caster, targetsBySide, out center))
                    {
                        center = GetWithMaxHealth(caster, targetsBySide, null);
                    }
                    break;

                case ActionTarget.Predefined:
                    if (predefinedTargets != null)
                    {
                        // Predefined cells are kept only when they relate to the caster as the
                        // action's side requires. They are not checked for being empty or dead,
                        // and the side cells computed earlier are not consulted.
                        targets = GetCellsWhere(predefinedTargets, (ICell cell) =>
                        {
                            switch (action.Side)
                            {
                                case ActionSide.Self:
                                    return caster.Cell == cell;

                                case ActionSide.Ally:
                                    return caster.Side == cell.Side;

                                case ActionSide.Enemy:
                                    return caster.Side != cell.Side;

                                default:
                                    return false;
                            }
                        });
                    }
                    break;

                case ActionTarget.Random:
                    if (!TryGetProvoker(caster, targetsBySide, out center))
                    {
                        center = GetRandom(targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell));
                    }
                    break;

                case ActionTarget.RandomCell:
                    // Any cell of the side, including empty ones, with no taunt check.
                    center = GetRandom(targetsBySide, null);
                    break;

                case ActionTarget.RandomExceptCaster:
                    if (!TryGetProvoker(caster, targetsBySide, out center))
                    {
                        center = GetRandom(targetsBySide, (ICell cell) => IsCellNotEmptyAndUnitNotDead(cell) && cell != caster.Cell);
                    }
                    break;

                default:
                    throw new NotImplementedException(string.Format("Case for {0} not implemented", action.Target));
            }

            // Rules that set only center, or found nothing, arrive here with a null list.
            if (targets == null)
            {
                targets = new List<ICell>();
            }
            if (center != null)
            {
                // Keeps the main cell at index 0, ahead of any neighbour or group cells.
                targets.Insert(0, center);
            }
            return targets;
        }

        /// <summary>
        /// Returns the first taunting unit in list order that is not on the caster's side, ignoring
        /// empty cells and dead units.
        /// </summary>
        private static bool TryGetProvoker(IUnit caster, IList<ICell> targetsBySide, out ICell provoker)
        {
            provoker = null;
            foreach (var cell in targetsBySide)
            {
                // Occupancy is tested before Unit is read.
                if (cell.IsEmpty || cell.Unit.IsDead || cell.Unit.Side == caster.Side)
                {
                    continue;
                }
                if (cell.Unit.StatusManager.Has(BuffType.Provocation))
                {
                    provoker = cell;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns cells at the Left position, or at Right when Space is Side and the caster is a
        /// Defender, so Left and Right swap for defenders.
        /// </summary>
        private static List<ICell> GetLeftCell(IUnit caster, IList<ICell> targetsBySide, AbilityActionSpace actionSpace)
        {
            if (actionSpace == AbilityActionSpace.Side && caster.Side == UnitSide.Defender)
            {
                return GetCellsWhere(targetsBySide, (ICell cell) => cell.Position == UnitPos.Right);
            }
            return GetCellsWhere(targetsBySide, (ICell cell) => cell.Position == UnitPos.Left);
        }

        /// <summary>
        /// Center needs no mirroring, so it matches the Center position for either side.
        /// </summary>
        public static List<ICell> GetCenterCell(IUnit caster, IList<ICell> targetsBySide, AbilityActionSpace actionSpace)
        {
            return GetCellsWhere(targetsBySide, (ICell cell) => cell.Position == UnitPos.Center);
        }
        private static List<ICell> GetRightCell(IUnit caster, IList<ICell> targetsBySide, AbilityActionSpace actionSpace)
        {
            if (actionSpace == AbilityActionSpace.Side && caster.Side == UnitSide.Defender)
            {
                return GetCellsWhere(targetsBySide, (ICell cell) => cell.Position == UnitPos.Left);
            }
            return GetCellsWhere(targetsBySide, (ICell cell) => cell.Position == UnitPos.Right);
        }

        /// <summary>
        /// Returns cells whose numeric position is one less than the default's, or one more when
        /// mirrored for a Defender with Space Side. Returns null only when there is no default; a
        /// default at an edge gives an empty list.
        /// </summary>
        private static List<ICell> GetLeftTarget(IUnit caster, ICell defaultTarget,
            IList<ICell> targetsBySide, AbilityActionSpace actionSpace)
        {
            if (defaultTarget == null)
            {
                return null;
            }
            if (actionSpace == AbilityActionSpace.Side && caster.Side == UnitSide.Defender)
            {
                return GetCellsWhere(targetsBySide, (ICell cell) => (int)cell.Position == (int)defaultTarget.Position + 1);
            }
            return GetCellsWhere(targetsBySide, (ICell cell) => (int)cell.Position == (int)defaultTarget.Position - 1);
        }

        /// <summary>
        /// Mirror of GetLeftTarget: one more than the default's numeric position, or one less for a
        /// Defender with Space Side.
        /// </summary>
        private static List<ICell> GetRightTarget(IUnit caster, ICell defaultTarget,
            IList<ICell> targetsBySide, AbilityActionSpace actionSpace)
        {
            if (defaultTarget == null)
            {
                return null;
            }
            if (actionSpace == AbilityActionSpace.Side && caster.Side == UnitSide.Defender)
            {
                return GetCellsWhere(targetsBySide, (ICell cell) => (int)cell.Position == (int)defaultTarget.Position - 1);
            }
            return GetCellsWhere(targetsBySide, (ICell cell) => (int)cell.Position == (int)defaultTarget.Position + 1);
        }

        /// <summary>
        /// Keeps cells whose Side equals the caster's, optionally narrowed by predicate. Occupancy
        /// is not checked unless the predicate checks it.
        /// </summary>
        public static List<ICell> GetAllies(IUnit caster, IList<ICell> cells, Func<ICell, bool> predicate = null)
        {
            return GetCellsWhere(cells, (ICell cell) =>
            {
                return cell.Side == caster.Side && (predicate == null || predicate(cell));
            });
        }

        /// <summary>
        /// Keeps cells whose Side differs from the caster's, optionally narrowed by predicate.
        /// </summary>
        public static List<ICell> GetEnemies(IUnit caster, IList<ICell> cells, Func<ICell, bool> predicate = null)
        {
            return GetCellsWhere(cells, (ICell cell) =>
            {
                return cell.Side != caster.Side && (predicate == null || predicate(cell));
            });
        }

        /// <summary>
        /// Keeps cells in input order, and a null predicate keeps every cell. Always returns a new
        /// list, which is empty when nothing matches.
        /// </summary>
        public static List<ICell> GetCellsWhere(IList<ICell> cells, Func<ICell, bool> predicate)
        {
            List<ICell> cellsWhere = new List<ICell>(cells.Count);
            foreach (var cell in cells)
            {
                if (predicate == null || predicate(cell))
                {
                    cellsWhere.Add(cell);
                }
            }
            return cellsWhere;
        }

        /// <summary>
        /// Chooses one main cell. For Self it is the caster's cell, when the caster is alive and
        /// the predicate accepts it. Otherwise the last matching cell at each of Left, Center and
        /// Right is noted, and the one at the caster's own position wins. Fallbacks run Left,
        /// Center, Right; Center, Left, Right; or Right, Center, Left. Example: a caster at Right
        /// with matches only at Left and Center gets Center. Returns null when nothing matches.
        /// </summary>
        public static ICell GetDefault(ActionSide actionSide, IUnit caster,
            IList<ICell> targetsBySide, Func<ICell, bool> predicate = null)
        {
            if (targetsBySide.Count == 0)
            {
                return null;
            }

            if (actionSide == ActionSide.Self)
            {
                return predicate == null || predicate(caster.Cell) ? (caster.IsDead ? null : caster.Cell) : null;
            }

            ICell left = null;
            ICell center = null;
            ICell right = null;
            ICell provoker = null;

            // At first, get all available cells
            foreach (var cell in targetsBySide)
            {
                if (predicate != null && !predicate(cell))
                {
                    continue;
                }
                switch (cell.Position)
                {
                    default:
                        throw new NotImplementedException(string.Format("Case for {0} not implemented", caster.Cell.Position));

                    case UnitPos.Left:
                        left = cell;
                        break;

                    case UnitPos.Center:
                        center = cell;
                        break;

                    case UnitPos.Right:
                        right = cell;
                        break;
                }

                // Only Enemy picks honour taunts, and a later taunting cell replaces an earlier
                // one; the provoker then beats any position preference.
                if (cell.Unit != null && actionSide == ActionSide.Enemy && cell.Unit.StatusManager.Has(BuffType.Provocation))
                {
                    provoker = cell;
                }
            }

            switch (actionSide)
            {
                case ActionSide.Ally:
                    switch (caster.Cell.Position)
                    {
                        default:
                            throw new NotImplementedException(string.Format("Case for {0} not implemented", caster.Cell.Position));

                        case UnitPos.Left:
                            return left != null ? left : (center != null ? center : right);

                        case UnitPos.Center:
                            return center != null ? center : (left != null ? left : right);

                        case UnitPos.Right:
                            return right != null ? right : (center != null ? center : left);
                    }

                case ActionSide.Enemy:
                    if (provoker != null)
                    {
                        return provoker;
                    }
                    switch (caster.Cell.Position)
                    {
                        default:
                            throw new NotImplementedException(string.Format("Case for {0} not implemented", caster.Cell.Position));

                        case UnitPos.Left:
                            return left != null ? left : (center != null ? center : right);

                        case UnitPos.Center:
                            return center != null ? center : (left != null ? left : right);

                        case UnitPos.Right:
                            return right != null ? right : (center != null ? center : left);
                    }

                default:
                    throw new NotImplementedException(string.Format("Case for {0} not implemented", actionSide));
            }
        }

        /// <summary>
        /// Returns the cell of the living unit with the lowest health percentage, rounded to a
        /// whole number; 37 of 120 is 30.83 and rounds to 31. Ties go to the caster's own cell if
        /// it is alive and tied. Otherwise GetDefault with the Ally rule picks among the tied cells
        /// by the caster's position. Returns null when no cell qualifies.
        /// </summary>
        public static ICell GetWithMinHealth(IUnit caster, IList<ICell> cells, Func<ICell, bool> predicate = null)
        {
            localVar_cellsWithMinHealth.Clear();
            int minHealth = int.MaxValue;

            foreach (var cell in cells)
            {
                if (cell.IsEmpty || cell.Unit.IsDead)
                {
                    continue;
                }
                if (predicate != null && !predicate(cell))
                {
                    continue;
                }

                // Math.Round defaults to rounding halves to even, so 12.5 percent becomes 12.
                int health = (int)Math.Round(cell.Unit.Health * 100f / cell.Unit.MaxHealth, 0);
                if (minHealth > health)
                {
                    minHealth = health;
                    // A new lowest value drops earlier candidates, and the equality check below
                    // then adds the current cell.
                    localVar_cellsWithMinHealth.Clear();
                }
                if (minHealth == health)
                {
                    localVar_cellsWithMinHealth.Add(cell);
                }
            }

            ICell minHealthCell = null;

            if (localVar_cellsWithMinHealth.Count == 1)
            {
                minHealthCell = localVar_cellsWithMinHealth[0];
            }
            else if (localVar_cellsWithMinHealth.Count > 1)
            {
                int casterCellMinHealthIndex = -1;
                if (!caster.IsDead)
                {
                    casterCellMinHealthIndex = localVar_cellsWithMinHealth.IndexOf(caster.Cell);
                }

                minHealthCell = casterCellMinHealthIndex != -1 ?
                        localVar_cellsWithMinHealth[casterCellMinHealthIndex] :
                        GetDefault(ActionSide.Ally, caster, localVar_cellsWithMinHealth);
            }

            // Cleared again so the shared list keeps no cells between calls.
            localVar_cellsWithMinHealth.Clear();
            return minHealthCell;
        }

        /// <summary>
        /// Mirror of GetWithMinHealth for the highest percentage, with the same tie rules.
        /// </summary>
        public static ICell GetWithMaxHealth(IUnit caster, IList<ICell> cells, Func<ICell, bool> predicate = null)
        {
            localVar_cellsWithMaxHealth.Clear();
            // Starting at 0 lets a living unit whose percentage rounds to 0 still be collected,
            // because the equality test then matches.
            int maxHealth = 0;

            foreach (var cell in cells)
            {
                if (cell.IsEmpty || cell.Unit.IsDead)
                {
                    continue;
                }
                if (predicate != null && !predicate(cell))
                {
                    continue;
                }

                int health = (int)Math.Round(cell.Unit.Health * 100f / cell.Unit.MaxHealth, 0);
                if (maxHealth < health)
                {
                    maxHealth = health;
                    localVar_cellsWithMaxHealth.Clear();
                }
                if (maxHealth == health)
                {
                    localVar_cellsWithMaxHealth.Add(cell);
                }
            }

            ICell maxHealthCell = null;

            if (localVar_cellsWithMaxHealth.Count == 1)
            {
                maxHealthCell = localVar_cellsWithMaxHealth[0];
            }
            else if (localVar_cellsWithMaxHealth.Count > 1)
            {
                int casterCellMaxHealthIndex = -1;
                if (!caster.IsDead)
                {
                    casterCellMaxHealthIndex = localVar_cellsWithMaxHealth.IndexOf(caster.Cell);
                }

                maxHealthCell = casterCellMaxHealthIndex != -1 ?
                        localVar_cellsWithMaxHealth[casterCellMaxHealthIndex] :
                        GetDefault(ActionSide.Ally, caster, localVar_cellsWithMaxHealth);
            }

            localVar_cellsWithMaxHealth.Clear();
            return maxHealthCell;
        }

        /// <summary>
        /// Uniform pick among cells that pass predicate. Returns null for empty input or when no
        /// cell passes.
        /// </summary>
        public static ICell GetRandom(IList<ICell> cells, Func<ICell, bool> predicate = null)
        {
            if (cells.Count == 0)
            {
                return null;
            }

            // Must get all cell than random
            localVar_randomCells.Clear();
            foreach (var cell in cells)
            {
                if (predicate != null && !predicate(cell))
                {
                    continue;
                }
                localVar_randomCells.Add(cell);
            }
            if (localVar_randomCells.Count == 0)
            {
                return null;
            }

            // The upper bound of Next is exclusive, so the index covers every collected cell.
            int randomIndex = Random.Next(0, localVar_randomCells.Count);
            var randomCell = localVar_randomCells[randomIndex];
            localVar_randomCells.Clear();
            return randomCell;
        }

        /// <summary>
        /// Picks the cell a unit faces: a living opposing unit's cell, with a taunting unit taking
        /// precedence. Otherwise it uses the same position preference as GetDefault. With no living
        /// opposing unit, it returns the unit's own cell instead of null.
        /// </summary>
        public static ICell GetLookAtTarget(IUnit unit, IList<ICell> cells)
        {
            ICell left = null;
            ICell center = null;
            ICell right = null;
            ICell provoker = null;

            // At first, get all available cells
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                if (cell.IsEmpty || cell.Side == unit.Side)
                {
                    continue;
                }
                if (cell.Unit.IsDead)
                {
                    continue;
                }

                if (cell.Unit.StatusManager.Has(BuffType.Provocation))
                {
                    provoker = cell;
                }
                // Cell positions outside the three cases are ignored here, but the unit's own
                // position must be one of them or the switch below throws.
                switch (cell.Position)
                {
                    case UnitPos.Left:
                        left = cell;
                        break;

                    case UnitPos.Center:
                        center = cell;
                        break;

                    case UnitPos.Right:
                        right = cell;
                        break;
                }
            }

            if (provoker != null)
            {
                return provoker;
            }

            switch (unit.Cell.Position)
            {
                default:
                    throw new ArgumentException(string.Format("Case for {0} not implemented", unit.Cell.Position));

                case UnitPos.Left:
                    return left != null ? left : (center != null ? center : (right != null ? right : unit.Cell));

                case UnitPos.Center:
                    return center != null ? center : (left != null ? left : (right != null ? right : unit.Cell));

                case UnitPos.Right:
                    return right != null ? right : (center != null ? center : (left != null ? left : unit.Cell));
            }
        }

        public static bool IsCellNotEmpty(ICell cell)
        {
            return cell.IsEmpty == false;
        }

        /// <summary>
        /// Short-circuit evaluation keeps cell.Unit from being read for empty cells.
        /// </summary>
        public static bool IsCellNotEmptyAndUnitNotDead(ICell cell)
        {
            return cell.IsEmpty == false && cell.Unit.IsDead == false;
        }
    }
}
