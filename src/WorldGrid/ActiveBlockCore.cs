/*
 * Keeps a queue of grid items (ActiveBlock) and its scene-side view (ActiveBlockMono) in step, and
 * turns player input into placement events on m_events. A left click on an available cell rotates
 * the current block to the rotation AvailablePosInfo gives for that cell, shows a phantom and
 * starts a countdown. Update then places the block when the countdown ends. A finished drag places
 * the block at once through OnActiveBlockDragEnd. Rotation is tracked in m_currentRotation and
 * undone by ResetRotation before a new one is applied. Joker mode swaps the current item for a
 * JokerBlock and later puts the saved item back.
 */
using System;
using UnityEngine;
using SharedTypes;
using WorldGridLogic;
using WorldGridMono;
using WorldGridSharedTypes;

namespace WorldGrid
{
    public class ActiveBlockCore
    {
        /// <summary>
        /// Outgoing events: value changes, visibility changes, phantom visibility and placement
        /// requests.
        /// </summary>
        private readonly EventSystem m_events = new EventSystem();
        /// <summary>
        /// Logical queue whose Value is the item being placed; ReplaceFirst swaps that item in
        /// place.
        /// </summary>
        private ActiveBlock m_activeBlock = new ActiveBlock(100);
        private ActiveBlockMono m_monoActiveBlock = new ActiveBlockMono();
        private AvailablePosInfo m_availablePosInfo = new AvailablePosInfo();
        /// <summary>
        /// Cell chosen by a click. While it has a value, Update counts m_autoPlaceDelay down to
        /// zero and then places the block there.
        /// </summary>
        private GridItemPos? m_currentPosition;
        /// <summary>
        /// Rotation currently applied to the block relative to its unrotated shape; ResetRotation
        /// applies the inverse.
        /// </summary>
        private BlockRotationType m_currentRotation;
        /// <summary>
        /// Seconds left before the pending phantom is placed; Update lowers it by Time.deltaTime
        /// each frame.
        /// </summary>
        private float m_autoPlaceDelay;
        /// <summary>
        /// Item displaced by a JokerBlock. Setting CurrMode back to Normal restores it; Next, Clear
        /// and ClearExceptFirst drop it without restoring it.
        /// </summary>
        private IGridItem m_blockBeforeJoker;
        private Mode m_mode;

        public enum Mode
        {
            Normal,
            Joker
        }

        public ActiveBlockCore()
        {
            // Queue changes are routed through OnActiveBlockChange, which updates the view and
            // then re-raises the event.
            m_activeBlock.EventSystem.SetListener(GameEventType.ACTIVE_BLOCK_CHANGE_VALUE, OnActiveBlockChange);
            m_monoActiveBlock.EventSystem.SetListener(
                GameEventType.ACTIVE_BLOCK_PLACE_ON_GRID, OnActiveBlockDragEnd);
            m_monoActiveBlock.EventSystem.SetListener(
                GameEventType.ACTIVE_BLOCK_PHANTOM_VISIBLE, OnActiveBlockPhantomVisible);
            // The view checks cells against the same available set used by clicks and drag ends.
            m_monoActiveBlock.IsPosAvailable = IsPosAvailable;
        }

        public IEventSystem EventSystem { get { return m_events; } }
        public IGridItem Value { get { return m_activeBlock.Value; } }
        public int Count { get { return m_activeBlock.Count; } }
        public bool IsDragged { get { return m_monoActiveBlock.IsDragged; } }
        public bool Visible
        {
            get { return m_monoActiveBlock.Visible; }
            set
            {
                // Remembering the old value means the visibility event fires only on a real
                // change, so setting the same value again raises nothing.
                bool tmp = m_monoActiveBlock.Visible;
                m_monoActiveBlock.Visible = value;
                if (tmp != m_monoActiveBlock.Visible)
                    m_events.Invoke(GameEventType.ACTIVE_BLOCK_CHANGE_VISIBLE);
            }
        }

        public bool Enabled
        {
            get { return m_monoActiveBlock.Enabled; }
            set { m_monoActiveBlock.Enabled = value; }
        }

        private bool IsWorldBlock { get { return m_activeBlock.Value.ItemType == GridItemType.WORLD_BLOCK; } }

