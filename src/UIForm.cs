using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;

/// <summary>
/// View controller. Manages a single UI window.
/// </summary>
public class UIForm : IgnoreTimeScale
{
	#region Nested type: Event

	/// <summary>
	/// Describes UI event.
	/// </summary>
	public struct Event
	{
		/// <summary>
		/// Equality and hashing use both the kind and the name, so a custom event named "FORM_SHOW"
		/// is not equal to showEvent.
		/// </summary>
		private Type _type;

		/// <summary>
		/// Creates a custom UI event.
		/// </summary>
		/// <param name="serializedName">An event name as in GD</param>
		public Event(string serializedName)
			: this(Type.Custom, serializedName) {}

		/// <summary>
		/// These are mutable static fields, and reassigning one changes which event every caller
		/// compares against.
		/// </summary>
		public static Event showEvent = new Event(Type.Show, "FORM_SHOW");
		public static Event hideEvent = new Event(Type.Hide, "FORM_HIDE");

		public static Event updateGUIEvent = new Event(Type.UpdateContent, "FORM_UPDATE_CONTENT");
		public static Event invalid = new Event(Type.Invalid, string.Empty);
		public static Event chatUpdate = new Event(Type.ChatUpdate, "CHAT_UPDATE");

		public string serializedName { get; private set; }

		/// <summary>
		/// Gets UI event by custom name.
		/// </summary>
		/// <param name="serializedName">An event name as in GD</param>
		/// <returns>UI event</returns>
		public static Event get(string serializedName)
		{
			return new Event(serializedName);
		}

		private Event(Type type, string serializedName)
		{
			_type = type;
			this.serializedName = serializedName;
		}

		/// <summary>
		/// This must stay consistent with Equals. Two events that are equal have the same type and
		/// the same name, so they also get the same hash, which the HashSet of registered events
		/// relies on.
		/// </summary>
		public override int GetHashCode()
		{
			return _type.GetHashCode() ^ serializedName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj is Event && Equals((Event) obj);
		}

		public bool Equals(Event other)
		{
			return _type == other._type
				&& serializedName == other.serializedName;
		}

		public override string ToString()
		{
			// UpdateContent and ChatUpdate fall through to the default case. That case logs an
			// error and returns null, so ToString returns null for these kinds.
			switch ( _type )
			{
				case Type.Show:
					return "ShowEvent";
				case Type.Hide:
					return "HideEvent";
				case Type.Invalid:
					return "InvalidEvent";
				case Type.Custom:
					return string.Format("CustomEvent ( {0} ) ", serializedName);
				default:
					_log.Error("Unknown event type: {0}", _type);
					return null;
			}
		}

		public static bool operator==( Event x, Event y )
		{
			return x.Equals( y );
		}

		public static bool operator!=( Event x, Event y )
		{
			return !( x == y );
		}

		/// <summary>
		/// UI event types
		/// </summary>
		private enum Type
		{
			Show,
			Hide,
			OnLoad,
			UpdateContent,
			Custom,
			Invalid,
			ChatUpdate,
		}
	}

	#endregion

	public enum SampleMethod
	{
		FirstFrame,
		LastFrame
	}

	protected new UnityEngine.Transform cachedTransform
	{
		get
		{
			if ( _cachedTransform == null )
				_cachedTransform = GetComponent< UnityEngine.Transform >();
			return _cachedTransform;
		}
	}

	/// <summary>
	/// A form counts as locked if any ancestor is locked. Overrides add their own condition, and
	/// input through UIFormEventListener is dropped while this is true.
	/// </summary>
	public virtual bool isLocked
	{
		get { return ( parent && parent.isLocked ); }
	}

	[SerializeField]
	[HideInInspector]
	private bool _inheritSaturate;

	[UnityEngine.HideInInspector]
	[SerializeField]
	private UIForm _parentParamObjReplacement;

	[UnityEngine.SerializeField]
	[HideInInspector]
	private bool _staticPosition;

	[SerializeField]
	[HideInInspector]
	private bool _staticRotation = true;

	[SerializeField]
	[HideInInspector]
	private bool _staticScale;

	[SerializeField]
	[HideInInspector]
	private Color _color = Color.white;

	[SerializeField]
	[HideInInspector]
	private float _saturate = 1;

