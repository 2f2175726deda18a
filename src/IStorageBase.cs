/// <summary>
/// Minimal view of a storage: its item count and the StorageType it holds.
/// </summary>
public interface IStorageBase
{
    int Count { get; }

    StorageType StorageType { get; }
}
