/*
 * A lazily created singleton that forwards parameter values to the Android side through the
 * bridge's "setParseValue" call, using the enum member name as the key.
 */
using AndroidUtils;
using UnityEngine;


namespace Social
{
    internal class SocialParsePlugin
    {
    	private SocialParsePlugin()
    	{
    	}

    	private static SocialParsePlugin _instance;

    	/// <summary>
    	/// Created on first access, without locking.
    	/// </summary>
    	public static SocialParsePlugin instance
    	{
    		get
    		{
    			if(_instance==null)
    			{
    				_instance = new SocialParsePlugin();
    			}
    			return _instance;
    		}
    	}

    	public void setValue(Parameter par,string value)
    	{
			
			Debug.Log("[parse] set value " + par + " " + value);
            // par.ToString() sends the member name, "clientId" or "language".
            AndroidBridge.Instance().Call("setParseValue", par.ToString(), value);
    	}
		
		public enum Parameter
		{
			clientId,
			language
		}
		
    }
}
