/// <summary>
/// Define how to compute root motion.
/// </summary>
public enum RootMotionComputationMode
{
    /// <summary>
    /// Z translation compute
    /// </summary>
    ZTranslation,

    /// <summary>
    /// XZ translation compute
    /// </summary>
    XZTranslation,

    /// <summary>
    /// XZ translation and Y-axis rotation compute
    /// </summary>
    TranslationAndRotation
}
