/// <summary>
/// Read-only delay, lifetime and destruction settings exposed by an effect.
/// </summary>
public interface IEffectSettings
{
    float StartDelay { get; }

    bool ExplicitLifeTime { get; }

    float LifeTime { get; }

    bool WaitParticlesEnd { get; }

    bool AlwaysDestroy { get; }
}