	[SerializeField]
	[HideInInspector]
	private bool _inheritColor = true;

	[SerializeField]
	private List< GameObject > _boundsWidgets;

	/// <summary>
	/// When set, traverseTree rebuilds the caches only on its first call. Later calls keep the
	/// child, widget and animation lists as they were.
	/// </summary>
	[SerializeField]
	private bool _traverseOnce;

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get( typeof ( UIForm ), false );

	/// <summary>
	/// This is set by the parent's traverseTree, not by the transform hierarchy. It stays null
	/// until some ancestor form has traversed.
	/// </summary>
	protected UIForm parent;
	protected int traverseCount;

	#region staticPosition
	public bool staticPosition
	{
		get { return _staticPosition; }
		set
		{
			_staticPosition = value;
			propagateStatic();
		}
	}
	#endregion

	#region staticRotation
	public bool staticRotation
	{
		get { return _staticRotation; }
		set
		{
			_staticRotation = value;
			propagateStatic();
		}
	}
	#endregion

	#region staticScale
	public bool staticScale
	{
		get { return _staticScale; }
		set
		{
			_staticScale = value;
			propagateStatic();
		}
	}
	#endregion

	#region inheritColor
	public bool inheritColor
	{
		get { return _inheritColor; }
		set
		{
			_inheritColor = value;
			propagateColor();
		}
	}

	public Color color
	{
		get { return _color; }
		set
		{
			if ( _color != value )
			{
				_color = value;
				propagateColor();
			}
		}
	}

	public Color finalColor_value { get; protected set; }

	public float alpha
	{
		get { return color.a; }
		set { color = new Color( color.r, color.g, color.b, value ); }
	}

	public float finalAlpha
	{
		get { return finalColor_value.a; }
	}

	#endregion

	#region inheritSaturate

	public bool inheritSaturate
	{
		get { return _inheritSaturate; }
		set
		{
			_inheritSaturate = value;
			propagateColor();
		}
	}

	public float saturate
	{
		get { return _saturate; }
		set
		{
			// The assignment is guarded but propagation is not, so assigning the same value still
			// reapplies colour to the whole subtree.
			if ( _saturate != value )
			{
				_saturate = value;
			}
			propagateColor();
		}
	}

	public float finalSaturate_value { get; protected set; }

	#endregion

	public bool finalStaticPosition { get; protected set; }
	public bool finalStaticRotation { get; protected set; }
	public bool finalStaticScale { get; protected set; }
	public int depth { get; set; }
	public static readonly int DEFAULT_DEPTH = 0;

	/// <summary>
	/// Counts cached animations, optionally including the children's counts. The count reflects the
	/// last traverseTree, not the live hierarchy.
	/// </summary>
	public int getCachedAnimationsCount(bool recursively)
	{
		int cachedCount = cachedAnimations.Count;
		if ( recursively )
			foreach ( UIForm child in cachedChilds )
				cachedCount += child.getCachedAnimationsCount( true );

		return cachedCount;
	}

	/// <summary>
	/// Parents parameters (inheritance) will be taken from here instead of <see cref="parent"/>.
	/// </summary>
	public UIForm parentParamObjReplacement
	{
		get { return _parentParamObjReplacement; }
		set
		{
			// The back-link must be moved before the field changes, so the old source stops
			// pushing colour updates to this form and the new source starts.
			_onParentParamObjReplacementSet( _parentParamObjReplacement, value );
			_parentParamObjReplacement = value;

			propagateColor();
		}
	}

	private void _onParentParamObjReplacementSet( UIForm currValue, UIForm newValue )
	{
		if ( currValue )
		{
			currValue._replacementChilds.RemoveAll( x => x == this );
		}

		if ( newValue )
		{
			newValue._replacementChilds.Add( this );
		}
	}

	/// <summary>
	/// Used only for colour and saturation. Static flags and depth always come from parent.
	/// </summary>
	private UIForm _getParentParamObj()
	{
		return parentParamObjReplacement != null ? parentParamObjReplacement : parent;
	}

	#region cached objects
	protected List< UIForm > cachedChilds = new List< UIForm >();
	protected List< UIPanel > cachedPanels = new List< UIPanel >();
	protected List< UIWidget > cachedWidgets = new List< UIWidget >();
	protected List< UIWindowAnimation > cachedAnimations = new List< UIWindowAnimation >();
	protected List< UIWindowParticles > cachedParticles = new List< UIWindowParticles >();
	protected List< UIWindowSound > cachedSounds = new List< UIWindowSound >();
	private UnityEngine.Transform _cachedTransform;
	#endregion

