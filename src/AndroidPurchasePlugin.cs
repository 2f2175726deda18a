/*
 * Starts an in-app purchase on Android by creating a Java purchase-starter object through Unity's
 * Java bridge. It calls that object's Run method with the current Unity activity, a fixed integer,
 * the item id and the payload.
 */
using UnityEngine;

public class AndroidPurchasePlugin : MonoBehaviour
{
	private enum Commands
	{
		CMD_NONE,
		CMD_CHECK_BILLING_SUPPORTED,
		CMD_REQUEST_PURCHASE
	}

	private static AndroidJavaObject _getUnityInstance()
	{
		AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
	}

	public static void buyItem(string itemId, string payload)
	{
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.dalvavia.eo.purchase.PurchaseStarter", new object[0]);
		androidJavaObject.Call("Run", new object[]
		{
			AndroidPurchasePlugin._getUnityInstance(),
			2,
			itemId,
			payload
		});
	}
}
