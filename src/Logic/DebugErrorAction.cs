/*
 * Action that logs its message through Debug.LogError when processed; Spark tag 100 keeps the
 * message in the wrapper's bytes.
 */
using UnityEngine;

namespace Logic
{
    [System.Serializable]
    public class DebugErrorAction : ActionBase
    {

        public override void process()
        {
            Debug.LogError(m_message);
        }

        [Spark.Member(100)]
        [SerializeField]
        private string m_message = string.Empty;
    }
}
