/*
 * Shows a single unit model on a pedestal inside a UI form and lets the user spin it by dragging.
 * showUnit loads the unit and pedestal, from the character pool and a prefab in game or from
 * resource paths in the preview editor. It then hides their particle effects, starts an idle
 * animation, makes sure UnitPreviewParameters exists, parents both objects and applies the
 * parameters. hideUnit releases both. Drag handlers wired in onAwake rotate the unit and pedestal
 * together and build momentum, which onUpdate spends after release through spring damping. In
 * editor mode, onUpdate instead reapplies the parameters whenever position or scale change.
 */
using Veltelix.Battle;
using Common;
using Common.Logger;
using UnityEngine;

public class UnitPreviewInstance : UIForm {
		public bool isPreviewEditor;
		public Collider dragCollider;
		public float momentumAmount;
		public float multiplier;
		Plane _plane;
		bool   _pressed;
		GameObject _unitGo;
		UnitPreviewParameters _params;
		GameObject _pedestal;
		static readonly Logger _log = Logger.@get(typeof(UnitPreviewInstance));
		Vector3   _lastPosition;
		Vector3   _lastScale;
		float     _lastRotationX;
		float     _lastRotationY;
		Rect      _viewportRect = new Rect();
		Vector3   _momentum     = Vector3.zero;
		Vector3   _lastPos      = Vector3.zero;
		
		public UnitPreviewParameters getCurrParams() {
				return _params;
		}

		/// <summary>
		/// Runs only when both params and unit exist and, unless forced, when position or scale
		/// differ from the last applied values; a change in rotation alone does not trigger it.
		/// Scaling by Vector3.up keeps only Y, so a position of (2, 1.5, 3) places the unit at (0,
		/// 1.5, 0). Rotation is reset, turned by rotationY, then tilted a fixed 15 degrees.
		/// rotationX is only recorded. The pedestal is reset to the origin at unit scale and given
		/// the unit's rotation, so the two turn as one.
		/// </summary>
		void _setCurrParams(bool force = false) {
				if(_params && _unitGo) {
						if(force || _lastPosition != _params.position || _lastScale != _params.scale) {
								var position = _params.position;
								position.Scale(Vector3.up);
								_unitGo.transform.localPosition = position;
								_unitGo.transform.localScale    = _params.scale;
								_unitGo.transform.localRotation = Quaternion.identity;
								_unitGo.transform.Rotate(Vector3.up,   _params.rotationY, Space.World);
								_unitGo.transform.Rotate(Vector3.left, 15,                  Space.World);
								
								_lastPosition  = _params.position;
								_lastScale     = _params.scale;
								_lastRotationX = _params.rotationX;
								_lastRotationY = _params.rotationY;

								_pedestal.transform.localScale    = Vector3.one;
								_pedestal.transform.localPosition = Vector3.zero;
								
								_pedestal.transform.localRotation = _unitGo.transform.localRotation;						
						}
				}
		}
		
