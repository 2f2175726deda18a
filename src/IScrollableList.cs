/// <summary>
/// What a recycling scroll list offers whatever its data and row types.
/// </summary>
public interface IScrollableList
{
	bool hasData { get; }

	void clearData();

	void updateList(float defaultDragAmount = 0f, bool checkRemoved = false);
}
