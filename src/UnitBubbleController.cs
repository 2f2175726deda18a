/*
 * Shows a collectable bubble with a unit render and its level. The bubble is looted by a click or
 * when an auto-loot countdown runs out. init loads the unit texture, either through a coroutine or
 * synchronously, sets the level text, plays the "_create" animations and moves the state from
 * NotInit to Active. Setting the state to Destroyed from Active plays the "_boom" animations and
 * sounds, sends the sphere and the ether toward UI screen paths, fires the callbacks and hands the
 * object to the pooler after a delay. OnEnable resets the state and visuals so a pooled instance
 * can be initialised again. The static helpers resample and locate points along an iTween path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Audio;
using Common;
using Logic;
using Common.Logger;
using Veltelix.BattleLogic;

[RequireComponent(typeof (RenderQueueSetter))]
public class UnitBubbleController : MonoBehaviour
{
    /// <summary>
    /// The setter only allows NotInit to Active and Active to Destroyed and ignores every other
    /// assignment. OnEnable resets the field to NotInit directly.
    /// </summary>
    public enum State
    {
        NotInit,
        Active,
        Destroyed
    }

    [SerializeField]
    private float _sphereDuration = 0.7f;

    [SerializeField]
    private float _sphereUIEventDelay = 0.7f;

    [SerializeField]
    private LootEffectController _etherObject;

    [SerializeField]
    private GameObject _etherRotating;

    [SerializeField]
    private GameObject _etherMoving;

    [SerializeField]
    private GameObject _sphereObject;

    [SerializeField]
    private Animation _positionAnimation;

    [SerializeField]
    private List<GameObject> _objectsToDrawOverUI;

    [SerializeField]
    private List<GameObject> _activateOnBoom;

    [SerializeField]
    private MeshRenderer _unitRenderer;

    [SerializeField]
    private BitmapMeshText _levelText;

    /// <summary>
    /// Seconds passed to the pooler before the looted object is returned or destroyed.
    /// </summary>
    [SerializeField]
    private float _delayBeforeDestroyingAfterLooting = 1.1f;

    [SerializeField]
    private bool _isEditor;

    /// <summary>
    /// Default countdown in seconds, used by init when no explicit delay is given.
    /// </summary>
    [SerializeField]
    private float _autoLootIn = 5;

    /// <summary>
    /// Lets a Rare bubble trigger the fusion prediction offer; it is cleared once that offer fires.
    /// </summary>
    public bool canTriggerOffer = true;

	private static readonly Logger _log = Logger.get(typeof(UnitBubbleController));
	
	private List<UnityEngine.Animation> _cachedAnimations;
	
	/// <summary>
	/// onRemove and onUnitCollected are invoked without null checks, so both must be assigned
	/// before the bubble can be looted.
	/// </summary>
	public Action< UnitBubbleController > onRemove;
	public Action onUnitCollected;
	public Action onEtherCollected;
	public UnitDrop.Pool.PoolType poolType;
	
	private UnitInstance _unitInstance;
	private Material _materialInstance;
	
	private static string CREATE_POSTFIX = "_create";
	private static string BOOM_POSTFIX = "_boom";
	
	private float _autoLootTimeLeft;
	private MyCoroutine _loadUnitCoroutine;
	
	private State _state;

	/// <summary>
	/// Set by init and cleared to null when any bubble is looted, not only when this one is.
	/// </summary>
	public static UnitBubbleController Last { get; private set; }
	
	public RenderQueueSetter renderQueueSetter { get; private set; }
	
	public GameObject Sphere
	{
		get
		{
			return _sphereObject;
		}
	}
	
	public Animation PositionAnimation
	{
		get
		{
			return _positionAnimation;
		}
	}

	public State state
	{
		get
		{
			return _state;
		}
		
		set
		{
			State newState = value;
			switch(newState)
			{
			case State.Active:

				if (_state == State.NotInit)
				{
					_state = newState;
				}
				break;
			
			case State.Destroyed:
				
				// Looting runs only from Active, so a click after the timer has fired, or a second
				// click, does nothing.
				if (_state == State.Active)
				{
					if (canTriggerOffer && poolType == UnitDrop.Pool.PoolType.Rare)
					{
						OffersLogic.triggerFusionPredictionSlot();
						canTriggerOffer = false;
					}

					// Rare and Rare_Predefined share the rare click sound; every other pool type
					// gets the common one.
					var soundType = (poolType == UnitDrop.Pool.PoolType.Rare || poolType == UnitDrop.Pool.PoolType.Rare_Predefined) ? MgSound.RARE_CRYSTAL_CLICK : MgSound.COMMON_CRYSTAL_CLICK;
					SoundManager.Singleton.PlaySoundOneShot(soundType);
					
					_playAnim(BOOM_POSTFIX);
					
					transform.parent = MetagameGui.MainCamera.UnitBubbleCamera.transform;

					// The army screen path is projected onto a horizontal plane through the
					// bubble. The sphere's current local position is then prepended so the path
					// starts where the sphere is.
					var path = EoUIRoot.get<MetagameBottomPanel>().armyScreenPath;
					LootManager.screenPointsToWorldPos(_sphereObject.transform.parent, path, new Plane(Vector3.up, transform.position));
					path.Insert(0, _sphereObject.transform.localPosition);
					
					_etherObject.play(onEtherCollected, EoUIRoot.get<ResourcesPanel>().etherScreenPath, new Plane(Vector3.up, transform.position));
					_etherRotating.SetActive(false);
					_etherMoving.SetActive(true);
					
					// With "movetopath" false, the sphere tweens straight to the path's last point
					// in local space rather than following the path.
					iTween.MoveTo(_sphereObject, iTween.Hash("movetopath", false, "position", path[path.Count - 1], "time", _sphereDuration, "easetype", iTween.EaseType.easeOutSine, "islocal", true));
					
					StartCoroutine(_sentEventToBottomPanel());
					
					foreach (GameObject obj in _objectsToDrawOverUI)
					{
						GoHelper.setLayerRecursively(obj, LootManager.SECOND_LAYER);
					}
					
					foreach (GameObject obj in _activateOnBoom)
					{
						obj.SetActive(true);
					}
					
					Sound sound = GameConst.GetSound(MgSound.UNIT_BUBBLE_CLICK);
					SoundManager.Singleton.PlaySoundOneShot(sound);
					
					// Pooling is scheduled before onRemove runs, and _state changes last, after
					// all the other steps.
					GameObjectPooler.instance.returnInstanceOrDestroy(gameObject, _delayBeforeDestroyingAfterLooting);
					onRemove(this);
					
					Last = null;
					_state = newState;
				}
				break;
			}
		}
	}
	
	public void setAutoLootDelay(float delay)
	{
		_autoLootTimeLeft = delay;
	}
	
	public System.Collections.ObjectModel.ReadOnlyCollection<UnityEngine.Animation> cachedAnimations
	{
		get
		{
			// Built once and includes inactive children, so Animation components added later are
			// never played or stopped.
			if(_cachedAnimations == null)
			{
				_cachedAnimations = new List<UnityEngine.Animation>();
				Animation[] animations = GetComponentsInChildren<UnityEngine.Animation>(true);
				
				for(int i = 0; i < animations.Length; ++i)
				{
					_cachedAnimations.Add(animations[i]);
				}
			}
			
			return _cachedAnimations.AsReadOnly();
		}
	}

    /// <summary>
    /// If the requested skin has no texture, this logs an error and falls back to the Skin1 texture
    /// of the same prefab.
    /// </summary>
    void _loadUnitSync()
    {
        Texture2D unitTexture = DataLoader.LoadUnitRender(_unitInstance.UnitData.Prefab, _unitInstance.UnitData.Skin);
        if (unitTexture == null)
        {
            unitTexture = DataLoader.LoadUnitRender(_unitInstance.UnitData.Prefab, UnitSkinType.Skin1);
            UnityEngine.Debug.LogError("Couldn't find the texture for '" + _unitInstance.UnitData.Prefab + "_" + _unitInstance.UnitData.Skin + "'");
        }
        _materialInstance.mainTexture = unitTexture;
    }

    /// <summary>
    /// Uses the same Skin1 fallback when no request is returned, and assigns the texture only if
    /// the request finished.
    /// </summary>
    System.Collections.IEnumerator _loadUnitAsync()
    {
        AssetBundleRequest request = DataLoader.LoadUnitRenderAsync(_unitInstance.UnitData.Prefab, _unitInstance.UnitData.Skin);
        if (request == null)
        {
            request = DataLoader.LoadUnitRenderAsync(_unitInstance.UnitData.Prefab, UnitSkinType.Skin1);
            UnityEngine.Debug.LogError("Couldn't find the texture for '" + _unitInstance.UnitData.Prefab + "_" + _unitInstance.UnitData.Skin + "'");
        }
        
        yield return request;

        if (request.isDone)
            _materialInstance.mainTexture = request.asset as Texture2D;
    }

    public void init( UnitInstance ui, float? autoLootDelay = null )
	{
		_unitInstance = ui;
		// The setter only leaves NotInit, so a second init without OnEnable keeps the current
		// state but reruns everything else.
		state = State.Active;
		Last = this;

        if (autoLootDelay.HasValue)
        {
            _autoLootTimeLeft = autoLootDelay.Value;
        }
        else
        {
            _autoLootTimeLeft = _autoLootIn;
        }
		
		//unit
		
        if (GameParamStorage.mgEffectsParam.unitRenderLoadAsync && !ResourcesEx.useLocalLoadOnly)
        {
            // Stops an earlier load so its texture cannot arrive after this one and overwrite it.
            if(_loadUnitCoroutine != null)
            {
                _loadUnitCoroutine.stopCoroutine();
            }
            _loadUnitCoroutine = this.StartCoroutineExt(_loadUnitAsync());
        }
        else
        {
            _loadUnitSync();
        }
		
		//level
		_levelText.Text = ui.Level.ToString();
		
		//play animation
		
		_etherRotating.SetActive(true);
		_etherMoving.SetActive(false);
		
		_playAnim(CREATE_POSTFIX);
		GoHelper.setLayerRecursively(gameObject, 11);
	}
	
	/// <summary>
	/// Puts a render texture straight onto the unit renderer's material instead of a loaded unit
	/// texture.
	/// </summary>
	public void initEditor(RenderTexture rt)
	{
		_unitRenderer.sharedMaterial.mainTexture = rt;
	}
	
	private void OnClick()
	{
		// Goes through the state setter, so a click only loots while Active.
		state = State.Destroyed;
	}

	//Does gluing vector elements in proportion to the path's length
	//numOfPoints includes start & end
	public static Vector3[] _evenOutPath(Vector3[] path, int numOfPoints = 20)
	{
		// Resamples the path into numOfPoints positions spaced by equal arc length. The first and
		// last points are copied from the path.
		Vector3[] res = new Vector3[numOfPoints];
		
		float pathMagn = iTween.PathLength(path);
		// Example: for a path of length 10 and numOfPoints 5, evenDist is 2.5. The loop fills the
		// slots near 2.5, 5 and 7.5, and the end point goes in the last slot.
		float evenDist = pathMagn / (numOfPoints - 1); // -1 means that we don't count the first point (which is copied directly)
		
		float curLength = evenDist;
		
		Vector3 lastPos = path[0];
		
		res[0] = lastPos; // The first point is copied directly

		Vector3 point;
		float curDist = 0;
		int curIndex = 1;
		
		//Search for a new point with loop
		//Less iterations = faster, thus we don't use while() with until evenDist is reached
		
		int iterations = 1000;
		// Samples the path at i/999 for i from 1 to 999. Each time the running length passes the
		// next multiple of evenDist, that sample is recorded.
		for (int i = 1; i < iterations; i++)
		{
			point = iTween.PointOnPath(path, (float)i / (float)(iterations - 1)); //all points: 0-1
			
			curDist += Vector3.Distance(lastPos, point);
			
			if (curDist > curLength)
			{
				res[curIndex++] = point;
				curLength += evenDist;
			}
			lastPos = point;
		}
		
		res[res.Length - 1] = path[path.Length - 1]; //The last point is copied directly
		return res;
	}

	//Gets percents of each point on path
	//Is optimized for speed, should be called only once
	public static float[] _getPercents(Vector3[] path, Vector3[] points)
	{
		// For each point, scans 1001 samples from 0 to 1 and keeps the percent with the smallest
		// squared distance. It moves to the next point once the distance stops shrinking, so the
		// points must be ordered along the path, as _evenOutPath returns them.
		float[] res = new float[points.Length];
		
		float minDist = float.MaxValue;
		int curIndex = 0;
		int iterations = 1000;
		
		for (int i = 0; i <= iterations; i++) // Iterates path by 1000 steps
		{
			float percent = (float)i / (float)iterations;
			Vector3 pathPoint = iTween.PointOnPath(path, percent);
			
			float dist = (pathPoint - points[curIndex]).sqrMagnitude;
			
			if (dist < minDist) //Stores the closer point
			{
				res[curIndex] = percent;
				minDist = dist;
			}
			else //Goes to next point when the path is going further away
			{
				// The sample that triggers the advance is not compared with the next point;
				// comparison restarts on the following sample.
				curIndex++;
				minDist = float.MaxValue;
			}
		}
		
		return res;
	}
	
	/// <summary>
	/// Each active Animation plays its first clip whose name ends with the postfix. Inactive
	/// objects are skipped, so _activateOnBoom objects, enabled after the boom call, are not
	/// animated by it.
	/// </summary>
	private void _playAnim(string postfix)
	{
		foreach (Animation anim in cachedAnimations)
		{
			if (!anim.gameObject.activeInHierarchy)
				continue;
			
			foreach (AnimationState aS in anim)
			{
				if (aS.name.EndsWith(postfix))
				{
					anim.Play(aS.name);
					break;
				}
			}
		}
	}

	private System.Collections.IEnumerator _sentEventToBottomPanel()
	{
		// Runs as a coroutine on this object, so deactivating it before the delay ends also stops
		// these calls.
		yield return new WaitForSeconds(_sphereUIEventDelay);
		onUnitCollected();
		EoUIRoot.get<MetagameBottomPanel>().fireEvent(MetagameBottomPanel.EVT_UNIT_ADDED);
	}
	
	private void Update()
	{
		if (state == State.Active)
		{
			// Example: with _autoLootIn at 5, an untouched bubble loots itself about five seconds
			// after init.
			_autoLootTimeLeft -= Time.deltaTime;
			
			if (_autoLootTimeLeft <= 0)
			{
				state = State.Destroyed;
			}
		}
	}

    void OnDisable()
    {
        // Stops a pending async load so it does not finish on a pooled, inactive bubble.
        if(_loadUnitCoroutine != null)
        {
            _loadUnitCoroutine.stopCoroutine();
        }
    }

    private void OnEnable()
    {
        // Bypasses the setter, which cannot go back to NotInit, so a reused instance can be
        // initialised again.
        _state = State.NotInit;
        GoHelper.tagForMetagame(gameObject, true);
        
        foreach (Animation animation in cachedAnimations)
        {
            if (animation.clip != null)
            {
                if (animation.clip.name.EndsWith(CREATE_POSTFIX) || animation.clip.name.EndsWith(BOOM_POSTFIX))
                {
                    animation.Stop();
                }
            }
        }
        
        foreach (var obj in _activateOnBoom)
        {
            obj.SetActive(false);
        }
        
        // Recentres the ether and sphere objects that the loot move displaced.
        _etherObject.transform.localPosition = Vector3.zero;
        _sphereObject.transform.localPosition = Vector3.zero;
    }
	
	private void Awake()
	{
		renderQueueSetter = GetComponent<RenderQueueSetter>();
		if (!renderQueueSetter)
			renderQueueSetter = gameObject.AddComponent<RenderQueueSetter>();
		// Reading .material gives this renderer its own material copy, so texture changes do not
		// reach other bubbles; OnDestroy frees that copy.
		_materialInstance = _unitRenderer.material;
	}
	
	private void Start()
	{
		if (_isEditor)
		{
			// With _isEditor set, the create animations play without init.
			_playAnim(CREATE_POSTFIX);
		}
	}
	
	private void OnDestroy()
	{
		if (_materialInstance != null)
		{
			GameObject.Destroy(_materialInstance);
		}
		_materialInstance = null;
	}
}
