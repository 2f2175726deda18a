/*
 * Base class for string attributes addressed by name or index, whose default methods all report
 * failure: false, null, -1 or 0. The name-based overloads map the name to an index with
 * GetAttributeIndex and forward to the index-based overload. A subclass therefore gets working
 * name access by overriding only the index methods.
 */
namespace Common
{

public class IAttributes
{
    public IAttributes() { }

    public virtual bool SetAttribute(int _index, string _value)
    {
        return false;
    }

    public virtual bool SetAttribute(string _name, string _value)
    {
        // A null value is rejected before the name lookup; the name-based getter has no such
        // check.
        if (_value == null)
        {
            return false;
        }
        int attributeIndex = GetAttributeIndex(_name);
        if (attributeIndex < 0)
        {
            return false;
        }
        return SetAttribute(attributeIndex, _value);
    }

    public virtual bool GetAttribute(int _index, ref string _value)
    {
        return false;
    }

    public virtual bool GetAttribute(string _name, ref string _value)
    {
        int attributeIndex = GetAttributeIndex(_name);
        if (attributeIndex < 0)
        {
            return false;
        }
        return GetAttribute(attributeIndex, ref _value);
    }

    public virtual string GetAttribute(int _index)
    {
        return null;
    }

    public virtual string GetAttributeName(int _index)
    {
        return null;
    }

    public virtual int GetAttributeIndex(string _name)
    {
        return -1;
    }

    public virtual bool IsDefaultAttribute(int _index)
    {
        return false;
    }

    public virtual int GetAttrubuteCount()
    {
        return 0;
    }
}

}
