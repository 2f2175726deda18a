using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using SharedTypes;

public partial class ImagesCache
{
	/// <summary>
	/// Brings the images of the current bundle into the cache folder. Each link's file is named by
	/// the hash of its address, so a file already there is not fetched again; packed images come
	/// LZMA-packed and are kept unpacked. The file is the one for the game's language, else any the
	/// link has, on the bundle host. A link whose image can't be had gets no file name, so its
	/// loaders hear false.
	/// When all are done the periodic recheck starts again.
	/// </summary>
	IEnumerator CacheUpdate()
	{
		Directory.CreateDirectory(imageFolder);

		var links = imagesBundle.categories == null
			? new System.Collections.Generic.List<ImageLink>()
			: imagesBundle.categories.Where(c => c != null && c.links != null).SelectMany(c => c.links).ToList();
		validIdList = links.Select(l => l.id).ToList();
		imagesCount = links.Count;
		currentlyDownloaded = 0;
		m_loadedLinks.Clear();

		string language = Veltelix.Common.TextStorage.GetLanguageKey(Veltelix.Common.TextStorage.Language);

		foreach (ImageLink link in links)
		{
			string url;
			if (!link.urls.TryGetValue(language, out url))
				url = link.urls.Values.FirstOrDefault();
			if (string.IsNullOrEmpty(url))
			{
				SetLinkFileName(link, null, link.compressed);
				continue;
			}

			// A link names its file on the bundle host's images folder (GameCore.imageAddress).
			url = GameCore.imageAddress + url + POSTFIX(link.compressed);
			string filename = getHash(url);

			if (!CheckTextureByFilename(filename))
			{
				WWW www = new WWW(url);
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					UnityEngine.Debug.Log("Image " + link.id + " download failed: " + www.error);
					SetLinkFileName(link, null, link.compressed);
					continue;
				}

				byte[] bytes = www.bytes;
				if (link.compressed)
				{
					LZMAHelper.Instance.DecompressParallel(bytes);
					while (LZMAHelper.Instance.processing)
						yield return null;

					if (!LZMAHelper.Instance.successful)
					{
						SetLinkFileName(link, null, link.compressed);
						continue;
					}
					bytes = LZMAHelper.Instance.result;
				}

				File.WriteAllBytes(imageFolder + filename, bytes);
			}

			SetLinkFileName(link, filename, link.compressed);
			addLink(link);
		}

		StartCoroutine(PostCacheUpdate());
	}
}
