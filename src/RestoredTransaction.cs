/// <summary>
/// Holds one restored purchase: its shop id, store type and receipt JSON.
/// </summary>
public class RestoredTransaction
{
	public string shopId;

	public SharedTypes.AppStoreType type;

	public string JSONReceipt;
}
