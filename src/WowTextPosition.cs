/*
 * Shifts a text transform and its top and bottom border transforms to fit a given line count.
 * Awake records each assigned transform's starting local position, and every later placement is
 * computed from those saved defaults, so repeated calls never accumulate. Unassigned transforms
 * are skipped throughout.
 */
using UnityEngine;

public class WowTextPosition : MonoBehaviour {
   [SerializeField] private Transform m_text = null;
   [SerializeField] private Transform m_topBorder = null;
   [SerializeField] private Transform m_bottomBorder = null;
   [SerializeField] private float m_offsetPerLine = 45f;

   private Vector3 m_defaultTextPosition = Vector3.zero;
   private Vector3 m_defaultTopPosition = Vector3.zero;
   private Vector3 m_defaultBottomPosition = Vector3.zero;

   /// <summary>
   /// The defaults must be captured here, before any positioning call, because the later methods
   /// read only these saved values.
   /// </summary>
   void Awake() {
      if (null != m_text) {
         m_defaultTextPosition = m_text.localPosition;
      }
      if (null != m_topBorder) {
         m_defaultTopPosition = m_topBorder.localPosition;
      }
      if (null != m_bottomBorder) {
         m_defaultBottomPosition = m_bottomBorder.localPosition;
      }
   }

   public void SetDefaultPosition() {
      SetTextPosition(m_defaultTextPosition);
      SetTopPosition(m_defaultTopPosition);
      SetBottomPosition(m_defaultBottomPosition);
   }

   public void SetPosition(int linesCount) {
      // For example, with the default 45 per line and three lines, the text and top border rise by
      // 90 while the bottom border drops by 90. One line gives the defaults, and zero lines shifts
      // them the opposite way.
      Vector3 textOffset = Vector3.up * (m_offsetPerLine * (linesCount - 1));
      Vector3 borderOffset = Vector3.up * (m_offsetPerLine * (linesCount - 1));
      SetTextPosition(m_defaultTextPosition + textOffset);
      SetTopPosition(m_defaultTopPosition + borderOffset);
      SetBottomPosition(m_defaultBottomPosition - borderOffset);
   }

   private void SetTextPosition(Vector3 position) {
      if (null != m_text) {
         m_text.localPosition = position;
      }
   }

   private void SetTopPosition(Vector3 position) {
      if (null != m_topBorder) {
         m_topBorder.localPosition = position;
      }
   }

   private void SetBottomPosition(Vector3 position) {
      if (null != m_bottomBorder) {
         m_bottomBorder.localPosition = position;
      }
   }
}
