/*
 * Draws an immediate-mode drop-down. While closed it is a label, and a mouse-up inside it opens
 * it. While open it shows the entries as a one-column selection grid, optionally inside a vertical
 * scroll view, and a later mouse-up inside the list area writes the chosen index back through the
 * ref argument and closes it. The open flag and scroll offset are instance state, so each
 * drop-down needs its own instance, and Draw must run on every GUI pass.
 */
using UnityEngine;


namespace Gui
{
    public class PopupList{
        private bool m_isOpen;
        private Vector2 m_scrollPos = Vector2.zero;

        public PopupList() { }

        /// <summary>
        /// Hint for GetControlID; all PopupList instances share it, so their control ids differ
        /// only by call order within a GUI pass.
        /// </summary>
        static int popupListHash = "Gui.PopupList".GetHashCode();

        public bool IsOpen()
        {
            return m_isOpen;
        }

        public void Draw(Rect position, ref int listEntry, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle, bool scrollList)
        {
            // The string casts look up the "button" and "box" styles in the current GUI skin.
            Draw(position, ref listEntry, buttonContent, listContent, (GUIStyle)"button", (GUIStyle)"box", listStyle, scrollList);
        }

        public void Draw(Rect position, ref int listEntry, GUIContent buttonContent, GUIContent[] listContent, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle, bool scrollList)
        {            
            int controlID = GUIUtility.GetControlID(popupListHash, FocusType.Passive);
            
            // Only a mouse-up inside the closed control opens it. Use() then consumes the event,
            // so Event.current.type becomes Used for the rest of this call.
            switch (Event.current.GetTypeForControl(controlID))
            {
                case EventType.MouseUp:
                    if (position.Contains(Event.current.mousePosition) && m_isOpen == false)
                    {
                        GUIUtility.hotControl = controlID;
                        m_isOpen = true;
                        Event.current.Use();
                    }
                    break;
            }
            
            if (!m_isOpen)
            {
                GUI.Label(position, buttonContent, buttonStyle);
            }
            
            if (m_isOpen)
            {
                // Height is one entry's height at width 1, times 2, times the entry count; for
                // example, 20 px entries with 5 entries give 200 px. Reading listContent[0] means
                // the list needs at least one entry.
                Rect listRect = new Rect(position.x, position.y, position.width, listStyle.CalcHeight(listContent[0], 1.0f) * 2.0f * listContent.Length);
                int selectedEntry = listEntry;
                // The type is captured before SelectionGrid runs. On the opening click it is
                // already Used, so that same click cannot also select an entry and close the list.
                EventType eventType = Event.current.type;

                if (scrollList == true)
                {
                    // The viewport is 20 px wider than the list, with the vertical bar forced on
                    // by the last argument, and it stops 100 px above the screen bottom. The
                    // content rect uses local coordinates, so the box and grid below are drawn at
                    // (0,0).
                    m_scrollPos = GUI.BeginScrollView(new Rect(listRect.x, listRect.y, listRect.width + 20, Screen.height - listRect.y - 100), m_scrollPos, new Rect(0, 0, listRect.width, listRect.height), false, true);
                    GUI.Box(new Rect(0, 0, listRect.width, listRect.height), string.Empty, boxStyle);
                    selectedEntry = GUI.SelectionGrid(new Rect(0, 0, listRect.width, listRect.height), selectedEntry, listContent, 1, listStyle);
                    GUI.EndScrollView();
                }
                else
                {
                    selectedEntry = GUI.SelectionGrid(new Rect(position.x, position.y, listRect.width, listRect.height), selectedEntry, listContent, 1, listStyle);
                }

                // listRect is in screen space at the button's position and ignores the scroll
                // offset. A release outside it leaves the list open with listEntry unchanged.
                if (eventType == EventType.MouseUp && GUIUtility.hotControl != controlID)
                {
                    if (listRect.Contains(Event.current.mousePosition))
                    {
                        GUIUtility.hotControl = controlID;
                        m_isOpen = false;
                        listEntry = selectedEntry;
                    }
                }
            }
        }
    }
}
