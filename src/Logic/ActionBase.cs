/*
 * Base for completion actions; process does nothing unless a subclass overrides it.
 */
using UnityEngine;

namespace Logic
{
    [System.Serializable]
    public class ActionBase
    {
        public virtual void process() { }
        
    }
}
