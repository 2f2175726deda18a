/*
 * Keeps a single cache of downloaded images: a lazily created singleton maps image ids to file
 * names in a temporary folder, loads those files into textures on demand and keeps each texture
 * until ClearRAM. StartCacheUpdate begins a coroutine loop in which PreCacheUpdate waits for an
 * online, authorized session and a finished remote-data request. It then either starts CacheUpdate
 * for a first, forced or new-revision bundle or, through PostCacheUpdate, rechecks after
 * IMAGE_CACHE_UPDATE_PERIOD seconds. LoadImages reports whether ids can be served, GetImage turns
 * an id into a texture, and SetUITextureAndSize needs the scaleInfo entry that loading writes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System;
using System.IO;
using Logic;
using SharedTypes;

/// <summary>
/// Where an image id's file lives in the image folder, and whether it is a compressed PVR file
/// rather than a plain image.
/// </summary>
public class ImageInfo
{
	public string url { get; set; }	
	public bool compressed { get; set; }
}

/// <summary>
/// Fraction of the texture, per axis, that holds the image; 1 means the whole texture.
/// </summary>
public class ScaleInfo
{
	public float scaleX { get; set; }
	public float scaleY { get; set; }
}

public partial class ImagesCache : MonoBehaviour
{    
	private static ImagesCache m_instance = null;

	#region icon id to file name conversion table
	Dictionary<string, ImageInfo> idNameConverter = new Dictionary<string, ImageInfo>();
	#endregion

	#region filled in after loading images from cache
	Dictionary<string, Texture2D> textureByFilename = new Dictionary<string, Texture2D>();
	#endregion

	#region image cache settings
	public static int IMAGE_CACHE_UPDATE_PERIOD = 5;
	public static bool USE_SD_IMAGES = true;
	#endregion

	#region image cache data
	ImagesBundle imagesBundle = new ImagesBundle();
	OfferBundle offersBundle = new OfferBundle();
	#endregion

	int _textureUserCounter;
	/// <summary>
	/// Any value below 1 clamps the counter to 0 and, if it was not already 0, frees all cached
	/// textures; e.g. 2 then 0 clears, 0 then -1 does not.
	/// </summary>
	public int textureUserCounter
	{
		get {
			return _textureUserCounter;
		}
		set {
			if(value < 1) {
				if(_textureUserCounter != 0)
					ClearRAM();
				_textureUserCounter = 0;
			} else
				_textureUserCounter = value;
		}
	}	 

	private List<string> m_loadedLinks = new List<string>();
	public List<string> loadedLinks
	{
		get { return m_loadedLinks; }
	}

	Dictionary<string,ScaleInfo> scaleInfo = new Dictionary<string,ScaleInfo>();
	/// <summary>
	/// Unknown urls get a fresh 1 by 1 scale that is not stored.
	/// </summary>
	public ScaleInfo GetScaleInfo(string url) {
		if(scaleInfo.ContainsKey(url)) {
			return scaleInfo[url];
		} else {
			ScaleInfo info = new ScaleInfo();
			info.scaleX = 1.0f;
			info.scaleY = 1.0f;
			return info;
		}
	}

	const string SD_POSTFIX = ".sd";

	public static HWMode DeviceHWMode {
		get {
			return HWMode.ETC;
		}
	}

	/// <summary>
	/// With SD images on and no HD support, an uncompressed name gets .sd and a compressed one
	/// .sd.etc.7z; with HD support they get nothing and .etc.7z.
	/// </summary>
	private string POSTFIX(bool compressed) {
		string result = string.Empty;

		if(USE_SD_IMAGES && !EoUIRoot.isHdSupported())
			result += SD_POSTFIX;

		if(compressed) {
			switch (DeviceHWMode)
			{
				case HWMode.ETC: {
					result += ".etc";
					break;
				}
				case HWMode.PVR: {
					result += ".pvr";
					break;
				}
			}

			result += ".7z";	
		}
	
		return result;
	}

	private ImagesCache() { /* NOT CALL CONSTRUCTOR */ }

	/* -------------------------------------------------------------------------- */

	MD5 hash;	
	List<string> validIdList;
	bool updateFlag =false;
	bool forceUpdate=false;

	private string imageFolder { get { return Application.temporaryCachePath + "/images/"; } }

	#region Debug
	public string GetImagesString() {

		StringBuilder message = new StringBuilder();

		message.Append("-------------- IMAGES ---------------\n");

		int i = 0;
		foreach(string imageName in this.loadedLinks) {            
			message.Append(string.Format("{0}. {1}\n", i, imageName));
			++i;
		}

		message.Append("-------------- IMAGES ---------------\n");

		return message.ToString();
	}
	#endregion
    
    /// <summary>
    /// The first call creates a GameObject kept across scene loads and attaches the component;
    /// later calls return it.
    /// </summary>
    public static ImagesCache Instance
    {
        get 
        {            
            if (m_instance == null)
            {
                GameObject go = new GameObject();
                go.name = "--ImagesCache";
                GameObject.DontDestroyOnLoad(go);
                m_instance = go.AddComponent<ImagesCache>();
            }
            return m_instance;
        }
    }    

	#region total images count handling
	/// <summary>
	/// Both counters start at -1; PostCacheUpdate forces a full update while downloads lag behind
	/// the total.
	/// </summary>
	int m_imagesCount = -1;
	public int imagesCount {
		get { return m_imagesCount; }
		private set { m_imagesCount = value; }
	}

	int m_currentlyDownloaded = -1;
	public int currentlyDownloaded {
		get { return m_currentlyDownloaded; }
		set { m_currentlyDownloaded = value; }
	}
	#endregion

	void addLink(ImageLink link) {
		++currentlyDownloaded;
		m_loadedLinks.Add(link.name);
	}

	void SetLinkFileName(ImageLink link, string value, bool compressed) {
		if(idNameConverter.ContainsKey(link.id))
			idNameConverter[link.id] = new ImageInfo() { compressed = compressed, url = value };
		else
			idNameConverter.Add(link.id, new ImageInfo() { compressed = compressed, url = value });
	}
	
	/// <summary>
	/// Waits one period, flags a forced update if fewer images are downloaded than expected, then
	/// restarts PreCacheUpdate.
	/// </summary>
	IEnumerator PostCacheUpdate()
	{
		yield return new WaitForSeconds(IMAGE_CACHE_UPDATE_PERIOD);
		if(currentlyDownloaded < imagesCount)
			forceUpdate = true;
		StartCoroutine(PreCacheUpdate());
	}

	#region Image loading functions
	/// <summary>
	/// The scaleInfo lookup by texture.name throws if no entry exists, as after ClearRAM.
	/// </summary>
	public static void SetUITextureAndSize(UITexture widget, Texture2D texture)
	{
		if(widget != null && texture != null) {
			widget.mainTexture = texture;

			float scaleX = Instance.scaleInfo[texture.name].scaleX;
			float scaleY = Instance.scaleInfo[texture.name].scaleY;

			// HD images draw at half size: a 512 by 256 texture with scale 1 gives a 256 by 128
			// widget, or 512 by 256 in SD mode.
			float coeff = !USE_SD_IMAGES || EoUIRoot.isHdSupported() ? .5f : 1f;
			widget.width = (int)(texture.width * coeff * scaleX);
			widget.height = (int)(texture.height * coeff * scaleY);
			widget.material.SetFloat("_RGBUScale", 1f / scaleX);
			// With scaleX 0.75 and scaleY 0.5 the rect covers u 0 to 0.75 and v 0.5 to 1.
			widget.uvRect = new Rect(0f, 1.0f - scaleY, scaleX, scaleY);
		}
	}
	#endregion

	public void LoadImagesToCache(List<string> imgIds, Action<bool> onLoadTexture)
	{
		imgIds = imgIds.Distinct(StringComparer.Ordinal).ToList();
		if(onLoadTexture != null)
			StartCoroutine(LoadImages(imgIds, onLoadTexture));
	}


	
	public void LoadImageToCache(string imgId, Action<bool> onLoadTexture) {
		if (onLoadTexture != null) {
			List<string> ids = new List<string>();
			ids.Add(imgId);
			StartCoroutine(LoadImages(ids, onLoadTexture));
		}
	}

	/// <summary>
	/// Calls onLoadTexture once when it finishes: false at the first id not in validIdList or
	/// mapped to a null file name, otherwise true; empty ids are skipped, so an empty list reports
	/// true.
	/// </summary>
	IEnumerator LoadImages(List<string> imgIds, Action<bool> onLoadTexture)
	{		
		while(validIdList == null)
			yield return null;

		foreach(string id in imgIds) {
			if(string.IsNullOrEmpty(id))
				continue;
				
			if(!validIdList.Contains(id)) {
				onLoadTexture(false);
				yield break;
			}
				
			// A valid id without a file name is polled every frame until SetLinkFileName maps it.
			while (!idNameConverter.ContainsKey(id))
				yield return null;

			string filename = idNameConverter[id].url;

			if(filename == null){
				onLoadTexture(false);
				yield break;
			}
		}

		onLoadTexture(true);
	}

	public Texture2D GetImage(string imageId) {
		try {
			string filename = idNameConverter[imageId].url;
			bool compressed = idNameConverter[imageId].compressed;
			return LoadTextureByFilename(filename, compressed);			
		} catch(Exception e) {
			UnityEngine.Debug.Log("GetImage failed " + e.Message);
			return null;
		}
	}    

	/// <summary>
	/// A missing or repeated id makes the whole call return null, while a file that fails to load
	/// only stores a null texture.
	/// </summary>
	public Dictionary<string, Texture2D> GetImages(List<string> imageIds) {
		try {
			Dictionary<string, Texture2D> list = new Dictionary<string, Texture2D>();
			foreach(string imageId in imageIds) {
				string filename = idNameConverter[imageId].url;
				bool compressed = idNameConverter[imageId].compressed;
				list.Add(imageId, LoadTextureByFilename(filename, compressed));
			}
			return list;
		} catch(Exception e) {
			UnityEngine.Debug.Log("GetImages failed " + e.Message);
			return null;
		}
	}

    /// <summary>
    /// Returns the texture cached under filename or reads it from disk, recording scaleInfo under
    /// the full path; any failure returns null and caches nothing.
    /// </summary>
    private Texture2D LoadTextureByFilename(string filename, bool compressed) {
        try 
        {
			if(filename == null) return null;

            if (textureByFilename.ContainsKey(filename)) 
            {             
                return textureByFilename[filename];
            }

			Texture2D texture = null;
			// LoadImage resizes this 1 by 1 texture to the decoded image.
			if(!compressed)
				texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);

			UnityEngine.Debug.Log("Loading texture " + imageFolder + filename);
		
			PVRFile pvr;
			byte[] textureBytes = null;

			if(compressed) {
				pvr = PVRHelper.LoadPvr(imageFolder + filename);
				textureBytes = pvr.imageData;

				// Setting scaleInfo replaces any entry already stored for the path.
				scaleInfo[imageFolder + filename] = new ScaleInfo() { 
					scaleX = (float)pvr.tileRatioWidth, 
					scaleY = (float)pvr.tileRatioHeight
				};

				texture = new Texture2D(pvr.size, pvr.size, TextureFormat.ETC_RGB4, false);
			}
			else {
				textureBytes = File.ReadAllBytes(imageFolder + filename);

				scaleInfo[imageFolder + filename] = new ScaleInfo() { 
					scaleX = 1.0f,
					scaleY = 1.0f
				};
			}

			// Only the uncompressed branch sets result to true, so compressed files are judged by
			// the width test alone.
			bool result = false;
	
			if(compressed) {
				try {
					texture.LoadRawTextureData(textureBytes);
				} catch(Exception e) {
					UnityEngine.Debug.Log("Cant load raw texture " + e.Message);
					result = false;
				}
			} else 
				result = texture.LoadImage(textureBytes);

			// No mipmaps are built and the CPU copy is released, so pixels cannot be read back.
			texture.Apply(false, true);
			texture.name = imageFolder + filename;

			// A failed load at most 16 pixels wide deletes the file and sets forceUpdate for a
			// full update on the next pass; the throw keeps the texture out of the cache.
			if(!result && texture.width <= 16){
				File.Delete(imageFolder + filename);
				forceUpdate = true;
				texture = null;
				throw new Exception("image file was corrupted");
			}

			textureByFilename.Add(filename, texture);
			return texture;
        } catch (Exception e) 
        {
			UnityEngine.Debug.Log("Loading image failed because " + e.Message);
			return null;
        }
    }

	private bool CheckTextureByFilename(string filename)
	{
		if(filename == null) 
			return false;

		return File.Exists(imageFolder + filename);
	}

	/// <summary>
	/// Returns the MD5 of the ASCII bytes of url as 32 uppercase hex digits, reusing one MD5
	/// object.
	/// </summary>
	private string getHash(string url)
	{
		if(hash == null)
		{
			hash = MD5.Create();
		}
		
		byte[] data = hash.ComputeHash(Encoding.ASCII.GetBytes(url));
		
		return BitConverter.ToString(data).Replace("-", string.Empty);
	}	

	#region RAM handling
	/// <summary>
	/// Drops the texture references before Unity unloads unused assets; scale entries go too, so
	/// textures must be reloaded before SetUITextureAndSize.
	/// </summary>
	public void ClearRAM() {
		textureByFilename = null;
		Resources.UnloadUnusedAssets();
		textureByFilename = new Dictionary<string,Texture2D>();

			scaleInfo.Clear();
		}

