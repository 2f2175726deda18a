/*
 * Describes a resource request that is started by load and that exposes isLoaded and the asset.
 */
namespace ResLoader
{
    using UnityEngine;

    public interface IResourceLoadingRequest
    {
        void load();

        bool isLoaded
        {
            get;
        }

        /// <summary>
        /// Only UnityEngine is imported here, so Object means UnityEngine.Object, not
        /// System.Object.
        /// </summary>
        Object asset
        {
            get;
        }
    }
}
