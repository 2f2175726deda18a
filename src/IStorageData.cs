/// <summary>
/// Id plus display name for stored data.
/// </summary>
public interface IStorageData
{
	/// <summary>
	/// Get Id.
	/// </summary>
	int Id { get; }

	/// <summary>
	/// Get display name.
	/// </summary>
	string Name { get; }
}