#endregion


	public void StartCacheUpdate(){
		if(!updateFlag){
			StartCoroutine(PreCacheUpdate());
			updateFlag=true;
		}
        
	}

	/// <summary>
	/// Repeats until a request succeeds; a failed state waits for a session and requests again.
	/// </summary>
	private IEnumerator PreCacheUpdate(){
		bool sucess = false;
		
		do{
			while(!OnlineStatus.isOnlineAndAuthorized) 
				yield return null;

			var remoteDataTask = RequestRemoteDataTask.getCachedRequestOrCreate();

			while(!remoteDataTask.isRemoving)
				yield return null;
			
			switch(remoteDataTask.state){
			case RequestRemoteDataTask.State.Success:{
				sucess=true;

				var data = remoteDataTask.remoteData;
				// No bundle from the server is an empty one: loaders then hear at once that it has no
				// images.
				var bundle = data.imagesBundle ?? new ImagesBundle();

				// The first update, a new bundle revision or a forced update starts a full cache
				// update instead of the periodic recheck.
				if(forceUpdate || validIdList == null || imagesBundle.Revision != bundle.Revision) {
					forceUpdate = false;
					
					imagesBundle = bundle;
					offersBundle = data.offersBundle;

					StartCoroutine(CacheUpdate());
					// Leaves the switch without starting PostCacheUpdate, and the loop ends
					// because sucess is set.
					break;
				}

				StartCoroutine(PostCacheUpdate());
			} break;
			}			
		} while(!sucess);
	}
}
