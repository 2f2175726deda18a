/*
 * Provides interchangeable ways to get a unit's prefab and spawn it: synchronously from the
 * creatures bundle, asynchronously, or through a character pool. Callers obtain a request from
 * UnitLoaderManager, call load, poll isLoaded, and then call createInstance. In the base class
 * every createInstance overload funnels into the one taking a position and a quaternion.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace UnitLoader {
    public interface IUnitLoadingRequest : ResLoader.IResourceLoadingRequest {
        string unitName {
            get;
        }

        UnityEngine.Object asset {
            get;
        }

        UnityEngine.GameObject createInstance();
        UnityEngine.GameObject createInstance(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot);
        UnityEngine.GameObject createInstance(UnityEngine.Vector3 pos, UnityEngine.Quaternion rot);
    }

    /// <summary>
    /// The convenience overloads convert their arguments and defer to the quaternion overload,
    /// which subclasses replace to change how units are spawned.
    /// </summary>
    public abstract class BaseUnitLoader : ResLoader.IResourceLoadingRequest, IUnitLoadingRequest {
        protected bool _isLoaded = false;
        protected string _unitName = string.Empty;
        protected UnityEngine.Object _asset;

        protected BaseUnitLoader() {

        }

        public abstract void load();

        public virtual bool isLoaded {
            get {
                return _isLoaded;
            }
        }

        public virtual string unitName {
            get {
                return _unitName;
            }
        }

        public virtual UnityEngine.Object asset {
            get {
                return _asset;
            }
        }

        public virtual UnityEngine.GameObject createInstance() {
            return this.createInstance(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Euler angles are in degrees; the parameterless overload passes zeros, which gives the
        /// identity rotation at the origin.
        /// </summary>
        public virtual UnityEngine.GameObject createInstance(UnityEngine.Vector3 pos, UnityEngine.Vector3 rot) {
            return this.createInstance(pos, Quaternion.Euler(rot));
        }

        public virtual UnityEngine.GameObject createInstance(UnityEngine.Vector3 pos, UnityEngine.Quaternion rot) {
            // Returns null until loaded or when no asset was found; the cast also yields null if
            // the asset is not a GameObject.
            if (!this.isLoaded || this.asset == null) {
                return null;
            }

            var instance = UnityEngine.Object.Instantiate(this.asset, pos, rot) as UnityEngine.GameObject;
            
            return instance;
        }
    }

    public class SyncUnitLoader : BaseUnitLoader {
        public SyncUnitLoader(string unitName) {
            _unitName = unitName;
        }

        static readonly string RESOURCE_BUNDLE_NAME = "creatures";

        public override void load() {
            // Blocks on a synchronous bundle read and expects a loaded creatures bundle that
            // contains the unit.
            _asset = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(_unitName).GetResourceObjectByName(_unitName) as GameObject;
            _isLoaded = true;
        }
    }

    public class AsyncUnitLoader : BaseUnitLoader {
        private Common.RemoteResource.AsyncResourceRequest _request;

        public AsyncUnitLoader(string unitName) {
            _unitName = unitName;
        }

        static readonly string RESOURCE_BUNDLE_NAME = "creatures";

        /// <summary>
        /// Only starts the load. load must run before isLoaded or asset is read, because both go
        /// through _request.
        /// </summary>
        public override void load() {
            _request = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(_unitName)
                .GetAsyncResourceObjectByName(_unitName, Common.RemoteResource.ResourcesMode.Creatures);
        }

        public override bool isLoaded {
            get {
                return _request.IsLoaded();
            }
        }

        /// <summary>
        /// Null until the async request completes.
        /// </summary>
        public override UnityEngine.Object asset {
            get {
                return _request.GetLoadedObject();
            }
        }
    }

    public class PoolUnitLoader : BaseUnitLoader {
        public PoolUnitLoader(string unitName) {
            _unitName = unitName;
        }

        public override void load() {
            return;
        }

        public override bool isLoaded {
            get {
                // always true so the factory method is called directly
                return true;
            }
        }

        /// <summary>
        /// Because the other overloads call this one virtually, every spawn path ends in the
        /// character pool, which receives the unit name.
        /// </summary>
        public override UnityEngine.GameObject createInstance(UnityEngine.Vector3 pos, UnityEngine.Quaternion rot) {
            return EtherWorldCore.CharsPool.CreateFromPool(this._unitName, pos, rot);
        }
    }

    public static class UnitLoaderManager {
        /// <summary>
        /// The pool flag chooses between the async bundle loader and the pool loader; the
        /// synchronous loader is never returned here.
        /// </summary>
        public static IUnitLoadingRequest getLoader(string unitName) {
            if (CharacterPool.USE_ASYNC_LOADER) {
                return new AsyncUnitLoader(unitName);
            }
            else {
                return new PoolUnitLoader(unitName);
            }
        }
    }
}
