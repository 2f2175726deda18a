/// <summary>
/// Contract for a parameter that validates itself and counts its errors until they are reset.
/// </summary>
public interface IGameParam
{
	void tryValidate();

	int errorCount { get; }

	void resetErrorCount();
}
