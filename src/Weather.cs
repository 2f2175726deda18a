/*
 * Applies a weather state chosen by name to the scene. Update notices when currentTODName differs
 * from the last name it saw and looks up the settings through MetagameData. Apply then rebuilds
 * the global effect objects, switches the ambient sound and tints the camera background. Committed
 * flags gate the effect and sound steps, so each is redone only after something clears its flag.
 * The ambient sound controller is static, shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

using Data;

using Sound=Audio; 

public class Weather : MonoBehaviour 
{


	[SerializeField] bool _valentineEvent = true;
	[SerializeField] string _valentineEventName = "eventValentine";
	
	/// <summary>
	/// Update compares these two names; a difference triggers one application, after which both
	/// hold the same value.
	/// </summary>
	string _currentTODName = string.Empty;
	string _prevTODName = string.Empty;
	
	[SerializeField] List<GameObject> _currentGlobalEffects = new List<GameObject>();
	float _currentSaturation = -1;
	
	public int switchAfterBlocks = 4;
	
	/// <summary>
	/// While true, Apply leaves the spawned effect objects alone; it is cleared on a weather change
	/// or by onEnterMetagame.
	/// </summary>
	private	bool				_currentGlobalEffectsCommitted		= false;
	
	//member ambient sound that should be stop or started when the weather changes
	
	private static SoundInstance.Controller _ambientSoundController = null;
	private bool 						_currentAmbientSoundCommitted		= false;
	
	private bool						_ambientSoundOn						= true;
	
	private GameObject					_worldGridMonoObject				= null;
	private GameObject					_worldGridMonoObjectOutline			= null;
	
	
	// Constants.
	
	private const string				SATURATE_PARAM_NAME	= "_Saturate";
	private const string				TINT_PARAM_NAME			= "_TintColor";
	private const string				WIND_SCALE_X_PARAM	= "_ScaleX";
	private const string				WIND_SCALE_Z_PARAM	= "_ScaleZ";
	private const string				WIND_HEIGHT_PARAM		= "_Height";
	private const string				WATER_SPEED_PARAM		= "_Speed";
	private const string				WATER_RIPPLE_PARAM	= "_Size";
	
	private static readonly List<string>		SHADER_NAMES_FOR_SATURATE	=
		new List<string>{
			"TgPipeline/Dynamic_Diffuse_Nolight.cgfx",
			"TgPipeline/Dynamic_Diffuse_Nolight_At.cgfx",
			"Custom/ForTrees",
			"Custom/animWater_ripple"
		};
		
	private static readonly List<string>		SHADER_NAMES_FOR_WIND	=
		new List<string>{
			"Custom/ForTrees"
		};
		
	private static readonly List<string>		SHADER_NAMES_FOR_WATER	=
		new List<string>{
			"Custom/animWater_ripple"
		};
	
	// Singleton
	
	public static Weather instance
	{
		get
		{
			return _instance;
		}
	}
	
	private static Weather _instance = null;
	
	// Interface.

	public string	currentTODName
	{
		get
		{
			return _currentTODName;
		}
		
		set
		{
			_currentTODName = value;
		}
	}
	
	public bool	IsValentineEvent
	{
		get
		{
			return _valentineEvent;
		}
	}

	public string	ValentineEventName
	{
		get
		{
			return _valentineEventName;
		}
	}

	// Unity callbacks.
	
	private void Awake()
	{
		// Overwritten by each Awake, so with several instances the last one awakened is returned.
		_instance = this;
	}
	
	
	// Public methods.
	
	public void invalidate()
	{
		// Clearing the remembered name makes Update reapply the current weather on its next frame,
		// unless the current name is empty too.
		_prevTODName = string.Empty;
	}

	public void setAmbientSoundMute( bool muted )
	{
		// Clearing the flag first is what lets Apply act on the new mute state; otherwise the
		// sound step would be skipped.
		_currentAmbientSoundCommitted = false;
		_ambientSoundOn = !muted;
		Apply();
	}
	
	// use this func to clear all temporary variables
	public void onEnterMetagame()
	{
		_currentGlobalEffectsCommitted = false;
		_currentAmbientSoundCommitted = false;
	}

	
	/// <summary>
	/// Mission data takes priority, then the valentine event, then the first entry of the weather
	/// order.
	/// </summary>
	public void OnInitMetagameLocation()
	 {
		// if we have mission data
		if (!string.IsNullOrEmpty(UserData.CurrentMissionData.WeatherState))
		{
			currentTODName = UserData.CurrentMissionData.WeatherState;
		}
		else if (IsValentineEvent)
		{
			currentTODName = ValentineEventName;
		}
		else
		{
			currentTODName = MetagameData.data.getWeatherOrder()[0];
		}
	}
	
	private void Update()
	{
		if (_prevTODName != _currentTODName)
		{
			_prevTODName = _currentTODName;
			
			//nothing to apply if there is no TOD
			MetagameData.WeatherState todSettings = MetagameData.data.getWeather(_currentTODName);
			// The name is already recorded in _prevTODName, so an unknown name is not retried
			// until it changes or invalidate is called.
			if (todSettings == null)
				return;
			
			
			_currentGlobalEffectsCommitted = false;
			_currentAmbientSoundCommitted = false;
			Apply();
		}
	}
	
	private void OnDisable()
	{
		// With both names empty, Update does nothing after re-enable until a new name is set.
		_currentTODName = string.Empty;
		_prevTODName = string.Empty;
		
		foreach (GameObject go in _currentGlobalEffects)
		{
			if (go == null)
				continue;
			
			// Some devices keep VFX running after the object is disabled, so emission is stopped explicitly.
			ParticleSystem[] ps = go.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem p in ps)
			{
				p.Stop();
				p.enableEmission = false;
			}
		}
		
		if (_ambientSoundController != null)
			_ambientSoundController.stopSound(false);
		
	}
	
	private void Apply()
	{
		// Returning here leaves the committed flags false, so a later Apply on an active object
		// still does the work.
		if (!enabled || !gameObject.activeInHierarchy)
			return;
		
		MetagameData.WeatherState tod = MetagameData.data.getWeather(_currentTODName);
		
		if ( tod == null )
		{
			Debug.LogWarning("Time of day not found(check settings for this object): " + _currentTODName, gameObject);
			return;
		}
		
		if ( !_currentGlobalEffectsCommitted )
		{
			foreach (GameObject go in _currentGlobalEffects)
			{
				if ( go != null )
					Destroy(go);
			}
			_currentGlobalEffects.Clear();
			
			foreach ( GameObject effectPrefab in tod.globalEffects )
			{
                GameObject go;
                WorldGridMono.MonoGridItem.TryToInstantiate(effectPrefab, out go);

				// Effects are placed over the island centre at 80% of the main camera's height,
				// e.g. a camera at y=50 gives y=40.
				Vector3 position = MetagameLocation.GetCenterOfIsland();
				position.y = Camera.main.transform.position.y *0.8f;
				go.transform.position = position;
				go.transform.rotation = Quaternion.identity;

				_currentGlobalEffects.Add(go);
			}
			
			_currentGlobalEffectsCommitted = true;
		}
		
		if ( !_currentAmbientSoundCommitted )
		{
			// A missing or invalid shared controller is replaced before use.
			if (_ambientSoundController == null || !_ambientSoundController.isValid())
				_ambientSoundController = Sound.SoundManager.Singleton.CreateControllableSound(false);
				
				
			if (_ambientSoundOn)
			{
				if (tod.ambientSound != MgSound.UNKNOWN)
					_ambientSoundController.playSound(GameConst.GetSound(tod.ambientSound), SoundInstance.TaskType.LoopWithFading, 0, false);
				else
					_ambientSoundController.stopSound(false);
			}
			else
				_ambientSoundController.stopSound(false);
			
			_currentAmbientSoundCommitted = true;
		}

		// If the grid object cannot be found, Apply stops here and the sky tint below is not set
		// this time.
		if (_worldGridMonoObject == null)
		{
			GameObject go = GameObject.Find(WorldGridMono.GridManagerMono.WorldGridName);
			
			if (go == null)
				return;
			
			_worldGridMonoObject = go;
		}
		
		if (Camera.main != null)
		{
			Camera.main.backgroundColor = tod.skyTint;
		}
		
		_currentSaturation +=  .1f * Time.deltaTime;
	}

	private void ApplyToRendsArray(Renderer[] rends, MetagameData.WeatherState currentTod)
	{
	}
	
	
}
