/*
 * Describes a cell's scene object: mouse events that pass back the cell, its world position, and
 * its hover and highlight state.
 */
namespace Veltelix.BattleLogic
{
    using System;
    using UnityEngine;

    public interface ICellView
    {
        event Action<ICell> MouseDownEvent;
        event Action<ICell> MouseUpEvent;
        event Action<ICell> MouseEnterEvent;
        event Action<ICell> MouseExitEvent;

        Vector3 WorldPosition { get; }
        bool IsMouseOver { get; }

        bool Highlight { get; set; }

        void Dispose();
    }
}
