/*
 * Describes a type handler that creates instances and converts them to and from byte arrays.
 */
namespace Logic
{
    internal interface IClass
    {
        object Create();
        byte[] Serialize( object o );
        object Deserialize( byte[] b );
    }
}