        public Mode CurrMode
        {
            get { return m_mode; }
            set
            {
                // m_mode changes only if the switch does not return early. Asking for Joker with
                // an empty queue, or when a joker is already first, leaves the mode unchanged.
                if (m_mode != value)
                {
                    switch (value)
                    {
                        case Mode.Joker:
                            if (!m_activeBlock.HasValue || m_activeBlock.Value.ItemType == GridItemType.JOKER_BLOCK)
                                return;
                            // Saved before ReplaceFirst overwrites it, so Normal can put it back.
                            m_blockBeforeJoker = m_activeBlock.Value;
                            m_activeBlock.ReplaceFirst(new JokerBlock());
                            break;
                        case Mode.Normal:
                            // Restores only when a joker is still first; otherwise the mode stays
                            // Joker.
                            if (!m_activeBlock.HasValue || m_activeBlock.Value.ItemType != GridItemType.JOKER_BLOCK)
                                return;
                            m_activeBlock.ReplaceFirst(m_blockBeforeJoker);
                            m_blockBeforeJoker = null;
                            break;
                        default:
                            break;
                    }
                    m_mode = value;
                }

            }
        }

        /// <summary>
        /// Prefers the first available cell that is one step from closing a zone. Otherwise it
        /// picks a cell by random ordinal: with 5 positions, a draw of 3 selects the fourth one the
        /// enumeration yields.
        /// </summary>
        public void PlaceRandomBlock()
        {
            foreach(var pos in m_availablePosInfo.Positions)
            {
                if(m_availablePosInfo.IsOneStepToCloseZone(pos))
                {
                    // Undoing the previous rotation first keeps rotations from stacking on the
                    // block.
                    ResetRotation();
                    var rotation = m_availablePosInfo.GetRotation(pos);
                    Rotate(rotation);
                    // The false flag marks a non-drag placement; OnActiveBlockDragEnd passes true.
                    m_events.Invoke(new ActiveBlockPlaceOnGridEvent(pos.X, pos.Y, false));
                    return;
                }
            }
            var randomPositionIndex = SharedTypes.RandomStatic.Next(m_availablePosInfo.Positions.Count);
            var posIndex = 0;
            foreach (var pos in m_availablePosInfo.Positions)
            {
                if (randomPositionIndex == posIndex++)
                {
                    ResetRotation();
                    var rotation = m_availablePosInfo.GetRotation(pos);
                    Rotate(rotation);
                    m_events.Invoke(new ActiveBlockPlaceOnGridEvent(pos.X, pos.Y, false));
                    return;
                }
            }
        }

        /// <summary>
        /// Cursor input is read only while no phantom is pending, so a click cannot move a phantom
        /// before it auto-places.
        /// </summary>
        public void UpdateInput()
        {
            if (IsValid())
            {
                if (!m_currentPosition.HasValue)
                {
                    Vector3 cursorPos = GridManagerMono.GetPosUnderCursor();
                    GridItemPos gridPos = GridManagerMono.WorldPosToGridPos(cursorPos);

                    var system = EoUIRoot.get<FocusWidget>();

                    // With the bot enabled, a cell stored in the focus widget replaces the cursor
                    // cell. It is cleared after use, so each stored cell is used once.
                    if (Testing.BotControl.BotEnabled && system.isActive() && system.tempBuffer != null)
                    {
                        gridPos = (GridItemPos)system.tempBuffer;
                        system.tempBuffer = null;
                    }

                    CheckClickOnAvailablePos(gridPos);
                }
            }
            else
            {
                Debug.LogWarning("Active block not valid");
            }
        }

        public void Update()
        {
            if (m_currentPosition.HasValue)
            {
                // When the delay runs out, the view places the block, listeners get the cell, and
                // the pending position is cleared so this runs once.
                if (m_autoPlaceDelay <= 0.0f)
                {
                    m_monoActiveBlock.PlaceWorldBlock();
                    m_events.Invoke(new ActiveBlockPlaceOnGridEvent(m_currentPosition.Value.X, m_currentPosition.Value.Y, false));
                    m_currentPosition = null;
                }
                else
                    m_autoPlaceDelay -= Time.deltaTime;
            }
            m_monoActiveBlock.Update();
        }

        /// <summary>
        /// Sends the item to a handler by item type. Item types other than world and joker blocks
        /// are rejected with an error log and never reach the queue.
        /// </summary>
        public bool Add(QueueAddType addAt, IGridItem block)
        {
            if (block == null)
            {
                return false;
            }

            bool isValid = false;
            switch (block.ItemType)
            {
                case GridItemType.WORLD_BLOCK:
                    isValid = AddWorldBlock(addAt, (WorldBlock)block);
                    break;

                case GridItemType.JOKER_BLOCK:
                    isValid = AddJokerBlock(addAt, (JokerBlock)block);
                    break;

                default:
                    Debug.LogError(string.Format("Case for {0} not implemented", block.ItemType));
                    return false;
            }

            if (!isValid)
                Debug.LogWarning("Add active world block failed");

            return isValid;
        }

