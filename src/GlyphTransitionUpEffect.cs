/*
 * createEffect spawns the race's glyph transition prefab at the battlefield position for a side
 * and slot, and records the round. Awake keeps one live instance in the static currentEffect by
 * destroying the previous one. Start finds the UI glyph slot for that round and projects it into
 * the battle camera's local space. It then reparents the tweened child under that camera and
 * tweens it there, destroying this object when the tween completes. OnDestroy removes the child,
 * which is no longer in this hierarchy.
 */
using System;
using Common.Logger;
using Veltelix.BattleLogic;
using UnityEngine;


public class GlyphTransitionUpEffect : MonoBehaviour
{
    private static readonly Logger _log = Logger.get( ( typeof( GlyphTransitionUpEffect ) ) );

    public int roundNumber { get; private set; }

    public static GlyphTransitionUpEffect currentEffect { get; private set; }

    public static void createEffect( UnitSide side, UnitPos pos, UnitRace race, int roundNumber )
    {
        var prefab = BattleSettings.Glyph.GetTransitionPrefab( race );
        if ( prefab == null )
        {
            _log.Error( "Glyph transition effect for '{0}' is null", race );
            return;
        }

        var posX = (int)pos;
        // Agressor uses row 1 of WorldPos and every other side uses row 0; the slot enum is the
        // column.
        var side_index = side == UnitSide.Agressor ? 1 : 0;

        var positionX = Veltelix.Battle.BattlefieldView.WorldPos[ side_index , posX ];

        var go = UnityEngine.Object.Instantiate( 
            prefab, 
            positionX , Quaternion.identity) as GlyphTransitionUpEffect;

        // This is set after Awake has run but before Start, so Start sees the round.
        go.roundNumber = roundNumber;
    }

    [SerializeField]
    private GameObject _objectToTween;

    [SerializeField]
    private float _startTweenDelay;
    [SerializeField]
    private float _tweenDuration;

    private void Awake()
    {
        if ( currentEffect != null )
        {
            Destroy( currentEffect.gameObject );
        }

        currentEffect = this;
    }

    private void Start()
    {
        var resourcePanel = EoUIRoot.get<ResourcesPanel>();

        // Rounds are 1-based: round 1 maps to slot 0. Out-of-range rounds return early, with no
        // tween and no self-destroy.
        if ( roundNumber - 1 < 0 || roundNumber - 1 >= resourcePanel.glyphQueueSlots.Count )
        {
            return;
        }

        var slot = resourcePanel.glyphQueueSlots[ roundNumber - 1 ];

        var p = slot.transform.position;

        // The slot's screen point under the UI camera is reused as a screen point for the unit
        // bubble camera.
        var screen = EoUIRoot.uiCamera.WorldToScreenPoint( p );

        // Creating plane from UnityEngine
        var pl = new UnityEngine.Plane(
            -Battle.arenaMain.EoCamera.UnitBubbleCamera.transform.forward,
            UnityEngine.Vector3.zero );

        var t = Battle.arenaMain.EoCamera.transform;

        var ray = Battle.arenaMain.EoCamera.UnitBubbleCamera.ScreenPointToRay( screen );

        float dist;
        // If the ray misses the plane, the target falls back to the world origin.
        var point = pl.Raycast( ray, out dist ) ? ray.GetPoint( dist ) : Vector3.zero;

        // The target is made local to the camera transform, because the tween runs in Space.Self
        // once the object is its child.
        point = t.InverseTransformPoint( point );

        // After this the object no longer leaves with this hierarchy, hence the explicit Destroy
        // in OnDestroy.
        _objectToTween.transform.parent = t;

        Action destroy = () => { Destroy( gameObject ); };
        TgTween.MoveTo(
            _objectToTween.transform,
            point,
            _tweenDuration,
            _startTweenDelay,
            false,
            Space.Self,
            null,
            null,
            destroy
            );
    }

    private void OnDestroy()
    {
        if ( _objectToTween != null )
        {
            Destroy( _objectToTween );
        }
    }
}
