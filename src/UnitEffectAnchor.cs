/*
 * Keeps a unit's visual effects positioned on the unit without parenting them to it. A separate
 * root object holds two child folders per anchor type: one that scales with the unit and one that
 * keeps unit scale. Add builds this hierarchy on first use through EnsureFolderExist and places
 * the effect in the right folder. Each Update then moves the folders to the unit's center bone and
 * receiver point, and rescales the scaled folders by the unit's current scale over the scale
 * captured in Awake. DestroyAll removes the whole hierarchy so that the next Add rebuilds it, and
 * SetPause forwards pausing to the effects.
 */
using UnityEngine;
using System;

[AddComponentMenu("Dalvavia/UnitEffectAnchor")]
public class UnitEffectAnchor : MonoBehaviour
{
	[SerializeField]
	private Transform m_center;
	[SerializeField]
	private Transform m_recieverPoint;
	[SerializeField]
	private float m_topOffeset = 5.0f;
	
	private Transform m_rootFolder;
	/// <summary>
	/// The folder at index i belongs to the anchor type whose value is i, because EnsureFolderExist
	/// builds it from (EffectAnchorType)i; every (int)type lookup depends on that match.
	/// </summary>
	private Transform[] m_folders = new Transform[FolderCount];
	private Transform[] m_ignoreScaleFolders = new Transform[FolderCount];
	private UnitBehaviour m_unitBehaviour;
	
	/// <summary>
	/// Static initializers run in textual order, so this must stay above FolderCount, which reads
	/// its length.
	/// </summary>
	private static readonly EffectAnchorType[] AnchorTypes = (EffectAnchorType[])Enum.GetValues(typeof(EffectAnchorType));
	private static readonly int FolderCount = AnchorTypes.Length;
		
	private Vector3 m_baseScale = Vector3.one;

	void Awake()
	{
		// This scale is the baseline for every ratio below. For example, base x 2 and a later x of
		// 3 give a factor of 1.5.
		m_baseScale = transform.localScale;
	}
	
	void Start()
	{
		m_unitBehaviour = GetComponent<UnitBehaviour>();
		if (m_center == null)
		{
			// With no center assigned in the inspector, the bone comes from the sibling
			// UnitBehaviour; until Start has run, Update skips the Top, Center and Bottom moves.
			m_center = m_unitBehaviour.GetCenterBone();
		}
	}
	
	void OnEnable()
	{
		if (m_rootFolder != null)
		{
			m_rootFolder.gameObject.SetActive(true);
		}
	}
	
	void OnDisable()
	{
		if (m_rootFolder != null)
		{
			m_rootFolder.gameObject.SetActive(false);
		}
	}
	
	void Update()
	{
		if (m_rootFolder == null)
		{
			return;
		}
		
		// Only the x axis sets the height. With base x 2, current x 3 and offset 5, the Top anchor
		// sits 3 / 2 * 5 = 7.5 above the center.
		float relativeUnitHeight =  transform.localScale.x / m_baseScale.x * m_topOffeset;
		
		if (m_center != null)
		{
			m_folders[(int)EffectAnchorType.Top].position = m_center.position + new Vector3(0, relativeUnitHeight, 0); 
			m_folders[(int)EffectAnchorType.Center].position      = m_center.position; 
			// Bottom keeps the center's x and z but fixes the height at 0.01.
			m_folders[(int)EffectAnchorType.Bottom].position = new Vector3(m_center.position.x, 0.01f, m_center.position.z);
		}
		
		if (m_recieverPoint != null)
		{
			m_folders[(int)EffectAnchorType.RecieverPoint].position = m_recieverPoint.position;
		}
		
		// The unscaled folders copy the positions of their scaled twins and keep scale one, so
		// effects in them move with the unit but never grow.
		m_ignoreScaleFolders[(int)EffectAnchorType.Top].position = m_folders[(int)EffectAnchorType.Top].position; 
		m_ignoreScaleFolders[(int)EffectAnchorType.Center].position      = m_folders[(int)EffectAnchorType.Center].position; 
		m_ignoreScaleFolders[(int)EffectAnchorType.Bottom].position = m_folders[(int)EffectAnchorType.Bottom].position;
		m_ignoreScaleFolders[(int)EffectAnchorType.RecieverPoint].position = m_folders[(int)EffectAnchorType.RecieverPoint].position;
		
		// Every scaled folder gets the ratio, including those that Update never moves.
		foreach (Transform folder in m_folders)
		{
			folder.localScale 
				= new Vector3(transform.localScale.x / m_baseScale.x,
				              transform.localScale.y / m_baseScale.y,
				              transform.localScale.z / m_baseScale.z);
		}
	}
	
