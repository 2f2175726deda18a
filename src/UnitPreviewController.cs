/*
 * The first instance to awake becomes the static singleton; later ones log an error and leave it
 * unchanged, while defaultParams holds serialized default preview parameters.
 */
using UnityEngine;
using Common.Logger;
using Logic;

public class UnitPreviewController : MonoBehaviour
{
	static readonly Logger _log = Logger.get(typeof(UnitPreviewController));
	static UnitPreviewController _singleton = null;
	public static UnitPreviewController singleton
	{
		get { return _singleton; }
		private set { _singleton = value; }
	}
	void Awake()
	{
		if (singleton == null) singleton = this;
		else _log.Error("More than one UnitPreviewManager exist!");
	}

	public UnitPreviewParameters defaultParams;
}
