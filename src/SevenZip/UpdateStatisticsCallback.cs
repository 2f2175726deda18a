/*
 * Declares the parameterless callback that ICoder.Code takes for statistics updates.
 */
namespace SevenZip
{
    public delegate void UpdateStatisticsCallback();
}