	public void EnsureFolderExist()
	{
		if (m_rootFolder != null)
		{
			return;
		}

		// The root has no parent, so it sits at the world origin and the unit's own transform
		// never scales or rotates it.
		m_rootFolder = new GameObject("Effects " + name).transform;
		m_rootFolder.localScale = Vector3.one;
		m_rootFolder.localPosition = Vector3.zero;
		m_rootFolder.localRotation = Quaternion.identity;

		for (int i=0; i<FolderCount; ++i)
		{
			EffectAnchorType type = (EffectAnchorType)i;
			string typeString = type.ToString();
			
			m_folders[i] = new GameObject(typeString).transform;
			m_folders[i].parent = m_rootFolder;
			// The same ratio that Update applies, so effects added before the next Update already
			// match the unit's size.
			m_folders[i].localScale = new Vector3(transform.localScale.x / m_baseScale.x,
			                                      transform.localScale.y / m_baseScale.y,
			                                      transform.localScale.z / m_baseScale.z);
			m_folders[i].localPosition = Vector3.zero;
			m_folders[i].localRotation = Quaternion.identity;

			m_ignoreScaleFolders[i] = new GameObject(typeString + " Ignore Scale").transform;
			m_ignoreScaleFolders[i].parent = m_rootFolder;
			m_ignoreScaleFolders[i].localScale = Vector3.one;
			m_ignoreScaleFolders[i].localPosition = Vector3.zero;
			m_ignoreScaleFolders[i].localRotation = Quaternion.identity;
		}
	}
	
	public void Add(GameObject effect, EffectAnchorType position, bool ignoreScale = false, Vector3? lookAtTarget = null)
	{
		if (effect == null)
		{
			return;
		}
		
		EnsureFolderExist();
		// Without a receiver transform, the effect goes to the None folder, which Update never
		// repositions.
		if (position == EffectAnchorType.RecieverPoint && m_recieverPoint == null)
		{
			position = EffectAnchorType.None;
		}

		// The effect starts at the unit's pivot; for every anchor but the receiver point, this
		// world position becomes its offset inside the folder.
		effect.transform.position = transform.position;
		if (ignoreScale)
		{
			effect.transform.parent = m_ignoreScaleFolders[(int)position];
		}
		else
		{
			// Scaling
			effect.transform.localScale = new Vector3(effect.transform.localScale.x * transform.localScale.x / m_baseScale.x, 
			                                          effect.transform.localScale.y * transform.localScale.y / m_baseScale.y, 
			                                          effect.transform.localScale.z * transform.localScale.z / m_baseScale.z);
			// Positioning
			effect.transform.parent = m_folders[(int)position];	
		}

		if (position == EffectAnchorType.RecieverPoint)
		{
			// Receiver effects snap exactly onto the receiver point.
			effect.transform.localPosition = Vector3.zero;
		}

		// Rotation
		if (lookAtTarget.HasValue)
		{
			// Rotation toward the target is tweened, using the look-at time and easing from
			// BattleSettings.
			TgTween.LookAt(effect.gameObject.transform, lookAtTarget.Value, BattleSettings.LookAtTargetTime, 0.0f, false, BattleSettings.LookAtTargetEaseType);
		}
	}
	
	public void DestroyAll()
	{
		if (m_rootFolder == null)
		{
			return;
		}
		
		// Destroying the root also removes every effect parented under it.
		Destroy(m_rootFolder.gameObject);
		m_rootFolder = null;
		// Clearing the slots makes Update and SetPause ignore the folders until EnsureFolderExist
		// builds new ones.
		for (int i=0; i<FolderCount; ++i)
		{
			m_folders[i] = null;
			m_ignoreScaleFolders[i] = null;
		}
	}
	
	public void SetPause(bool paused)
	{
		if (m_rootFolder == null)
		{
			return;
		}

		for (int index = 0; index < m_folders.Length; ++index)
		{
			if (m_folders[index] == null)
			{
				continue;
			}

			// Enumerating a Transform visits only its direct children; children without
			// EffectPlayOnce are left as they are.
			foreach (Transform effect in m_folders[index])
			{
				var effectPlayOnce = effect.GetComponent<EffectPlayOnce>();
				if (effectPlayOnce)
				{
					effectPlayOnce.SetPaused(paused);
				}
			}
		}

		for (int index = 0; index < m_ignoreScaleFolders.Length; ++index)
		{
			if (m_ignoreScaleFolders[index] == null)
			{
				continue;
			}
			
			foreach (Transform effect in m_ignoreScaleFolders[index])
			{
				var effectPlayOnce = effect.GetComponent<EffectPlayOnce>();
				if (effectPlayOnce)
				{
					effectPlayOnce.SetPaused(paused);
				}
			}
		}
	}
}
