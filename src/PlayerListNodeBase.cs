/*
 * A scrollable list node that shows a compact panel and can expand into a larger one. The two
 * panels cross-fade while the node height tweens between smallHeight and bigHeight, and each step
 * is reported through onHeightChanged. Clicking expandCollider expands the node, and the big
 * panel's shrink collider collapses it. currentMode is inferred from which panels are active, and
 * both click handlers act only in Small or Expanded mode, so clicks during a fade are ignored.
 * When no big panel is assigned in the inspector, one is taken lazily from a static pool or the
 * prefab and released once the node is small again or disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using Extensions;

public abstract class PlayerListNodeBase<DType, PType> : ScrollableListNode<DType> where DType : ScrollableItemData where PType : PlayerListNodePanelBase
{
	protected enum Mode
	{
		Small,
		Expanded,
		Transition
	};
	
	/// <summary>
	/// Released panels beyond five are destroyed. Being static in a generic class, the pool is
	/// shared by all nodes with the same type arguments.
	/// </summary>
	private const int MaxPoolSize = 5;
	private static Queue<PType> bigPanelPool = new Queue<PType>();
	/// <summary>
	/// Set once in onAwake: pooling is used only when no big panel was assigned in the inspector.
	/// </summary>
	private bool _useBigPanelPool = false;
	public virtual void onExpandedMode() {}
		
	[SerializeField] protected int smallHeight = 128;
	[SerializeField] protected int bigHeight = 256;
	[SerializeField] private PType _bigPanelPrefab;
	[SerializeField] protected PType _bigPanel;
	[SerializeField] protected PType smallPanel;
	[SerializeField] private UnityEngine.Transform _bigPanelRoot;




	#region State Machine
	[SerializeField] protected float smallPanelFadeOutDuration = 0.2f;
	[SerializeField] protected float smallPanelFadeInDuration	= 0.35f;
	[SerializeField] protected float bigPanelFadeOutDuration		= 0.15f;
	[SerializeField] protected float bigPanelFadeInDuration		= 0.35f;
	[SerializeField] protected float expandDuration					= 0.2f;
	[SerializeField] protected float shrinkDuration					= 0.2f;
	[SerializeField] protected GameObject expandCollider;
	[SerializeField] protected GameObject shrinkCollider;
	#endregion

	#region Tween
	private TweenValue _tweenHeight;
	private TweenColor _tweenColorBig;
	private TweenColor _tweenColorSmall;
	#endregion

	#region Properties
	public PType bigPanel
	{
		get
		{
			// Reading this property can create a panel: it comes from the pool if one is queued,
			// else from the prefab, and is reparented under _bigPanelRoot with a reset transform
			// and left inactive.
			if(_useBigPanelPool && _bigPanel == null && _bigPanelPrefab != null)
			{
				if(bigPanelPool.Count == 0)
				{
					_bigPanel = GameObject.Instantiate (_bigPanelPrefab) as PType;
				}
				else
				{
					_bigPanel = bigPanelPool.Dequeue();
				}
				
				var tranform = _bigPanel.GetComponent<Transform>();
				tranform.parent = _bigPanelRoot;
				tranform.localPosition = Vector3.zero;
				tranform.localScale = Vector3.one;
				tranform.gameObject.SetActive(false);

				// The shrink click handler moves from the previous collider to the new panel's
				// collider, so clicks on the panel now in use reach OnShrinkColliderClick.
				if(shrinkCollider != null)
				{
					var eventListener = getEventListener(shrinkCollider);
					eventListener.onClick -= OnShrinkColliderClick;
				}
				shrinkCollider = _bigPanel.shrinkCollider.gameObject;
				if(shrinkCollider != null)
				{
					var eventListener = getEventListener(shrinkCollider);
					eventListener.onClick += OnShrinkColliderClick;
				}
				
				OnBigPanelAdded(_bigPanel);
			}
			return _bigPanel;
		}
	}
	public override int height { get; protected set; }
	
	protected Mode currentMode
	{
		get
		{
			// Both panels active, or both inactive, reads as Transition, which is the state during
			// a cross-fade.
			if(_bigPanel == null)
				return Mode.Small;
			if(smallPanel == null)
				return Mode.Expanded;
			if( _bigPanel.gameObject.activeInHierarchy == true &&
				smallPanel.gameObject.activeInHierarchy == false )
			{
				return Mode.Expanded;
			}
			else if ( _bigPanel.gameObject.activeInHierarchy == false &&
					  smallPanel.gameObject.activeInHierarchy == true )
			{
				return Mode.Small;
			}
			else
			{
				return Mode.Transition;
			}
		}
	}
	#endregion

	private void RemoveBigPanel()
	{
		if(_useBigPanelPool && _bigPanel != null)
		{
			var big = _bigPanel;
			// Released panels are parented to a per-type scene folder. The reference is kept in
			// big because _bigPanel is cleared before OnBigPanelRemoved runs.
			_bigPanel.transform.parent = Veltelix.Common.SceneFolder.Get("ObjectPool_" + typeof(PType));
			_bigPanel.gameObject.SetActive(false);
			if(bigPanelPool.Count >= MaxPoolSize)
				GameObject.Destroy(_bigPanel.gameObject);
			else
				bigPanelPool.Enqueue(_bigPanel);
			_bigPanel = null;
			if(shrinkCollider != null)
			{
				var eventListener = getEventListener(shrinkCollider);
				eventListener.onClick -= OnShrinkColliderClick;
			}
			shrinkCollider = null;
			OnBigPanelRemoved(big);
		}
	}

	protected virtual void OnBigPanelAdded(PType addedPanel)
	{
		
	}	
	
	protected virtual void OnBigPanelRemoved(PType removedPanel)
	{
		
	}

	protected override void onUpdate ()
	{
		base.onUpdate ();
		
		// Releases the pooled panel once the shrink fade has deactivated it; with an
		// inspector-assigned panel, RemoveBigPanel does nothing.
		if(currentMode == Mode.Small && _bigPanel != null)
		{
			RemoveBigPanel();
		}
	}

	protected virtual void onAvatarLoaded(object param, Texture2D textureData)
	{
		// this == null uses Unity's overloaded check, which catches a node destroyed before its
		// avatar load finished.
		if (( this == null ) || !gameObject.activeInHierarchy ) {
			return;
		}
		// Without a texture both panels fall back to a unit icon. Testing bigPanel goes through
		// the property, so with pooling this can fetch a panel.
		if (!textureData) {
			if (smallPanel) {
				smallPanel.setUnitAvatar();
			}
			if (bigPanel) {
				bigPanel.setUnitAvatar();
			}
		}
		else {

			var playerId = param as string;
			// The loaded texture is applied only while the node is still linked to data.
			if (( linkToData == null ) || ( linkToData.Value == null )) {
				return;
			}

			if (smallPanel) {
				smallPanel.setAvatar(textureData);
			}
			if (bigPanel) {
				bigPanel.setAvatar(textureData);
			}
		}
	}

	#region State Machine
	protected void resetToSmallMode()
	{
		height = smallHeight;

		if(smallPanel)
		{
			smallPanel.gameObject.SetActive(true);
			smallPanel.alpha = 1;
		}
		// Uses the field so that resetting to small never fetches a panel; resetToBigMode goes
		// through the property and may create one.
		if(_bigPanel)
		{
			_bigPanel.alpha = 0;
			_bigPanel.gameObject.SetActive(false);
		}
	}
	protected void resetToBigMode()
	{
		height = bigHeight;

		if(smallPanel)
		{
			smallPanel.gameObject.SetActive(false);
			smallPanel.alpha = 0;
		}
		if(bigPanel)
		{
			bigPanel.gameObject.SetActive(true);
			bigPanel.alpha = 1;
		}
	}
	protected override void onEnable()
	{
		resetToSmallMode();
	}

	protected override void onDisable()
	{
		// Finish callbacks are cleared before the tweens stop, so a pending deactivation does not
		// run later. The big panel is then released.
		if(_tweenColorBig != null)
		{
			_tweenColorBig.onFinished.Clear();
			_tweenColorBig.enabled = false;
		}
		if(_tweenColorSmall != null)
		{
			_tweenColorSmall.onFinished.Clear();
			_tweenColorSmall.enabled = false;
		}
		if(_tweenHeight != null)
		{
			_tweenHeight.onFinished.Clear();
			_tweenHeight.enabled = false;
		}
		RemoveBigPanel();
	}

	protected override void onAwake()
	{
		// Runs before any panel is fetched, so a null field here means the prefab and pool will
		// supply the big panel.
		_useBigPanelPool = _bigPanel == null;
		if ( expandCollider ){
			getEventListener(expandCollider).onClick += onExpandColliderClickHandler;
		}
		if( shrinkCollider != null)
		{
			getEventListener(shrinkCollider).onClick += OnShrinkColliderClick;
		}
	}
	#endregion

	private void OnShrinkColliderClick(GameObject go)
	{
		if(currentMode != Mode.Expanded)
			return;
		// The small panel is turned on first, which puts the node in Transition until the big fade
		// ends and deactivates the big panel; onUpdate then sees Small and releases it.
		smallPanel.gameObject.SetActive(true);
		_tweenColorBig = TweenColor.Begin(bigPanel.gameObject, bigPanelFadeOutDuration, new Color(1f, 1f, 1f, 0));
		_tweenColorSmall = TweenColor.Begin(smallPanel.gameObject, smallPanelFadeInDuration, new Color(1f, 1f, 1f, 1));
		// Height eases from bigHeight to smallHeight, for example 256 to 128 over 0.2 seconds with
		// the defaults, rounded to whole units at each step.
		_tweenHeight = TweenValue.Begin(this.gameObject, shrinkDuration, bigHeight, smallHeight, value => {
			height = Mathf.RoundToInt(value);
			if(onHeightChanged != null)
				onHeightChanged();
		});
		_tweenHeight.method = UITweener.Method.EaseOut;
		EventDelegate.Add(_tweenColorBig.onFinished, delegate
		{
			bigPanel.gameObject.SetActive(false);
		}, true);
	}
	
	private void onExpandColliderClickHandler (GameObject go) {
		if (currentMode != Mode.Small) {
			return;
		}

		// Activating the big panel first, and fetching it when pooled, gives the Transition state
		// for the fade; onExpandedMode runs before the tweens start.
		bigPanel.gameObject.SetActive(true);
		onExpandedMode();
		
		_tweenColorSmall = TweenColor.Begin(smallPanel.gameObject, smallPanelFadeOutDuration, new Color(1f, 1f, 1f, 0));
		_tweenColorBig = TweenColor.Begin(bigPanel.gameObject, bigPanelFadeInDuration, new Color(1f, 1f, 1f, 1));
		_tweenHeight = TweenValue.Begin (gameObject, expandDuration, smallHeight, bigHeight, value => {
			height = Mathf.RoundToInt(value);
			if(onHeightChanged != null)
				onHeightChanged();
		});
		_tweenHeight.method = UITweener.Method.EaseOut;
		// The small panel is switched off only after its fade-out completes, which returns the
		// node to Expanded.
		EventDelegate.Add (_tweenColorSmall.onFinished, delegate
		{
			smallPanel.gameObject.SetActive(false);
		}, true);
	}
}