	protected MyCoroutine playAnimationQueueCoroutine;
	protected Queue< Event > playAnimationQueue = new Queue< Event >();

	/// <summary>
	/// Starts at MinValue and null so the first Update always sees a change and performs the
	/// initial traverse and propagation.
	/// </summary>
	private float _lastSaturate = float.MinValue;
	private Color? _lastColor;
	/// <summary>
	/// These are forms that use this form as parentParamObjReplacement. propagateColor also walks
	/// them, so they follow this form's colour even outside its hierarchy.
	/// </summary>
	private List< UIForm > _replacementChilds = new List< UIForm >();

	private HashSet< Event > _events = new HashSet< Event >();

	/// <summary>
	/// Registers an event. Call this only in an implementation of the <see cref="onInitEvents"/> method.
	/// </summary>
	/// <param name="evt">UI event to register</param>
	/// <returns>Registered UI event</returns>
	protected Event registerEvent( Event evt )
	{
		// Registration outside onInitEvents is refused. The event is returned unchanged but is not
		// added to _events.
		if ( !_isInitializingEvents )
		{
			_log.Error( "Events can only be registered inside an implementation of the UIForm.onInitEvents( ) method" );
			return evt;
		}

		_events.Add( evt );
		return evt;
	}

	bool _isInitializingEvents;

	/// <summary>
	/// The flag is set only while onInitEvents runs, which is what registerEvent checks. An
	/// exception in onInitEvents leaves the flag true.
	/// </summary>
	private HashSet< Event > _initEvents()
	{
		_isInitializingEvents = true;
		onInitEvents();
		_isInitializingEvents = false;
		return _events;
	}

	public virtual void applyColor()
	{
		UIForm parentParamObj = _getParentParamObj();

		// Colour is multiplied per channel. For example, a parent final alpha of 0.5 and our alpha
		// of 0.5 give a final alpha of 0.25. With inheritance off, or with no source, the form's
		// own value is used.
		finalColor_value = inheritColor && parentParamObj != null ? parentParamObj.finalColor_value * color : color;
		finalSaturate_value = inheritSaturate && parentParamObj != null ? parentParamObj.finalSaturate_value * saturate : saturate;
	}

	public void propagateColor()
	{
		// The parent's final values must be computed before the children read them, so this form
		// is applied first, then the children.
		applyColor();

		foreach ( UIForm child in cachedChilds )
			child.propagateColor();

		foreach ( UIForm child in _replacementChilds )
			child.propagateColor();
	}


	/// <summary>
	/// Depth is copied down from the parent and pushed to each cached panel's formDepth. Children
	/// therefore always end up with the root's depth.
	/// </summary>
	public void propagateDepth()
	{
		if ( parent )
			depth = parent.depth;

		for ( int iChild = 0; iChild < cachedChilds.Count; iChild++ )
			cachedChilds[ iChild ].propagateDepth();

		for ( int iPanel = 0; iPanel < cachedPanels.Count; iPanel++ )
			cachedPanels[ iPanel ].formDepth = depth;
	}

	/// <summary>
	/// Belürendő a <see cref="UIForm"/>, hogy az éppen megjelenített UI-on belül statikusnak kell-e számítania.
	/// </summary>
	public void applyStatic()
	{
		// A static flag is inherited with OR: once an ancestor is static, no descendant can turn
		// that flag off.
		finalStaticPosition = ( !parent ) ? staticPosition : parent.finalStaticPosition || staticPosition;
		finalStaticRotation = ( !parent ) ? staticRotation : parent.finalStaticRotation || staticRotation;
		finalStaticScale = ( !parent ) ? staticScale : parent.finalStaticScale || staticScale;
	}

	/// <summary>
	/// Belürendő a <see cref="UIForm"/>, hogy az éppen megjelenített UI-on belül statikusnak kell-e számítania. (hierarchian továbbadva)
	/// </summary>
	public void propagateStatic()
	{
		applyStatic();
		foreach ( UIForm child in cachedChilds )
			child.propagateStatic();
	}

