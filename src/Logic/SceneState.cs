namespace Logic
{
    /// <summary>
    /// Implicit values: Failed 1, Loading 2, Locked 3, Normal 4.
    /// </summary>
    public enum SceneState
    {
        Undefined = 0,
        Failed, /// неверные данные для активизации
        Loading, /// сцена сейчас загружается
        Locked, /// сцена НЕ загружена и приложение находится в ожидании

        Normal /// сцена загружена и приложение готово к работе
    }
}
