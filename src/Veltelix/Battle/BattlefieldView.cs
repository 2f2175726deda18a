/*
 * Creates, moves and removes the scene objects of units held in BattlefieldLogic cells. Unit
 * objects come from the character pool, or are loaded and instantiated, at the fixed WorldPos and
 * WorldRot slots. These slots are indexed by row (1 for Agressor, 0 otherwise) and by column (the
 * UnitPos value). Swaps hide health bars and play swap effects whose completion callbacks restore
 * the bars and the unit's facing. The logical positions and look-at targets are updated right
 * after the effects are started. Removal either disposes units directly, or plays a disappear
 * effect and reports through callbacks; DisappearAndDisposeUnit marks that such a removal is under
 * way.
 */
using System;
using System.Collections.ObjectModel;

using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;

namespace Veltelix.Battle
{
    public class BattlefieldView : IBattlefieldView
    {
        public BattlefieldView(BattlefieldLogic battlefield)
        {
            m_battlefield = battlefield;
        }

        /// <summary>
        /// Set true when a predicate-based disappear starts and reset only when afterUnitsDispose
        /// is invoked, so it stays true if that callback is null.
        /// </summary>
        public bool DisappearAndDisposeUnit { get; private set; }

        // ---------------------------------------------------------------

        public bool OnAddUnit(IUnit unit)
        {
            Unit u = unit as Unit;
            int x = (int)u.Position;
            // Example: an Agressor unit in column 2 is placed at WorldPos[1, 2], which is (-9, 0,
            // -10), with rotation WorldRot[1, 2].
            int y = (u.Side == UnitSide.Agressor) ? 1 : 0;
            GameObject go = Instantiate(x, y, u.UnitData.Prefab);
            // On failure the unit gets no GameObject and the caller receives false.
            if (go == null) return false;

            u.GameObject = go;
            return true;
        }

        // ---------------------------------------------------------------

