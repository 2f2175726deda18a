/*
 * Plays configurable visual reactions on a unit when its status conditions change. AttachTo copies
 * a template's triggers onto the unit's GameObject and subscribes the copy to the unit's status
 * and kill events. Each TriggerData checks an event against its own type and condition and, on a
 * match, arms its actions. Armed actions count down in Update and then run one of four kinds: swap
 * a renderer's shader, play a clip, spawn a following object, or destroy a spawned one. Spawned
 * objects are shared across one component through an identifier-keyed dictionary.
 */
using System.Collections.Generic;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Effects {
	public class UnitConditionTrigger : MonoBehaviour {
		#region public

		/// <summary>
		/// Forwards to every trigger, but only triggers that wait for additions of exactly this
		/// condition arm their actions. The unit argument is not used.
		/// </summary>
		public void OnUnitConditionAdded(IUnit unit, UnitCondition condition) {
			if (m_ignoreNewEvents) return;
			foreach (var triggerData in m_triggersData) {
				triggerData.OnConditionAdded(condition);
			}
		}

		public void OnUnitConditionUpdated(IUnit unit, UnitCondition condition) {
			if (m_ignoreNewEvents) return;
			foreach (var triggerData in m_triggersData) {
				triggerData.OnConditionUpdated(condition);
			}
		}

		public void OnUnitConditionRemoved(IUnit unit, UnitCondition condition) {
			if (m_ignoreNewEvents) return;
			foreach (var triggerData in m_triggersData) {
				triggerData.OnConditionRemoved(condition);
			}
		}

		/// <summary>
		/// Cancels and disposes every pending action, then ignores condition events until the next
		/// Update clears the flag, so status changes raised in the same frame as the death start no
		/// new effects.
		/// </summary>
		public void OnUnitKilled(IUnit unit, Damage damageInfo) {
			foreach (var triggerData in m_triggersData) {
				triggerData.OnUnitKilled();
			}
			m_ignoreNewEvents = true;
		}

		#endregion // public


		#region private

		bool m_ignoreNewEvents = false;

		/// <summary>
		/// Advances every action's countdown before clearing the kill flag, so events are handled
		/// again from here on.
		/// </summary>
		void Update() {
			foreach (var triggerData in m_triggersData) {
				triggerData.Update(Time.deltaTime, this);
			}
			m_ignoreNewEvents = false;
		}

		/// <summary>
		/// Disposes every trigger's actions, then destroys any spawned objects still registered and
		/// empties the registry.
		/// </summary>
		void OnDestroy() {
			foreach (var triggerData in m_triggersData) {
				triggerData.Dispose();
			}
			foreach (var kvp in m_instantiatedObjects) {
				var go = kvp.Value;
				if (go != null && go.gameObject != null) {
					Destroy(go.gameObject);
				}
			}
			m_instantiatedObjects.Clear();
		}

		#region Inner Types

		[System.Serializable]
		class ActionData : System.IDisposable {

			#region public			

			/// <summary>
			/// Copies the delay, the type and only the selected action's settings. SetShader is
			/// aimed at the target's renderer and PlayAnimation at the target itself. CreateObject
			/// is copied without a target, and DestroyObject is shared with the template rather
			/// than copied.
			/// </summary>
			public ActionData MakeNewForTarget(GameObject target) {
				var newAd = new ActionData();
				newAd.m_actionType = m_actionType;
				newAd.m_delay = m_delay;
				switch (m_actionType) {
				case ActionType.SetShader:    newAd.m_setShader    = m_setShader.MakeNewForTarget(target.renderer);  break;
				case ActionType.PlayAnimation:newAd.m_playAnimation= m_playAnimation.MakeNewForTarget(target); break;
				case ActionType.CreateObject: newAd.m_createObject = m_createObject.MakeNew(); break;
				case ActionType.DestroyObject:newAd.m_destroyObject= m_destroyObject; break;
				default: Debug.LogError("Case for " + m_actionType + " not implemented");break;
				}
				return newAd;
			}

			/// <summary>
			/// Restarts the countdown, so firing again before the delay elapses postpones the
			/// action and it still runs once.
			/// </summary>
			public void Fire() {
				m_fire = true;
				m_timeLeft = m_delay;
			}

			public void Break() {
				m_fire = false;
				m_timeLeft = 0;
			}

			/// <summary>
			/// Example: with a delay of 0.5 and frames of 0.2 seconds, the time left goes 0.3, 0.1,
			/// -0.1, so the action runs on the third Update. A delay of 0 runs it on the first
			/// Update after Fire.
			/// </summary>
			public void Update(float deltaTime, UnitConditionTrigger trigger) {
				if (m_fire == false) return;

				m_timeLeft -= deltaTime;
				if (m_timeLeft <= 0) {
					m_fire = false;
					m_timeLeft = 0;

					Execute(trigger);
				}
			}			

			public void Dispose() {
				GetAction().Dispose();
			}

			#endregion // public


			#region private

			[SerializeField]private float m_delay = 0;
			[SerializeField]private ActionType m_actionType = ActionType.PlayAnimation;
			[SerializeField]private SetShader m_setShader;
			[SerializeField]private PlayAnimation m_playAnimation = new PlayAnimation();
			[SerializeField]private CreateObject m_createObject;
			[SerializeField]private DestroyObject m_destroyObject;

			bool m_fire = false;
			float m_timeLeft = 0;
			IAction m_action;

			IAction GetAction() {				
				switch (m_actionType) {
				case ActionType.SetShader:    return m_setShader;
				case ActionType.PlayAnimation:return m_playAnimation;				
				case ActionType.CreateObject: return m_createObject;
				case ActionType.DestroyObject:return m_destroyObject;
				}
				Debug.LogError("Case for " + m_actionType + " not implemented");
				return null;
			}

			void Execute(UnitConditionTrigger trigger) {
				GetAction().Execute(trigger);
			}

			#endregion // private			
		}
		enum ActionType {
			SetShader,
			PlayAnimation,
			CreateObject,
			DestroyObject,
		}

		[System.Serializable]
		class CreateObject : IAction {
			#region public
			public CreateObject MakeNew() {
				var newCo = new CreateObject();
				newCo.m_identifier = m_identifier;
				newCo.m_object = m_object;
				newCo.m_anchor = m_anchor;
				return newCo;
			}

			public void Execute(UnitConditionTrigger trigger) {
				// Does nothing without a prefab, an anchor and a non-empty identifier.
				if (m_object == null || m_anchor == null || m_identifier == string.Empty) {					
					return;
				}

				// Identifiers must be unique within this component, so a second create under a
				// name that is still registered logs an error and spawns nothing.
				if (trigger.m_instantiatedObjects.ContainsKey(m_identifier)) {
					Debug.LogError("Object with identifier " + m_identifier + " alreadly exist");
					return;		
				}

				// The instance starts at the anchor's pose and follows the anchor. Only an
				// instance that was really created is registered for DestroyObject to find.
				m_objectInstance = Instantiate(m_object, m_anchor.transform.position, m_anchor.transform.rotation) as GameObject;
				if (m_objectInstance != null) {
					var follow = m_objectInstance.AddComponent<FollowTheTarget>();
					follow.Target = m_anchor;
					trigger.m_instantiatedObjects.Add(m_identifier, m_objectInstance);
				}
			}
		
			public void Dispose() {
				if (m_objectInstance != null) {
					if (m_objectInstance.gameObject != null) {
						Destroy(m_objectInstance.gameObject);
					}
					m_objectInstance = null;
				}
			}
			#endregion // public

			#region private
			[SerializeField] string m_identifier = string.Empty;
			[SerializeField] GameObject m_object;
			[SerializeField] Transform m_anchor;
			GameObject m_objectInstance;
			#endregion // private
		}

		[System.Serializable]
		class DestroyObject : IAction {
			#region public
			/// <summary>
			/// Looks the identifier up in the shared registry, destroys the instance if it still
			/// exists and removes the entry. An unknown identifier does nothing.
			/// </summary>
			public void Execute(UnitConditionTrigger trigger) {
				GameObject instance = null;
				if (trigger.m_instantiatedObjects.TryGetValue(m_identifier, out instance)) {
					if (instance != null && instance.gameObject != null) {
						Destroy(instance.gameObject);
					}
					trigger.m_instantiatedObjects.Remove(m_identifier);
				}
			}

			public void Dispose() {
			}
			#endregion // public


			[SerializeField] string m_identifier = string.Empty;
		}

		[System.Serializable]
		class PlayAnimation : IAction {

			public PlayAnimation MakeNewForTarget(GameObject target) {
				var newPa = new PlayAnimation();
				newPa.m_target = target;
				newPa.m_animationClip = m_animationClip;
				return newPa;
			}

			/// <summary>
			/// Adds the clip under its own name if the component lacks it, then restarts it from
			/// time 0 on layer 1, above layer 0 states. It cross-fades over 0.2 seconds when
			/// something is already playing and plays directly otherwise.
			/// </summary>
			public void Execute(UnitConditionTrigger trigger) {				
				if (IsTargetAnimComponentExist() == false) return;				
				var clipName = m_animationClip.name;
				var animationState = m_targetAnimComponent[clipName];
				if (animationState == null) {
					m_targetAnimComponent.AddClip(m_animationClip, clipName);
					animationState = m_targetAnimComponent[clipName];
				}
				animationState.layer = 1;
				animationState.time = 0;
				if (m_targetAnimComponent.isPlaying) {
					m_targetAnimComponent.CrossFade(clipName, 0.2f);
				} else {
					m_targetAnimComponent.Play(clipName);
				}
			}

			/// <summary>
			/// Caches the target's Animation component, adding one when it is missing and
			/// remembering that it did so. Returns false only when nothing is cached and the target
			/// is gone.
			/// </summary>
			bool IsTargetAnimComponentExist() {
				if (m_targetAnimComponent != null) return true;

				if (m_target == null || m_target.gameObject == null) return false;
				m_targetAnimComponent = m_target.GetComponent<Animation>();
				if (m_targetAnimComponent == null) {
					m_targetAnimComponent = m_target.AddComponent<Animation>();
					m_targetAnimComponentAdded = true;
				}
				return true;
			}

			/// <summary>
			/// Removes the Animation component only if this action added it. A component found on
			/// the target stays.
			/// </summary>
			public void Dispose() {
				if (m_targetAnimComponent == null) return;

				if (m_targetAnimComponentAdded) {
					Destroy(m_targetAnimComponent);
					m_targetAnimComponent = null;
					m_targetAnimComponentAdded = false;
				}
			}
			[SerializeField] GameObject m_target;
			[SerializeField] AnimationClip m_animationClip;

			Animation m_targetAnimComponent;
			bool m_targetAnimComponentAdded = false;
		}

		[System.Serializable]
		class SetShader : IAction {
			public SetShader MakeNewForTarget(Renderer target) {
				var newSs = new SetShader();
				newSs.m_target = target;
				newSs.m_shader = this.m_shader;
				return newSs;
			}

			/// <summary>
			/// Renderer.material gives this renderer its own material instance, so the shared
			/// material asset keeps its shader.
			/// </summary>
			public void Execute(UnitConditionTrigger trigger) {
				if (m_shader == null) return;
				if (m_target == null || m_target.gameObject == null) return;
				m_target.material.shader = m_shader;
			}

			public void Dispose() {
			}
			[SerializeField] Renderer m_target;
			[SerializeField] Shader m_shader;
		}

		interface IAction {
			void Execute(UnitConditionTrigger trigger);
			void Dispose();
		}

		[System.Serializable]
		class TriggerData : System.IDisposable {

			#region Public

			/// <summary>
			/// Makes one action copy per renderer for each template action, so 2 actions and 3
			/// renderers give 6 copies, each aimed at one renderer's GameObject.
			/// </summary>
			public TriggerData MakeNewForTargets(SkinnedMeshRenderer[] skinnedMeshRenderers) {
				var newTd = new TriggerData();
				newTd.m_triggerType = this.m_triggerType;
				newTd.m_condition = this.m_condition;
				foreach (var action in m_actionsData) {
					for (int i = 0; i < skinnedMeshRenderers.Length; ++i) {
						newTd.m_actionsData.Add(action.MakeNewForTarget(skinnedMeshRenderers[i].gameObject));						
					}
				}
				return newTd;
			}

			/// <summary>
			/// The updated and removed handlers below follow the same rule for their own trigger
			/// types.
			/// </summary>
			public void OnConditionAdded(UnitCondition condition) {
				if (m_triggerType == TriggerType.WhenConditionAdded && m_condition == condition) {
					for (int i = 0; i < m_actionsData.Count; ++i) {
						m_actionsData[i].Fire();
					}
				}
			}

			public void OnConditionUpdated(UnitCondition condition) {
				if (m_triggerType == TriggerType.WhenConditionUpdated && m_condition == condition) {
					for (int i = 0; i < m_actionsData.Count; ++i) {
						m_actionsData[i].Fire();
					}
				}
			}

			public void OnConditionRemoved(UnitCondition condition) {
				if (m_triggerType == TriggerType.WhenConditionRemoved && m_condition == condition) {
					for (int i = 0; i < m_actionsData.Count; ++i) {
						m_actionsData[i].Fire();
					}
				}
			}

			/// <summary>
			/// Cancels countdowns and disposes the actions but keeps the list, so later events can
			/// arm them again.
			/// </summary>
			public void OnUnitKilled() {
				for (int i = 0; i < m_actionsData.Count; ++i) {
					m_actionsData[i].Break();
					m_actionsData[i].Dispose();
				}
			}

			public void Update(float deltaTime, UnitConditionTrigger trigger) {
				for (int i = 0; i < m_actionsData.Count; ++i) {
					m_actionsData[i].Update(deltaTime, trigger);
				}
			}

			public void Dispose() {
				for (int i = 0; i < m_actionsData.Count; ++i) {
					m_actionsData[i].Dispose();
				}
				m_actionsData.Clear();
			}

			#endregion // Public

			#region Private

			[SerializeField]private TriggerType m_triggerType = TriggerType.WhenConditionAdded;
			[SerializeField]private UnitCondition m_condition = UnitCondition.Might;
			[SerializeField]private List<ActionData> m_actionsData = new List<ActionData>();

			#endregion // Private
		}

		enum TriggerType {
			WhenConditionAdded,
			WhenConditionUpdated,
			WhenConditionRemoved,
		}
		#endregion // Inner Types

		[SerializeField]private List<TriggerData> m_triggersData = new List<TriggerData>();

		Dictionary<string, GameObject> m_instantiatedObjects = new Dictionary<string, GameObject>(2);
		/// <summary>
		/// Instance ID of the template this component was copied from, or -1 until AttachTo sets
		/// it.
		/// </summary>
		int m_templateId = -1;

		#endregion // private

		#region static public
		/// <summary>
		/// Returns null when the unit, its GameObject or the template is missing. A component
		/// already copied from the same template is returned as it is, so a repeated call neither
		/// subscribes twice nor duplicates triggers.
		/// </summary>
		static public UnitConditionTrigger AttachTo(Unit unit, UnitConditionTrigger template) {
			if (unit == null || unit.GameObject == null || template == null) {
				return null;
			}

			var triggers = unit.GameObject.GetComponents<UnitConditionTrigger>();
			for (int i = 0; i < triggers.Length; i++) {
				if (triggers[i].m_templateId == template.GetInstanceID()) {
					return triggers[i];
				}
			}

			var newTrigger = unit.GameObject.AddComponent<UnitConditionTrigger>();
			newTrigger.m_templateId = template.GetInstanceID();    
			unit.StatusManager.Added += newTrigger.OnUnitConditionAdded;
			unit.StatusManager.Updated += newTrigger.OnUnitConditionUpdated;
			unit.StatusManager.Removed += newTrigger.OnUnitConditionRemoved;
			unit.Killed += newTrigger.OnUnitKilled;

			var smrenderers = unit.Behaviour.GetSkinnedMeshRenderers();
			foreach (var tData in template.m_triggersData) {
				newTrigger.m_triggersData.Add(tData.MakeNewForTargets(smrenderers));
			}		
			return newTrigger;
		}

		#endregion // static public
	}
}
