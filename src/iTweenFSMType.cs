/// <summary>
/// Eight tween kinds, where 'all' is zero and therefore the default value.
/// </summary>
public enum iTweenFSMType
{
    all,
    move,
    rotate,
    scale,
    shake,
    position,
    value,
    look
}