		/// <summary>
		/// Any unit already shown is released first. If the unit cannot be created, the method
		/// returns before params or parenting are touched.
		/// </summary>
		public void showUnit(string prefab) {
				if(_unitGo) {
						hideUnit();
				}

				if (!isPreviewEditor) {
						_unitGo   = EtherWorldCore.CharsPool.CreateFromPool(prefab, Vector3.zero, Quaternion.identity);
						_pedestal = Instantiate(GameConst.GetAnyPrefab(MGObject.FUSION_PEDESTAL)) as GameObject;
				} else {
						ResourcesEx download = new ResourcesEx();
						var unityRes = download.ExLoad(@"bundled_resources\prefabs\unit_prefabs\" + prefab);
						_unitGo = Instantiate(unityRes) as GameObject;
						
						unityRes = download.ExLoad(@"resources\prefabs\unit_card_pedestal");
						_pedestal = Instantiate(unityRes) as GameObject;
				}
				
				if (!_unitGo) {
						_log.Error("Can't get the unit {0}", prefab);
						return;
				}

				if(!_pedestal) {
						_log.Error("Can't get the fusion pedestal");
				}

				GoHelper.setLayerRecursively(_unitGo, gameObject.layer);
				GoHelper.setLayerRecursively(_pedestal, gameObject.layer);

				// Particle systems are switched off so that effects do not play in the preview.
				var effects = _unitGo.GetComponentsInChildren<ParticleSystem>();
				foreach (var effect in effects) {
						effect.gameObject.SetActive(false);
				}

				AnimPlayer animPlayer = _unitGo.GetComponent<AnimPlayer>();
				if (!animPlayer) {
						_log.Error("Can't find an animation player");
				} else {
						// Uses the fusion idle animation when the unit has one and the plain idle
						// otherwise.
						UnitAnim anim = animPlayer     .HasAnim(AnimName.Idle_fusion)? UnitAnim.Idle_fusion: UnitAnim.Idle;
						animPlayer.Play(anim,true);
				}

				// A unit without its own parameters gets a new component filled from the
				// controller's defaults, so params is set from here on.
				_params = _unitGo.GetComponent<UnitPreviewParameters>();
				if(!_params) {
						_params = _unitGo.AddComponent<UnitPreviewParameters>();
						_params.CopyParametersFrom(UnitPreviewController.singleton.defaultParams);
				}
				
				_unitGo.transform  .parent = transform;
				_pedestal.transform.parent = transform;
				
				// Forced, so the first placement happens even when position and scale equal the
				// values recorded for the previous unit.
				_setCurrParams(true);
		}

		/// <summary>
		/// After the skin changes, particle systems are switched off again, matching the state
		/// showUnit leaves.
		/// </summary>
		public void setSkin(Veltelix.BattleLogic.UnitSkinType skinType) {
				UnitBehaviour unitbehi = _unitGo.GetComponent<UnitBehaviour>();
				if (unitbehi) {
						unitbehi.SetSkin(skinType);
						
						var effects = _unitGo.GetComponentsInChildren<ParticleSystem>();
						foreach (var effect in effects) {
								effect.gameObject.SetActive(false);
						}
				}
		}
		
		/// <summary>
		/// In game the unit goes back to the pool and the pedestal is destroyed at the end of the
		/// frame; in the editor both are destroyed at once. The fields are cleared so that later
		/// calls see no unit.
		/// </summary>
		public void hideUnit() {
				if(_unitGo) {
						if(!isPreviewEditor) {
								EtherWorldCore.CharsPool.ReturnToPool(_unitGo);
						} else {
								DestroyImmediate(_unitGo);
						}
						_unitGo = null;
				}
				
				if(_pedestal) {
						if(!isPreviewEditor) {
								Destroy(_pedestal);
						} else {
								DestroyImmediate(_pedestal);
						}
						_pedestal = null;
				}
		}
		
		/// <summary>
		/// On press, stores the hit point and a plane through it along the form's back axis; later
		/// drag positions are projected onto this plane.
		/// </summary>
		void OnPressCollider(bool pressed) {
			if (pressed) {
				_lastPos = UICamera.lastHit.point;
				_plane   = new Plane(transform.rotation * Vector3.back, _lastPos);
			}
			_pressed = pressed;
		}
		
		void OnDragCollider(Vector2 delta) {
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			Ray       ray;
			float distance;
			ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
			if (_plane.Raycast(ray, out distance)) {
				var temp = ray.GetPoint(distance);
				var dragDelta = temp - _lastPos;
				_lastPos = temp;

				// Keeps only the part of the drag along the form's local X axis: it is moved into
				// local space, Y and Z are zeroed, and it is moved back.
				if (dragDelta.x != 0f || dragDelta.y != 0f) {
					dragDelta = transform.InverseTransformDirection(dragDelta);
					dragDelta.Scale(Vector3.right);
					dragDelta = transform.TransformDirection(dragDelta);
				}
				
				// Lerping from m to m + d·k with t = 0.67 gives m + 0.67·d·k. With momentumAmount
				// 100 and a drag of 0.5, this adds 0.5 · 0.01 · 100 · 0.67 = 0.335.
				_momentum      = Vector3.Lerp(_momentum, _momentum + dragDelta * (0.01f * momentumAmount), 0.67f);

				if (_unitGo != null) {
						// Unit and pedestal receive identical rotations so they stay aligned.
						_unitGo  .transform.Rotate(Vector3.up, -1 * dragDelta.x * multiplier);
						_pedestal.transform.Rotate(Vector3.up, -1 * dragDelta.x * multiplier);
						_unitGo  .transform.Rotate(Vector3.left, -1 * dragDelta.y * multiplier, Space.World);
						_pedestal.transform.Rotate(Vector3.left, -1 * dragDelta.y * multiplier, Space.World);
				}
			}
		}

		/// <summary>
		/// While not pressed and momentum is above 0.0001, SpringDampen returns this frame's offset
		/// and shrinks the momentum, and the offset turns both objects. Below that threshold,
		/// momentum is zeroed. The trailing call keeps decaying momentum while pressed or when no
		/// unit is shown.
		/// </summary>
		protected override void onUpdate() {
			if(isPreviewEditor) {
				_setCurrParams();
			} else {
				if (_unitGo && !_pressed) {
						if (_momentum.magnitude > 0.0001f) {
								var offset = NGUIMath.SpringDampen(ref _momentum, 9f, Time.deltaTime);
								_unitGo  .transform.Rotate(Vector3.up, -1 * offset.x * multiplier);
								_pedestal.transform.Rotate(Vector3.up, -1 * offset.x * multiplier);
								_unitGo  .transform.Rotate(Vector3.left, -1 * offset.y * multiplier, Space.World);
								_pedestal.transform.Rotate(Vector3.left, -1 * offset.y * multiplier, Space.World);
								return;
						}
						_momentum = Vector3.zero;
				}
				NGUIMath.SpringDampen(ref _momentum, 9f, Time.deltaTime);
			}
		}

		protected override void onEnable()
		{
			// Forced reapply, so the transforms are placed again each time the form is enabled.
			_setCurrParams(true);
		}

		/// <summary>
		/// Handlers are attached only when dragCollider is assigned; without it, dragging does
		/// nothing.
		/// </summary>
		protected override void onAwake() {
				if (dragCollider) {
						getEventListener(dragCollider).onPress += (go, pressed) => OnPressCollider(pressed);
						getEventListener(dragCollider).onDrag  += (go, delta)   => OnDragCollider(delta);
				}
		}
}
