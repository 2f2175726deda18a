using UnityEngine;

/// <summary>
/// Event listener for UIForm.
/// Sends event to UIWindow only if not isLocked and GameObject hierarchy activity is true.
/// Use UIFormEventListener.Get( window, go ) to assign events from UIWidgets.
/// </summary>

public class UIFormEventListener : UIEventListener
{
	/// <summary>
	/// This is set only through Get. A listener added by other means has a null form and will throw
	/// on its first event.
	/// </summary>
	private UIForm mForm;

	protected override void OnSubmit()
	{
		// Every handler applies the same gate. Events are dropped, not queued, while the form is
		// locked or inactive.
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnSubmit();
		}
	}

	protected override void OnClick()
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnClick();
		}
	}

	protected override void OnDoubleClick()
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnDoubleClick();
		}
	}

	protected override void OnHover( bool isOver )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnHover( isOver );
		}
	}

	protected override void OnPress( bool isPressed )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnPress( isPressed );
		}
	}

	protected override void OnSelect( bool selected )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnSelect( selected );
		}
	}

	protected override void OnScroll( float delta )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnScroll( delta );
		}
	}

	protected override void OnDrag( Vector2 delta )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnDrag( delta );
		}
	}

	protected override void OnDrop( GameObject go )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnDrop( go );
		}
	}

	protected override void OnInput( string text )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnInput( text );
		}
	}

	protected override void OnKey( KeyCode key )
	{
		if ( !mForm.isLocked && Common.GoHelper.ui_isActive( mForm ) )
		{
			base.OnKey( key );
		}
	}

	/// <summary>
	/// Returns the <see cref="UIFormEventListener"/> which should be added to the given game object.
	/// </summary>
	/// <example>
	/// UIFormEventListener.Get( window, myButtonGo ).onClick = ( go ) => Debug.Log( "Clicked");
	/// </example>
	public static UIFormEventListener Get( UIForm window, GameObject go )
	{
		// Reuses an existing listener on the object. Calling Get again from another form rebinds
		// it, so the last caller's form decides the gating.
		UIFormEventListener listener = go.GetComponent< UIFormEventListener >();

		if ( listener == null )
			listener = go.AddComponent< UIFormEventListener >();

		listener.mForm = window;
		return listener;
	}
}