        public void OnChangeUnitPosition(ICell currentCell, ICell newCell)
        {
            // Captured before any move, so that an occupant without a swap effect can be put at
            // the mover's old slot.
            Vector3 ccp = currentCell.View.WorldPosition;

            Unit unit = currentCell.Unit as Unit;
            Unit secondUnit = newCell.Unit as Unit;

            // The bar's visibility is remembered so it is shown again after the move only if it
            // was visible before.
            bool unitVisibleHealthBar = unit.HealthBar.IsVisible;
            unit.HealthBar.Hide();

            // аниматор свапа
            var swapAnimator = unit.Behaviour.SwapEffect;
            if (swapAnimator != null)
            {
                // Line mode is used when moving into an empty cell or onto a dead unit, and Front
                // mode when swapping with a living one.
                SwapEffect.Mode animMode = (newCell.IsEmpty == true || newCell.Unit.IsDead == true) ? SwapEffect.Mode.Line : SwapEffect.Mode.Front;
                if ((unit.Position == UnitPos.Left && newCell.Position == UnitPos.Right) ||
                    (unit.Position == UnitPos.Right && newCell.Position == UnitPos.Left))
                {
                    // For a jump between Left and Right, the mode depends only on whether the
                    // mover is the last living unit of its side: Line if so, Front otherwise.
                    animMode = (m_battlefield.GetAliveUnits(unit.Side).Count == 1) ? SwapEffect.Mode.Line : SwapEffect.Mode.Front;   // for defender only!
                }

                // Placing the health bar and turning toward LookAtPosition wait for the completion
                // callback. The briefing board event fires only when the arena is not in the Run
                // state.
                swapAnimator.Play(animMode, unit.Side, unit.Position, newCell.Position,
                delegate()
                {
                    // полоска жизни ставится только после анимации свапа
                    unit.HealthBar.SetWorldPosition(unit.WorldPosition.x, unit.WorldPosition.z);
                    if (unitVisibleHealthBar == true)
                    {
                        unit.HealthBar.Show();
                    }

                    TgTween.LookAt(unit.Behaviour.transform, unit.LookAtPosition, BattleSettings.LookAtTargetTime, 0, false, BattleSettings.LookAtTargetEaseType);
                    if (global::Battle.arenaMain.ArenaState != ArenaMain.StateType.Run)
                    {
                        EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
                    }
                }
                );
            }
            else
            {
                // Without a swap effect, the unit is moved at once to the target cell's slot, and
                // no turning tween is started.
                unit.SetWorldPosition(newCell.View.WorldPosition);
                unit.HealthBar.SetWorldPosition(unit.WorldPosition.x, unit.WorldPosition.z);
                if (unitVisibleHealthBar == true)
                {
                    unit.HealthBar.Show();
                }
            }

            // аниматор свапа для второго юнита в конечной ячейке
            if (secondUnit != null && secondUnit.IsDead == false)
            {
                // A living occupant of the target cell is animated back to the mover's cell in
                // Back mode. A dead occupant gets no animation, but its logical position is still
                // swapped below.
                bool endCellHealthBarVisible = secondUnit.HealthBar.IsVisible;
                secondUnit.HealthBar.Hide();

                if (secondUnit.Behaviour.SwapEffect != null)
                {
                    secondUnit.Behaviour.SwapEffect.Play(SwapEffect.Mode.Back, secondUnit.Side, secondUnit.Position, unit.Position,
                    delegate()
                    {
                        // полоска жизни ставится только после анимации свапа
                        secondUnit.HealthBar.SetWorldPosition(secondUnit.WorldPosition.x, secondUnit.WorldPosition.z);
                        if (endCellHealthBarVisible == true)
                        {
                            secondUnit.HealthBar.Show();
                        }

                        TgTween.LookAt(secondUnit.Behaviour.transform, secondUnit.LookAtPosition, BattleSettings.LookAtTargetTime, 0, false, BattleSettings.LookAtTargetEaseType);
                        if (global::Battle.arenaMain.ArenaState != ArenaMain.StateType.Run)
                        {
                            EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
                        }
                    }
                    );
                }
                else
                {
                    secondUnit.SetWorldPosition(ccp);
                    secondUnit.HealthBar.SetWorldPosition(secondUnit.WorldPosition.x, secondUnit.WorldPosition.z);
                    if (endCellHealthBarVisible == true)
                    {
                        secondUnit.HealthBar.Show();
                    }
                }
            }

            UnitPos sourcePosition = unit.Cell.Position;
            // The logical positions change only after the animations have been started. Each
            // unit's look-at target is then recomputed from all cells.
            unit.SetPosition(newCell.Position);
            unit.UpdateLookAtPos(AbilityProcessor.GetLookAtPos(unit, m_battlefield.GetAllCells()), BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);

            if (secondUnit != null)
            {
                // This runs for dead occupants too, so they take over the mover's former cell
                // position.
                secondUnit.SetPosition(currentCell.Position);
                secondUnit.UpdateLookAtPos(AbilityProcessor.GetLookAtPos(secondUnit, m_battlefield.GetAllCells()), BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);
            }
        }

        /// <summary>
        /// Disposes and removes only the units of the given side. The cells and their views are
        /// left in place.
        /// </summary>
        public void Dispose(UnitSide side)
        {
            ReadOnlyCollection<ICell> cells = m_battlefield.GetAllCells();
            foreach (ICell cell in cells)
            {
                if (cell.IsEmpty) continue;
                if (cell.Unit.Side != side) continue;

                (cell.Unit as Unit).Dispose();
                cell.RemoveUnit();
            }
        }

        // IBattleView

        public void Dispose()
        {
            ReadOnlyCollection<ICell> cells = m_battlefield.GetAllCells();
            foreach (ICell cell in cells)
            {
                // Every cell is disposed, empty ones included, before its unit is disposed and
                // removed.
                cell.Dispose();
                if (cell.IsEmpty) continue;

                (cell.Unit as Unit).Dispose();
                cell.RemoveUnit();
            }

            // Pooled ability effects are evicted as well, when that pool exists.
            if (EtherWorldCore.AbilityEffectsPool != null) EtherWorldCore.AbilityEffectsPool.EvictLoadedObjects(true);
        }

        public void DisappearAndDispose(ICell cell,Action afterCellsDispose, Action afterUnitsDispose)
        {
            // The predicate matches only this cell, whether or not it holds a unit.
            DisappearAndDispose(c => { return c == cell; }, afterCellsDispose, afterUnitsDispose);
        }

        public void DisappearAndDispose(UnitSide side, Action afterCellsDispose, Action afterUnitsDispose)
        {
            // Only occupied cells of the given side match.
            DisappearAndDispose(c => { return !c.IsEmpty && c.Side == side; }, afterCellsDispose, afterUnitsDispose);
        }

