/*
 * Describes data that carries an int Revision and a long Ts, both settable.
 */
namespace SharedTypes
{
    public interface IVersioned
    {
        int Revision { get; set; }
        long Ts { get; set; }
    }
}
