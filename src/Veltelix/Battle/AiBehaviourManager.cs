/*
 * Creates one persistent GameObject on demand that loads every PlayMakerFSM prefab under the AI
 * resources folder, keeps an inactive instance of each as its child, and indexes them by prefab
 * name. The static lookups reach the dictionary through Instance, which calls Init on first use,
 * so callers never create the manager themselves.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Veltelix.Battle
{
	// instantiate and store ai behavious

	public class AiBehaviourManager : MonoBehaviour
	{
		static AiBehaviourManager s_instance = null;

		static AiBehaviourManager Instance
		{
			get 
			{
				if (s_instance == null)
					Init ();

				return s_instance;
			}
		}

		Dictionary<string, PlayMakerFSM> m_behaviours = new Dictionary<string, PlayMakerFSM>();

		public static void Init()
		{
			if (s_instance == null)
			{
				var go = new GameObject("AiBehaviourManager");
				go.AddComponent<AiBehaviourManager>();
			}
		}


		private void Awake()
		{
			if (s_instance != null)
				Debug.LogWarning("AiBehaviourManager already instantiated");

			s_instance = this;
			DontDestroyOnLoad(s_instance.gameObject);

			// Runs once per component; creating a second manager logs a warning but then
			// overwrites s_instance and reloads every prefab.
			var behaviours = Resources.LoadAll("prefabs/AI/", typeof(PlayMakerFSM));
			DebugUtils.Info.LogTaskMemoryUsage ("AiBehaviourManager.LoadAll passed");
			foreach (var behaviour in behaviours)
			{
				var instance = Instantiate(behaviour) as PlayMakerFSM;
				instance.transform.parent = transform;

				// Stored copies are deactivated so they stay idle while parked under the manager.
				instance.gameObject.SetActive(false);

				// Dictionary.Add throws if two loaded prefabs share a name.
				m_behaviours.Add(behaviour.name, instance);
			}
			DebugUtils.Info.LogTaskMemoryUsage ("AiBehaviourManager.Instantiate passed");
		}


		public static PlayMakerFSM GetDefaultBehaviour()
		{
			return GetBehaviour ("ai_default");
		}


		public static PlayMakerFSM GetBehaviour(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			PlayMakerFSM behaviour = null;
			// An unknown name leaves behaviour null, so callers get null rather than an exception.
			Instance.m_behaviours.TryGetValue(name, out behaviour);
			return behaviour;
		}
	}
}