        /// <summary>
        /// countTweensNotFinished starts at -1, meaning no cell matched, and each matching cell
        /// resets it to 0. Disappear's first callback adds one per started tween; the second
        /// subtracts one, disposes the unit and calls afterUnitsDispose once the count is back at
        /// 0.
        /// </summary>
        private void DisappearAndDispose(Predicate<ICell> predicate, Action afterCellsDispose, Action afterUnitsDispose)
        {
            DisappearAndDisposeUnit = true;
            int countTweensNotFinished = -1;
            ReadOnlyCollection<ICell> cells = m_battlefield.GetAllCells();
            foreach (ICell cell in cells)
            {
                if (predicate(cell) == false) continue;

                countTweensNotFinished = 0;
                Unit u = cell.Unit as Unit;
                // The unit leaves its cell before its disappear effect starts, so the cell already
                // reads as empty while the effect plays.
                cell.RemoveUnit();
                Action dCountTweensNotFinished = delegate()
                {
                    ++countTweensNotFinished;
                };

                u.Behaviour.Disappear(BattleSettings.RepickEffect, dCountTweensNotFinished, delegate()
                {
                    --countTweensNotFinished;
                    u.Dispose();
                    if (countTweensNotFinished == 0 && afterUnitsDispose != null)
                    {
                        afterUnitsDispose();
                        DisappearAndDisposeUnit = false;
                    }
                });
            }

            // When no cell matched, afterUnitsDispose is called at once and the flag is cleared.
            if (countTweensNotFinished == -1 && afterUnitsDispose != null)
            {
                afterUnitsDispose();
                DisappearAndDisposeUnit = false;
            }
            // afterCellsDispose runs right away, without waiting for the disappear callbacks.
            if (afterCellsDispose != null) afterCellsDispose();
        }

        // ---------------------------------------------------------------

        public static readonly Vector3[,] WorldPos = new Vector3[2, 3]
        {
                { 
                    new Vector3(9f, 0, 10f), 
                    new Vector3(12f, 0.0f, 0),
                    new Vector3(9f, 0.0f, -10f),
                },
                { new Vector3(-9f, 0, 10f), new Vector3(-12f, 0, 0), new Vector3(-9f, 0.0f, -10f) },

        };

        /// <summary>
        /// Row 0 is turned -90 degrees about Y and row 1 is turned 90 degrees. Because row 0 sits
        /// at positive x and row 1 at negative x in WorldPos, the two sides face each other across
        /// x = 0.
        /// </summary>
        public static readonly Quaternion[,] WorldRot = new Quaternion[2, 3]
        {
                { Quaternion.Euler(0,-90, 0), Quaternion.Euler(0,-90, 0),  Quaternion.Euler(0,-90,  0)},
                { Quaternion.Euler(0, 90, 0), Quaternion.Euler(0, 90, 0),  Quaternion.Euler(0, 90, 0) },
        };

        // ---------------------------------------------------------------

        private GameObject Instantiate(int x, int y, string prefab)
        {
            GameObject go = null;

            if (EtherWorldCore.CharsPool != null)
            {
                // The pool places the object directly. Without a pool, the prefab is loaded
                // through DataLoader and instantiated, and a null load is reported as a load
                // failure.
                go = EtherWorldCore.CharsPool.CreateFromPool(prefab, WorldPos[y, x], WorldRot[y, x]);
            }
            else
            {
                UnityEngine.Object o = DataLoader.LoadUnit(prefab);
                if (o == null)
                {
                    Debug.LogError(string.Format("Load prefab '{0}' failed.", prefab));
                    return null;
                }

                go = UnityEngine.Object.Instantiate(o, WorldPos[y, x], WorldRot[y, x]) as GameObject;
            }

            if (go == null)
            {
                Debug.LogError(string.Format("Instantiate unit '{0}' failed.", prefab));
                return null;
            }

            // Every created unit object is parented under the "Units" scene folder.
            go.transform.parent = SceneFolder.Get("Units");
            return go;
        }

        public void UpdateLookAtPosition(IUnit unit)
        {
            // Units that are not Unit instances are ignored.
            Unit castedUnit = unit as Unit;
            if (castedUnit != null)
            {
                castedUnit.UpdateLookAtPos(AbilityProcessor.GetLookAtPos(castedUnit, m_battlefield.GetAllCells()), BattleSettings.LookAtTargetTime, BattleSettings.LookAtTargetEaseType);
            }
        }

        /// <summary>
        /// Source of the cells and the alive-unit counts. It is set once in the constructor.
        /// </summary>
        private BattlefieldLogic m_battlefield;
    }
}
