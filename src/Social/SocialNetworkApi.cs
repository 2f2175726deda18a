/*
 * A MonoBehaviour that loads avatar textures by URL. Repeated URLs are served from the shared
 * SocialDataCache, and other URLs are downloaded in a coroutine. Either path ends with
 * loadAvatarDelegate receiving the caller's param and the texture, or null. Only successful
 * downloads are cached, keyed by url.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using UnityEngine;


namespace Social
{
	public class SocialNetworkApi : MonoBehaviour
    {
        public void LoadAvatar(string url, int sex, loadAvatarDelegate callback, object param = null)
        {
            // On a cache hit the callback runs synchronously; on a miss it runs after the
            // coroutine finishes.
            if(!string.IsNullOrEmpty(url) && SocialDataCache._avatarsCached.ContainsKey(url))
            {
                if(callback!=null) callback(param, SocialDataCache._avatarsCached[url]);
            } 
            else
            {
                StartCoroutine(LoadAvatarEnumerator(url, sex, callback, param));
            }
        }

    	private IEnumerator LoadAvatarEnumerator(string url, int sex, loadAvatarDelegate callback, object param)
	    {
    	    Texture2D texture = null;
    	    if(string.IsNullOrEmpty(url) || (!url.StartsWith("http://")  && !url.StartsWith("https://")))
    	    {
    	        texture = null;
    	    }
    	    else 
    	    if (!string.IsNullOrEmpty(url))
    	    {
    	        // Start a download of the given URL
		        WWW avatarRequest = new WWW(url);
    	        
    	        // wait until the download is done
    	        yield return avatarRequest;
    	        
    	        // just in case something went wrong
    	        if (avatarRequest.isDone && avatarRequest.error == null) {    	            
					// A reply whose text starts with "GIF89" is rejected and the texture stays
					// null.
					if(!avatarRequest.text.StartsWith("GIF89")) {
    	            		texture = avatarRequest.texture;
    	            
    	            		texture.wrapMode = TextureWrapMode.Clamp;

					} else {
    	            	Debug.LogWarning("[facebook_avatar_request] error: GIF file received");    
					}
					
    	        } else {
  	              Debug.LogWarning("[facebook_avatar_request] error: " + (avatarRequest.error != null ? avatarRequest.error : string.Empty));
				}
    	    }
    		    
	        OnAvatarDownloaded(url, param, texture, callback);
            
	    }
		
		private void OnAvatarDownloaded(string url, object param, Texture2D texture, loadAvatarDelegate callback)
		{
    	    if(texture != null)
    	    {
    	        // An existing cache entry for the same url is overwritten.
    	        SocialDataCache._avatarsCached[url] = texture;
    	    }
		    
		    if(callback!=null) callback(param, texture);
		}
    }
}
