/*
 * Describes a text entry that has a key and can copy its value into another value.
 */
namespace Veltelix.Common
{
    public interface ITextData<TKey, TValue>
    {
        TKey Key { get; }

        void CopyValueTo(TValue other);
    }
}