        /// <summary>
        /// Drops any pending phantom before the positions it was chosen from are replaced.
        /// </summary>
        public void SetAvailablePositions(AvailablePosInfo positions)
        {
            ResetCurrentPosition();
            m_availablePosInfo = positions;
            m_currentRotation = BlockRotationType.NONE;
        }

        public void Next(bool isRepick, bool switchToNormal = false)
        {
            // Advances the queue. Leaving Joker mode here only forgets the saved item, because the
            // joker has already left the front.
            m_activeBlock.Next(isRepick);
            if (m_mode == Mode.Joker)
            {
                m_mode = Mode.Normal;
                m_blockBeforeJoker = null;
            }
        }

        public void Clear()
        {
            // Mode is reset directly, not through CurrMode, so no saved item is restored.
            m_mode = Mode.Normal;
            m_activeBlock.Clear();
        }

        public void ClearExceptFirst()
        {
            m_mode = Mode.Normal;
            m_activeBlock.ClearExceptFirst();
        }

        public void OnShutdown()
        {
            m_currentRotation = BlockRotationType.NONE;
            // The phantom is hidden only if one is pending.
            if (m_currentPosition.HasValue)
            {
                m_monoActiveBlock.HideWorldBlock();
                m_currentPosition = null;
            }
            m_monoActiveBlock.OnShutdown();
        }

        private void Rotate90(bool clockwise)
        {
            // A clockwise quarter turn is 90 degrees and an anticlockwise one is 270;
            // ResetRotation uses each one to cancel the other.
            BlockRotationType rotation = clockwise ? BlockRotationType.DEGREES_90 : BlockRotationType.DEGREES_270;
            Rotate(rotation);
        }

        private void Rotate180()
        {
            Rotate(BlockRotationType.DEGREES_180);
        }

        /// <summary>
        /// Does nothing unless both sides hold a value and the item is a world block. A block with
        /// any active quadrant throws. The logical block rotates only if the view accepted the
        /// rotation, which keeps the two in step.
        /// </summary>
        private void Rotate(BlockRotationType rotation)
        {
            if(IsValid() && IsWorldBlock)
            {
                WorldBlock activeBlock = (WorldBlock)m_activeBlock.Value;
                if (activeBlock.p00.IsActive || activeBlock.p01.IsActive || activeBlock.p10.IsActive || activeBlock.p11.IsActive)
                    throw new ArgumentException();

                if (m_monoActiveBlock.Rotate(rotation))
                    activeBlock.Rotate(rotation);
            }
        }

        private void CheckClickOnAvailablePos(GridItemPos clickPos)
        {
            bool isAvailablePosition = m_availablePosInfo.Positions.Contains(clickPos);
            // Acts only on a left-button release while the camera is still, the block is visible
            // and enabled, and the view is in its NORMAL state.
            if (Input.GetMouseButtonUp(0) && !MetagameGui.MainCamera.IsMoving() && Visible && Enabled && m_monoActiveBlock.State == ActiveBlockMono.LogicState.NORMAL)
            {
                // A click on an available cell while not dragging sets a phantom. Any other
                // qualifying click, including one on an unavailable cell, clears the pending
                // phantom.
                if (!IsDragged && isAvailablePosition)
                {
                    bool isOneStep = m_availablePosInfo.IsOneStepToCloseZone(clickPos);
                    // The lifted nullable comparison is true when nothing is pending, so only a
                    // repeat click on the pending cell is ignored.
                    if (m_currentPosition != clickPos || !m_currentPosition.HasValue)
                    {
                        ResetRotation();
                        m_currentRotation = m_availablePosInfo.GetRotation(clickPos);

                        Rotate(m_currentRotation);

                        // With a full unit collection the block is still rotated, but no phantom
                        // or countdown is started.
                        if (UserData.UnitCollection.IsFull)
                        {
                            MetagameGui.onUnitMaxReached();
                        }
                        else
                        {
                            m_currentPosition = clickPos;
                            m_monoActiveBlock.SetStaticPhantom(clickPos, isOneStep);

                            GameCore.Session.globalEventSystem.dispatch(
                                new Ether.Events.PhantomPlacedEventData(), false);

                            // The countdown length comes from the game effect parameters.
                            m_autoPlaceDelay = GameParamStorage.mgEffectsParam.blockPhantomDelay;
                        }
                    }
                }
                else
                {
                    m_currentPosition = null;
                    m_monoActiveBlock.HideWorldBlock();
                }
            }
        }

