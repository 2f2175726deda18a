namespace Logic
{
    /// <summary>
    /// Implicit values follow Undefined 0, so Battle_New is 6.
    /// </summary>
    public enum SceneMode
    {
        Undefined = 0, //  с этим значением для инициализации сигналы извне больше не вызываются
        Lobby,
        Adventure,
        PreloadScene,
        Battle,
        MgFxDemoScene,
        Battle_New
    }
}