	/// <summary>
	/// Call this within the editor if the depth of a form is changed
	/// </summary>
	public void refreshPanels()
	{
		foreach ( UIPanel panel in cachedPanels )
			panel.Refresh();
	}

	/// <summary>
	/// Meghívja az összes<see cref="UIWidget"/>  <see cref="UIWidget.CreatePanel()"/> és <see cref="UIWidget.ParentHasChanged()"/> és <see cref="UIWidget.MarkAsChanged"/> eljárását.
	/// </summary>
	public void invalidateWidgets()
	{
		foreach ( var widget in cachedWidgets )
		{
			widget.CreatePanel();
			widget.ParentHasChanged();
			widget.MarkAsChanged();
		}

		foreach ( var child in cachedChilds )
			child.invalidateWidgets();
	}

	/// <summary>
	/// Kiszámítja a <see cref="UIForm"/> objektum méretét(Bound) . Ha nincsen <see cref="UIForm._boundsWidgets"/> widget definiálva, akkor az összes Bounds-okat tartalmaz. 
	/// </summary>
	public Bounds getBounds()
	{
		// If the list is empty, the bounds of the whole form are used. Otherwise only the listed
		// widgets are combined. _boundsWidgets must be non-null.
		if ( _boundsWidgets.Count == 0 )
		{
			return NGUIMath.CalculateRelativeWidgetBounds( EoUIRoot.instance.transform, base.transform );
		}

		// The first widget's bounds seed the result. Encapsulating into a default Bounds would
		// wrongly include the origin.
		Bounds bTmp = new Bounds();
		for ( int iBoundWidget = 0; iBoundWidget < _boundsWidgets.Count; iBoundWidget++ )
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds( EoUIRoot.instance.transform, _boundsWidgets[ iBoundWidget ].transform
			);

			if ( iBoundWidget == 0 )
				bTmp = b;
			else
				bTmp.Encapsulate( b );
		}

