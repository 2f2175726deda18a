/*
 * Temporarily enlarges a target model and then shrinks it back. SetTargetModel records the model
 * and its original x scale, OnEnable starts the grow phase, and Update moves between states by the
 * time elapsed since _startTime. When it reaches idle, Update restores the original scale and
 * destroys this object. If the component is disabled in mid-effect, OnDisable spawns a copy set to
 * shrink the model.
 */
using UnityEngine;

public class UnitBerserker : MonoBehaviour 
{
    private GameObject _targetModel = null;
	public float modelScale=1.3f;
	public float effectInTime=1;
	private float _origModelScale=1;
    private Renderer[] _rends;   
	private float _startTime;  
	private CurrentState _currentState;
	public string effectInAnimation;
	public string effectOutAnimation;
	private void Start()
	{	
	}

	void OnDestroy()
	{
		_currentState=CurrentState.CS_EFFECT_OUT;
		_startTime=Time.time;
	}

    public void SetTargetModel(GameObject go)
    {
        _targetModel = go;
		// Only the x component is recorded; every later scale is applied uniformly on all three
		// axes.
		if(_targetModel)
			_origModelScale = _targetModel.transform.localScale.x;
    }	
	
	public void OnEnable()
	{
		_currentState=CurrentState.CS_EFFECT_IN ;
		_startTime=Time.time;
	}

	public void SetEffectOutState()
	{
		_currentState = CurrentState.CS_EFFECT_OUT;
	}

	private void OnDisable()
	{
		// Idle means the scale is already back to normal, so no follow-up copy is needed.
		if(_currentState==UnitBerserker.CurrentState.CS_IDLE)
			return;
		// SetTargetModel reads the model's current, possibly enlarged scale, so the stored
		// original is copied over afterwards; SetEffectOutState leaves the copy's start time
		// unchanged.
		var  go = Instantiate(gameObject) as GameObject;
		var ub = go.GetComponent<UnitBerserker>();
		ub.SetEffectOutState();
		ub.SetTargetModel(_targetModel);
		ub._origModelScale = _origModelScale;
	}

    private void Update()
    {
        if (_targetModel == null)
            return;

		float deltaTime = Time.time-_startTime;
		float scaleCoeff=deltaTime/effectInTime;

		scaleCoeff=Mathf.Clamp(scaleCoeff,0,1);
		switch(_currentState)
		{
		case CurrentState.CS_IDLE:
			{
				_targetModel.transform.localScale = new Vector3 (_origModelScale, _origModelScale, _origModelScale);
				DestroyObject(gameObject);
			}break;
		case CurrentState.CS_EFFECT_IN:
			{
				// Example: with modelScale 1.3 and effectInTime 1, at 0.5 s scaleCoeff is 0.5 and
				// scale is 1.15, which is then multiplied by the original scale.
				float scale =1+scaleCoeff*(modelScale-1);
				if(deltaTime > effectInTime)
				{
                    _currentState =  UnitBerserker.CurrentState.CS_EFFECTING;             
				}
				_targetModel.transform.localScale = new Vector3(scale,scale,scale)*_origModelScale;
			}break;
		case CurrentState.CS_EFFECT_OUT:
			{
				// This mirrors the grow curve, falling from modelScale to 1 as deltaTime reaches
				// effectInTime; with modelScale 1.3 it gives 1.15 halfway through.
				float scale =1+(1-scaleCoeff)*(modelScale-1);
				if(deltaTime > effectInTime)
				{
                    _currentState =UnitBerserker.CurrentState.CS_IDLE;                    
				}
				_targetModel.transform.localScale = new Vector3(scale,scale,scale)*_origModelScale;
			}break;
		}
    }

    void ReplaceDissolvedShader()
    {
    }

    void SetDissolveCoeff(float coeff)
    {
      }

    void RestoreNativeShader()
    {
    }
    public bool isInOperationState()
    {
		return false;
    }


    enum AnimSubState
    {
        ASS_IDLE,
        ASS_ANIMATION_IN,
        ASS_ANIMATION_FULL,
        ASS_ANIMATION_OUT,
    };
	enum CurrentState
	{
		CS_IDLE,
		CS_EFFECTING,
		CS_EFFECT_IN,
		CS_EFFECT_OUT
    }
	;
}
