/*
 * Stores one action as a type tag plus a Spark-serialized byte array, so actions of different
 * classes can sit in one serializable list. Reading Action rebuilds a concrete object from the
 * bytes through the TClass chosen by the tag. Writing Action serializes the given object back into
 * the bytes.
 */
using UnityEngine;
using Logic;
using System;

namespace Logic
{ 
    [System.Serializable]
    public class ActionWrapper
    {
        [SerializeField]
        [Spark.Member(1)]
        private ActionType m_type;
        [Spark.Member(2)]
        [SerializeField]
        private byte[] m_serialized;

        private IClass GetGenericWrapper()
        {
            switch (m_type)
            {                
                case ActionType.debug_error:
                    return new TClass<DebugErrorAction>();
            }
            // For an unlisted type this returns null, so reading or writing Action with an unlisted type
            // other than invalid throws NullReferenceException.
            return null;
        }
        public ActionType Type
        {
            get { return m_type; }
            private set { m_type = value; }
        }
        public ActionBase Action
        {
            // Each read returns a new deserialized object, so changes to it are kept only if it is
            // assigned back. An invalid tag or missing bytes give null.
            get { return m_type == ActionType.invalid || m_serialized == null ? null : GetGenericWrapper().Deserialize(m_serialized) as ActionBase; }
            set { if (m_type != ActionType.invalid) { m_serialized = GetGenericWrapper().Serialize(value); } }
        }

        /// <summary>
        /// Copies the tag and clones the byte array, so the copy and the source never share a
        /// buffer and later writes to one do not show in the other.
        /// </summary>
        public ActionWrapper GetCopy()
        {
            ActionWrapper copy = new ActionWrapper();
            copy.m_type = Type;
            if (m_serialized == null)
            {
                copy.m_serialized = null;
            }
            else
            {
                copy.m_serialized = new byte[this.m_serialized.Length];
                System.Array.Copy(this.m_serialized, copy.m_serialized, this.m_serialized.Length);
            }
            return copy;
        }
    }
}
