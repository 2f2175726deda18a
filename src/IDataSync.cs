/// <summary>
/// Sync contract around a working copy of T with lock and checkpoint state.
/// </summary>
public interface IDataSync<T>
{
    T WorkingCopy { get; }
    bool HasWorkingCopy { get; }

    /// <summary>
    /// While this is true, Unlock must be called before working on the data again.
    /// </summary>
    bool IsLock { get; }

    void Unlock();

    void Update();

    void Commit();

    /// <summary>
    /// Создает контрольную точку. Под контрольной точкой понимается запись текущих данных.
    /// </summary>
    /// <returns>
    /// True, если сохраняение не вызвало ошибок и запись данных прошла корректно. False в противном случае.
    /// </returns>
    bool CreateCheckpoint();

    string FullDataPath { get; }

    /// <summary>
    /// Reset behaviour depends on the DataSync.ResetMode value passed in.
    /// </summary>
    void Reset(DataSync.ResetMode mode);
}
