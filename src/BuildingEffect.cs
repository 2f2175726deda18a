using UnityEngine;

public class BuildingEffect : MonoBehaviour {

	public GameObject Idle;
	public GameObject Active;
	public GameObject OnBuild;	
	public AnimationList AnimationsOnBuild;
	
	public bool debugGui;
	
	GameObject m_idle;
	GameObject m_active;
	GameObject m_onBuild;
	
	void Awake(){
		// create idle effect on build
		if(Idle != null) 
		{
			// The idle effect is parented to the building so it moves and is destroyed with it.
			m_idle = Common.GoHelper.instantiateForMetagame(Idle, transform.position , Quaternion.identity);
			m_idle.transform.parent = transform;
		}
	}
	
	public void PlayActive()
	{
		if(Active != null)
		{
			// if old active effect exists stop it
			if(m_active != null)
			{
				StopActive();
			}
			
			// create active effect
			m_active = Common.GoHelper.instantiateForMetagame(Active, transform.position , Quaternion.identity);
			m_active.transform.parent = transform;
		}
	}
	
	public void StopActive() 
	{
		// destroy active effect
		Object.DestroyImmediate(m_active);
	}	
	
	public void PlayOnBuild()
	{
		if(OnBuild != null )
		{
			// if old onBuild effect exists stop it
			if(m_onBuild != null)
			{
				StopOnBuild();
			}
			
			// create onbuild effect
			m_onBuild = Common.GoHelper.instantiateForMetagame(OnBuild, transform.position , Quaternion.identity);
			m_onBuild.transform.parent = transform;
			
		}
		
		// The build animations play even when no OnBuild prefab is set.
		if(AnimationsOnBuild != null)
		{
			AnimationsOnBuild.Play();

		}
	}
	
	public void StopOnBuild() 
	{
		// destroy onBuild effect
		Object.DestroyImmediate(m_onBuild);
	}		
	
}
