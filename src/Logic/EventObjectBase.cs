/*
 * Base for events sent through EventSystem. isHandled starts false and setHandled raises it once;
 * subclasses may override isValid so that dispatch rejects them.
 */
using UnityEngine;

namespace Logic
{
#region Event Declaration

public abstract class EventObjectBase
{
    public EventObjectBase()
    {
        isHandled = false;
    }
	
    public bool isHandled   { get; private set; }
    public virtual bool isValid     { get { return true; } }

    public void setHandled()
    {
        isHandled = true;
    }
}

#endregion


}
