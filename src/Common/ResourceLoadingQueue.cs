/*
 * Holds the named resources queued for sequential processing by one AssetsBundleLoader and routes
 * further additions back through that loader.
 */
using System.Collections.Generic;

namespace Common
{
	public class ResourceLoadingQueue
	{
		public AssetsBundleLoader Parent;

		public Dictionary<string, RemoteResource> sequentQueue = new Dictionary<string, RemoteResource>();

		public ResourceLoadingQueue(AssetsBundleLoader parent)
		{
			Parent = parent;
		}

		public ResourceLoadingQueue AddToSequentLoad(BundleLoader.BundleInfo bundleInfo)
		{
			return Parent.AddToSequentLoad(bundleInfo, this);
		}
	}
}
