/*
 * Continues ResourceAttribute numbering for sounds: begin and volume both equal
 * ResourceAttribute.end, which is 2, and end is 3.
 */
namespace Gui
{
    public enum SoundResourceAttribute
    {
        begin = (int)ResourceAttribute.end,
        volume = (int)ResourceAttribute.end, // float
        end = (int)ResourceAttribute.end + 1,
    }
}
