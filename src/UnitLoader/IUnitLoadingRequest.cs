/*
 * Extends a resource request with a unit name and three ways to instantiate the loaded unit.
 */
namespace UnitLoader
{
    using ResLoader;
    using UnityEngine;

    public interface IUnitLoadingRequest : IResourceLoadingRequest
    {
        string unitName
        {
            get;
        }

        GameObject createInstance();
        /// <summary>
        /// Here the rotation comes as a Vector3, and in the next overload as a Quaternion.
        /// </summary>
        GameObject createInstance( Vector3 pos, Vector3 rot );
        GameObject createInstance( Vector3 pos, Quaternion rot );
    }
}