        private void ResetCurrentPosition()
        {
            m_currentPosition = null;
            m_monoActiveBlock.HideWorldBlock();
        }

        private bool AddWorldBlock(QueueAddType addAt, WorldBlock worldBlock)
        {
            // World blocks are queued only when non-null and IsFull; otherwise Add reports
            // failure.
            return worldBlock != null && worldBlock.IsFull && m_activeBlock.Add(addAt, worldBlock);
        }

        private bool AddJokerBlock(QueueAddType addAt, JokerBlock jokerBlock)
        {
            return m_activeBlock.Add(addAt, jokerBlock);
        }

        private bool AddEncounter(QueueAddType addAt, Encounter encounter)
        {
            return m_activeBlock.Add(addAt, encounter);
        }

        private bool UpdateGameObject(IGridItem gridItem, bool isRepick)
        {
            // A null item, such as from an empty queue, leaves the view unchanged and reports
            // failure.
            if (gridItem == null)
            {
                Debug.LogWarning("Update active block failed");
                return false;
            }
            m_monoActiveBlock.SetBlock(gridItem, isRepick);
            return true;
        }

        public void ResetRotation()
        {
            if(m_currentRotation != BlockRotationType.NONE)
            {
                // Each case applies the inverse: 90 is undone by 270, 180 by 180, and 270 by 90.
                // Any other value throws.
                switch (m_currentRotation)
                {
                    case BlockRotationType.DEGREES_90:
                        Rotate90(false);
                        break;
                    case BlockRotationType.DEGREES_180:
                        Rotate180();
                        break;
                    case BlockRotationType.DEGREES_270:
                        Rotate90(true);
                        break;
                    default:
                        throw new ArgumentException(m_currentRotation.ToString());
                }
                m_currentRotation = BlockRotationType.NONE;
            }
        }

        private bool IsValid()
        {
            // If either side lacks a value, the queue's current item is pushed to the view once
            // and both sides are checked again.
            if (m_monoActiveBlock.HasValue && m_activeBlock.HasValue)
                return true;

            UpdateGameObject(m_activeBlock.Value, false);
            if (!m_monoActiveBlock.HasValue || !m_activeBlock.HasValue)
                return false;

            return true;
        }

        private bool IsPosAvailable(GridItemPos gridPos)
        {
            // With no position info, every cell counts as unavailable.
            if (m_availablePosInfo == null)
                return false;

            var isAvailable = m_availablePosInfo.Positions.Contains(gridPos);
            if (isAvailable)
                return true;
            return false;
        }

        private void OnActiveBlockChange(EventBase evt)
        {
            IGridItem activeBlock = m_activeBlock.Value;
            // The "flag" parameter carries the repick flag that was passed to the queue.
            bool isRepick = evt.Get<bool>("flag");

            // A world block becoming current must have no active quadrants, the same rule Rotate
            // enforces.
            if(activeBlock.ItemType == GridItemType.WORLD_BLOCK)
            {
                var worldBlock = (WorldBlock)activeBlock;
                if (worldBlock.p00.IsActive || worldBlock.p01.IsActive || worldBlock.p10.IsActive || worldBlock.p11.IsActive)
                    throw new ArgumentException();
            }

            // A new item starts unrotated with no pending phantom.
            m_currentRotation = BlockRotationType.NONE;
            m_currentPosition = null;
            // The result is written into the incoming parameters and re-raised with them, so
            // outside listeners can see whether the view accepted the item.
            evt.Params["result"] = true;
            if (!UpdateGameObject(activeBlock, isRepick))
                evt.Params["result"] = false;

            m_events.Invoke(GameEventType.ACTIVE_BLOCK_CHANGE_VALUE, evt.Params);
        }

        private void OnActiveBlockDragEnd(EventBase evt)
        {
            int x = evt.Get<int>("x");
            int y = evt.Get<int>("y");
            var gridPos = new GridItemPos(x, y);
            // A drag ending on an unavailable cell is ignored and nothing is placed.
            if (IsPosAvailable(gridPos))
            {
                m_currentRotation = BlockRotationType.NONE;
                m_currentPosition = null;
                m_monoActiveBlock.PlaceWorldBlock();
                m_events.Invoke(new ActiveBlockPlaceOnGridEvent(x, y, true));
            }
        }

        private void OnActiveBlockPhantomVisible(EventBase evt)
        {
            // Passed through unchanged, with the same type and parameters.
            m_events.Invoke(evt.Type, evt.Params);
        }
    }
}
