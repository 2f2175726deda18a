/*
 * Adds a settable device ID to versioned data.
 */
namespace SharedTypes
{
    public interface IDataSyncData : IVersioned
    {
        string DeviceId { get; set; }
    }
}
