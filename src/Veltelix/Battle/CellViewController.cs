/*
 * Gives a battlefield cell its scene object. The constructor instantiates the ArenaCell prefab at
 * the cell's WorldPos slot. The ArenaCell's mouse events are raised again with the logical ICell,
 * so listeners work with cells rather than scene objects. Highlight and mouse-over state are read
 * from or written to that object, and Dispose destroys it.
 */
using System;

using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Battle
{
    public class CellViewController : ICellView
    {
        public event Action<ICell> MouseDownEvent;
        public event Action<ICell> MouseUpEvent;
        public event Action<ICell> MouseEnterEvent;
        public event Action<ICell> MouseExitEvent;

        public bool IsMouseOver { get { return m_cellBehaviour.IsMouseOver; } }

        public bool Highlight
        {
            get { return m_cellBehaviour.Highlight; }
            set { m_cellBehaviour.Highlight = value; }
        }

        public CellViewController(ICell cell)
        {
            m_cell = cell;
            CreateGameObject();
        }

        public Vector3 WorldPosition
        {
            get
            {
                int x = (int)m_cell.Position;
                int y = (m_cell.Side == UnitSide.Agressor) ? 1 : 0;
                // Uses the same row and column scheme as unit placement, so a cell and its unit
                // share one world position.
                return BattlefieldView.WorldPos[y, x];
            }
        }

        private void CreateGameObject()
        {
            // Prevents a second scene object from being created for the same cell.
            if (m_cellBehaviour != null) return;

            m_cellBehaviour = UnityEngine.Object.Instantiate(BattleSettings.ArenaCellPrefab) as ArenaCell;
            m_cellBehaviour.transform.position = WorldPosition;
            // The name combines side and position, e.g. "cell_Agressor_Left".
            m_cellBehaviour.name = string.Format("cell_{0}_{1}", m_cell.Side, m_cell.Position);

            m_cellBehaviour.MouseDownEvent += OnMouseDown;
            m_cellBehaviour.MouseUpEvent += OnMouseUp;
            m_cellBehaviour.MouseEnterEvent += OnMouseEnter;
            m_cellBehaviour.MouseExitEvent += OnMouseExit;
        }

        private void OnMouseDown(ArenaCell arenaCell)
        {
            // Events with no subscriber are dropped; the ArenaCell argument is replaced by the
            // logical cell.
            if (MouseDownEvent != null) MouseDownEvent(m_cell);
        }

        private void OnMouseUp(ArenaCell arenaCell)
        {
            if (MouseUpEvent != null) MouseUpEvent(m_cell);
        }

        private void OnMouseEnter(ArenaCell arenaCell)
        {
            if (MouseEnterEvent != null) MouseEnterEvent(m_cell);
        }

        private void OnMouseExit(ArenaCell arenaCell)
        {
            if (MouseExitEvent != null) MouseExitEvent(m_cell);
        }

        public void Dispose()
        {
            if (m_cellBehaviour != null && m_cellBehaviour.gameObject != null)
            {
                // Only the scene object is destroyed. After this, m_cell is also cleared, so the
                // controller cannot be used again.
                UnityEngine.Object.Destroy(m_cellBehaviour.gameObject);
                m_cellBehaviour = null;
            }

            m_cell = null;
        }

        private ArenaCell m_cellBehaviour;
        private ICell m_cell;
    }
}