		return bTmp;
	}
	/// <summary>
	/// Elindítja ezt a <see  cref="UIForm">view</see> -t és az összes gyermek <see cref="UIForm">view</see> -jának animációját
	/// </summary>
	/// <param name="evt">A kézbesíteni kívánt esemény</param>
	/// <param name="args">Felbontott objektum lista</param>
	public void fireEvent( Event evt, params object[] args )
	{
		// Inactive forms receive nothing, and an inactive child's whole subtree is skipped.
		// Animations play non-recursively here because each child is reached by its own fireEvent.
		if ( ui_isActive( this ) )
		{
			onEvent( evt, args );
			playAnimation( evt, false );
			foreach ( UIForm child in cachedChilds )
				if ( ui_isActive( child ) )
					child.fireEvent( evt, args );
		}
	}

	Queue< Transform > localVar_traverseTreeQueue = new Queue< Transform >( );

	/// <summary>
	/// Invalidates <see cref="UIForm"/> cache.
	/// 
	/// 	<see cref="UIForm">Child view</see> -ok is bejárásra kerülnek, és a <see cref="UIForm.parent"/> be lesz állítva.
	/// </summary>
	public void traverseTree()
	{
		// Breadth-first walk. It stops at every nested UIForm, hands that subtree to the child's
		// own traverseTree, and does not descend below it.
		if ( _traverseOnce && traverseCount > 0 )
			return;

		traverseCount += 1;

		this.localVar_traverseTreeQueue.Clear();

		cachedChilds.Clear();
		cachedPanels.Clear();
		cachedWidgets.Clear();
		cachedAnimations.Clear();
		cachedParticles.Clear();
		cachedSounds.Clear();

		// Events are re-registered on every traversal, so onInitEvents must be repeatable.
		_events.Clear();

		_initEvents();

		Queue< Transform > localVar_traverseTreeQueue = this.localVar_traverseTreeQueue;
		localVar_traverseTreeQueue.Enqueue( cachedTransform );

		while ( localVar_traverseTreeQueue.Count > 0 )
		{
			UnityEngine.Transform t = localVar_traverseTreeQueue.Dequeue();

			Component[] components = t.GetComponents<Component>();

			UIForm			form			= null;
			UIPanel			panel			= null;
			UIWidget		widget			= null;
			UIWindowAnimation	anim		= null;
			UIWindowParticles	particle	= null;
			UIWindowSound		sound		= null;

			bool	hasForm		= false;
			bool	hasPanel	= false;
			bool	hasWidget	= false;
			bool	hasAnim		= false;
			bool	hasParticle	= false;
			bool	hasSound	= false;

			for( int iComponent = 0; iComponent < components.Length; iComponent++ )
			{
				Component component = components[ iComponent ];

				// The else-if chain takes at most one role per component. Only the first component
				// of each kind on a GameObject is cached.
				if( !hasForm && component is UIForm )
				{
					form	= ( UIForm ) component;
					hasForm	= true;
				}
				else if( !hasPanel && component is UIPanel )
				{
					panel	= ( UIPanel ) component;
					hasPanel = true;

				}
				else if( !hasWidget && component is UIWidget )
				{
					widget		= ( UIWidget ) component;
					hasWidget	= true;

					// UIWindowParticles is detected only inside the widget branch. A particle
					// component is picked up only if it is also the first UIWidget on its object.
					if( !hasParticle && component is UIWindowParticles )
					{
						particle		= ( UIWindowParticles ) component;
						hasParticle		= true;
					}
				}
				else if( !hasAnim && component is UIWindowAnimation )
				{
					anim		= ( UIWindowAnimation ) component;
					hasAnim		= true;
				}
				else if( !hasSound && component is UIWindowSound )
				{
					sound		= ( UIWindowSound ) component;
					hasSound	= true;
				}
			}

			// The start transform holds this form itself, so it falls to the else branch and its
			// own components and children are collected.
			if( hasForm && form != this )
			{
				cachedChilds.Add(form);

				form.parent = this;
				// The child needs parent, depth and final colour and static values set before its
				// own traversal, so its subtree inherits current values.
				form.depth = this.depth;

				form.applyColor();
				form.applyStatic();

				form.traverseTree();
			}
			else
			{
				if( hasPanel )
				{
					cachedPanels.Add(panel);
					panel.form = this;
				}

				if( hasWidget )
				{
					cachedWidgets.Add(widget);
					widget.form = this;
				}

				if( hasAnim )
				{
					cachedAnimations.Add(anim);
				}

				if ( hasParticle )
				{
					cachedParticles.Add(particle);
				}

				if ( hasSound )
				{
					cachedSounds.Add(sound);
				}

				for( int iChild = 0; iChild < t.childCount; iChild++ )
				{
					localVar_traverseTreeQueue.Enqueue(t.GetChild(iChild));
				}
			}
		}
	}

	/// <summary>
	/// Animáció mintavételezés végrehajtása , melynek köre ez a <see cref="UIForm"/> és a gyermek animációk.
	///  </summary>
	/// <param name="method">A mintavétel kezdő és végpontjai</param>
	protected void validateBySampling( UIWindow.ValidationMethod method )
	{
		if ( method == UIWindow.ValidationMethod.None )
			return;

		switch ( method )
		{
			case UIWindow.ValidationMethod.SampleShowAnimationFirstFrame:
				sampleAnimation( Event.showEvent, SampleMethod.FirstFrame );
				break;
			case UIWindow.ValidationMethod.SampleHideAnimationFirstFrame:
				sampleAnimation( Event.hideEvent, SampleMethod.FirstFrame );
				break;
			case UIWindow.ValidationMethod.SampleShowAnimationLastFrame:
				sampleAnimation( Event.showEvent, SampleMethod.LastFrame );
				break;
			case UIWindow.ValidationMethod.SampleHideAnimationLastFrame:
				sampleAnimation( Event.hideEvent, SampleMethod.LastFrame );
				break;
		}
	}

	/// <summary>
	/// Animáció mintavételezés végrehajtása , melynek köre ez a <see cref="UIForm"/> és a gyermek animációk.
	///  </summary>
	/// <param name="evt">An esemény mintavételezhető</param>
	/// <param name="method">A mintavétel kezdő és végpontjai</param>
	/// <param name="recursive">Recursively sample children animations?</param>
	public void sampleAnimation( Event evt, SampleMethod method = SampleMethod.FirstFrame, bool recursive = true )
	{
		// Sampling cancels any queued animations first, so a running queue cannot overwrite the
		// sampled pose.
		clearAnimationQueue();

		foreach ( UIWindowAnimation anim in cachedAnimations )
			if ( anim )
				anim.sampleEvent( evt, method == SampleMethod.FirstFrame ? 0f : 1f );

		if( recursive )
			foreach( UIForm child in cachedChilds )
				if( child )
				child.sampleAnimation( evt, method );
	}

	/// <summary>
	///  Az animáció lejátszása ebben a <see cref="UIForm"/> és annak gyermekei																										  
	/// </summary>
	/// <param name="evt">Az esemény lejátszása</param>
	/// <param name="recursive">Hangsugárzó-e a tudat a gyereknek?</param>
	/// <param name="clearQueue">Eltávolítja az összes várakozó animációt?</param>
	public float playAnimation( Event evt, bool recursive = true, bool clearQueue = true )
	{
		// This form's own duration is the longest of its animations, and each child's duration
		// is compared with it. The result is the longest time over the tree. For example,
		// own 0.5s plus children of 0.3s and 0.2s returns 0.5s.
		float longestAnimDuration = 0.0f;

		foreach( UIWindowAnimation anim in cachedAnimations )
			if ( anim )
				longestAnimDuration = Mathf.Max( anim.onEvent( evt ), longestAnimDuration );

		foreach( UIWindowParticles particle in cachedParticles )
			if ( particle )
				particle.onEvent( evt );

		foreach( UIWindowSound sound in cachedSounds )
			sound.onEvent( evt );

		// The queue is cleared only when this form actually started a non-zero animation. Events
		// without animations leave queued ones intact.
		if( clearQueue && longestAnimDuration > 0 )
			clearAnimationQueue();

		if( recursive )
			foreach( UIForm child in cachedChilds )
				if ( child )
					longestAnimDuration = Mathf.Max( longestAnimDuration, child.playAnimation(evt, recursive, clearQueue) );

		return longestAnimDuration;
	}

	/// <summary>
	/// Indítsa el a <see cref="UIForm"/> animációját ebben a sorrendben, ahogyan be lett küldve neki.
	/// </summary>
	/// <param name="evt">Az esemény kerül figyelésre</param>
	public void queueAnimation( Event evt )
	{
		// The handler drains the shared queue, so a new coroutine starts only when none is
		// running.
		playAnimationQueue.Enqueue( evt );

		if ( playAnimationQueueCoroutine == null || playAnimationQueueCoroutine.isStopped )
		{
			playAnimationQueueCoroutine = this.StartCoroutineExt(_queueAnimationHandler());
		}
	}

	/// <summary>
	/// Adja vissza az aktuális animáció hosszát és beágyazott formái(s) esemény.
	/// </summary>
	/// <param name="evt">Esemény </param>
	public float getAnimationLength( Event evt )
	{
		float longestDuration = 0f;

		foreach ( UIWindowAnimation anim in cachedAnimations )
			longestDuration = Mathf.Max( longestDuration, anim.getAnimationDuration( evt ) );

		foreach ( UIForm child in cachedChilds )
			longestDuration = Mathf.Max( longestDuration, child.getAnimationLength( evt ) );

		return longestDuration;
	}

	/// <summary>
	/// Folytat esemény-sor a <see cref="UIForm"/> formák, amíg a sor üres lesz való.
	/// </summary>
	private IEnumerator _queueAnimationHandler()
	{
		// Each queued event waits for playAnimation's longest duration before the next one plays.
		// The queue is played with clearQueue false so it does not cancel itself.
		while ( playAnimationQueue.Count > 0 )
			yield return new WaitForSeconds( playAnimation( playAnimationQueue.Dequeue(), clearQueue: false ) );
	}

	/// <summary>
	/// Animation is playing in this <see  cref="UIForm"/> or its childrens.
	/// </summary>

	public bool isAnimationPlaying()
	{
		foreach( UIWindowAnimation anim in cachedAnimations )
			if ( anim != null && anim.isPlaying() )
				return true;


		foreach ( UIForm child in cachedChilds )
			if ( child != null && child.isAnimationPlaying() )
				return true;

		return false;
	}

	/// <summary>
	/// Eltávolítja a várakozó bejelentette a <see cref="UIForm"/> és annak gyermekei.
	/// </summary>
	public void clearAnimationQueue()
	{
		if( playAnimationQueueCoroutine != null )
			playAnimationQueueCoroutine.stopCoroutine();

		playAnimationQueue.Clear();
	}

	/// <summary>
	/// Ugrani minden animációt ebben a <see cref="UIForm"/>  és a gyerekek.
	/// </summary>
	protected void skipAnimation()
	{
		foreach( UIWindowAnimation anim in cachedAnimations )
			anim.onSkip();

		foreach ( UIWindowParticles particle in cachedParticles ) {
			if ( particle == null ) continue;
			particle.onSkip();
		}

		foreach ( UIForm child in cachedChilds )
			child.skipAnimation();
	}

	/// <summary>
	/// Igazítások végrehajtása.
	/// </summary>
	protected void applyAligners()
	{
		foreach( UICentrer_old align in GetComponentsInChildren< UICentrer_old >() )
			align.align();
	}

	/// <summary>
	/// Applies <see cref="UIGrid"/> style tables.
	/// </summary>
	protected void applyTables()
	{
		foreach( UIGrid table in GetComponentsInChildren< UIGrid >() )
			if( table.enabled )
				table.Reposition();

		foreach( UITable table in GetComponentsInChildren< UITable >() )
			if( table.enabled )
				table.Reposition();
	}

	protected List< Vector3 > getPathScreenPoints( IEnumerable< UnityEngine.Transform > transforms )
	{
		List< Vector3 > points = new List< Vector3 >();
		foreach ( UnityEngine.Transform t in transforms )
			points.Add( EoUIRoot.uiCamera.WorldToScreenPoint( t.position ) );
		return points;
	}

	/// <summary>
	/// Called every frame from Update().
	/// </summary>
	protected virtual void onUpdate() {}

	/// <summary>
	/// Frissíti a a <see cref="UIForm"/> rétegeket, miután Update() az összes Alterátum már elhívásra került.
	/// </summary>
	protected virtual void onLateUpdate() {}

	protected virtual void onAwake() {}
	protected virtual void onStart() {}
	protected virtual void onEnable() {}
	protected virtual void onDisable() {}

		/// <summary>
	/// Hívásra kerül, ezeket a eseményeket <see cref="registerEvent"/> a <see cref="UIForm"/> alkalmazásában.
	/// </summary>
	protected virtual void onInitEvents() {}

	protected virtual void onEvent( Event evt, params object[] args ) {}

	protected virtual void Awake()
	{
		if( parentParamObjReplacement != null )
		{
			_onParentParamObjReplacementSet( parentParamObjReplacement, parentParamObjReplacement );
		}

		onAwake();
	}

	protected void Start() {		
		onStart();
	}


	protected sealed override void OnEnable()
	{
		base.OnEnable();

		// Queued animations from before the disable are dropped so they do not replay when the
		// form is enabled again.
		clearAnimationQueue();

		onEnable();
	}

	protected void OnDisable()
	{
		onDisable();
	}

	protected void Update()
	{
		UpdateRealTimeDelta();

		// Colour propagation runs only on frames where colour or saturation changed. The first
		// such frame also builds the caches if nothing has traversed this form yet.
		if ( _lastColor == null || _lastColor != this.color || _lastSaturate != this.saturate )
		{
			if ( traverseCount == 0 )
			{
				traverseTree();
			}

			_lastColor = this.color;
			_lastSaturate = this.saturate;
			propagateColor();
		}

		onUpdate();
	}

	protected void LateUpdate()
	{
		onLateUpdate();
	}


	protected UIFormEventListener getEventListener( GameObject go )
	{
		return UIFormEventListener.Get( this, go );
	}

	protected UIFormEventListener getEventListener( Component c )
	{
		return getEventListener( c.gameObject );
	}

	protected UIFormEventListener getEventListener()
	{
		return getEventListener( base.gameObject );
	}

	protected static void ui_setActiveRec( GameObject go, bool active )
	{
		GoHelper.ui_setActiveRec( go, active );
	}

	protected static void ui_setActiveRec( Component component, bool active )
	{
		GoHelper.ui_setActiveRec( component, active );
	}

	protected static bool ui_isActive( MonoBehaviour mono )
	{
		return GoHelper.ui_isActive( mono );
	}

	public void checkAndSetActiveRec( bool active )
	{
		// This compares against the component's enabled flag but applies the change recursively to
		// the GameObject.
		if ( this.enabled != active )
		{
			ui_setActiveRec( this, active );
		}
	}

}
