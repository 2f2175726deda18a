/*
 * Fades the renderers under the first child of the object's root in or out by swapping their
 * shaders for a dissolve shader and animating its dissolve amount over a set time. Each Make
 * method picks a curve and calls SetLifeTime, which enables the component and stores the original
 * shaders. Update then sets the coefficient each frame and, once the time is up, restores the
 * shaders and disables itself. The noise texture is loaded once and shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;


public class UnitsDissolver : MonoBehaviour 
{
    private const string DISSOLVE_SHADER_NAME = @"TgPipeline/Dynamic_Diffuse_cutout.cgfx";
    private const string DISSOLVE_TEXTURE_PATH = @"textures/effects/vapor_noise";
	public string dissolveMatPath;

    private GameObject _targetModel=null;
    private Renderer[] _rends;
    private static Texture2D _dissolveTexture = null;

    /// <summary>
    /// Holds the original shaders in the same order as _rends, because RestoreNativeShader pairs
    /// them back by index; a non-empty list marks a swap in progress.
    /// </summary>
    private List<Shader> _shadersToStorage = new List<Shader>();

    private float _startTime;
    private float _lifeTime;

    private FadeOperation _operation;    

    private void Start()
    {   
    }
    Renderer[] GetRends()
    {
        if (_targetModel.transform.childCount == 0)
            return null;
        return _targetModel.transform.GetChild(0).GetComponentsInChildren<Renderer>(true);        
    }

	private enum FadeOperation
	{
		FO_NONE,
		FO_APPEAR,
		FO_DISAPPEAR,
		FO_FOFI,
	} 
    public void MakeAppearInSeconds(float lifeTime)
    {
        _operation = FadeOperation.FO_APPEAR;
		SetLifeTime(lifeTime);
    }

    public void MakeDissappearInSeconds(float lifeTime)
    {
        _operation = FadeOperation.FO_DISAPPEAR;
		SetLifeTime(lifeTime);
    }

    public void MakeFOFIInSeconds(float lifeTime)
    {
        _operation = FadeOperation.FO_FOFI;
		SetLifeTime(lifeTime);
    }

	private void SetLifeTime(float lifeTime)
	{
		_startTime=Time.time;
		_lifeTime=lifeTime;
        
		// If the component was off, setting enabled first runs OnEnable, which resolves _rends
		// before the shader swap uses them.
		enabled=true;
		ReplaceDissolvedShader();
	}

	public string[] someshit;
    void OnEnable()
    {
        if (_dissolveTexture == null)
            _dissolveTexture = ResourcesEx.Load(@"textures/effects/vapor_noise", typeof(Texture2D)) as Texture2D;
        if (_targetModel == null)
        {
            _targetModel = transform.root.gameObject;
            _rends = GetRends();            
        }        
    }

    void ReplaceDissolvedShader()
    {
        // Originals are still stored while an earlier fade is running; its dissolve shader stays.
        if (_shadersToStorage.Count > 0)
            return;
        foreach (Renderer rend in _rends)
        {
            // Renderer.material gives each renderer its own material instance, so the swap does
            // not change materials shared with other objects.
            _shadersToStorage.Add(rend.material.shader);

            Shader uberReplacementShader = Shader.Find(DISSOLVE_SHADER_NAME);
            rend.material.shader = uberReplacementShader;
            rend.material.SetTexture("_Dissolve", _dissolveTexture);            
        }
    }

    void SetDissolveCoeff(float coeff)
    {
        foreach (Renderer rend in _rends)
        {            
            // Maps the 0..1 coefficient onto 0.5..1 for the shader; for example, 0.25 becomes
            // 0.625.
            rend.material.SetFloat("_DissolveAmout",coeff*0.5f+0.5f);
        }
    }

    void RestoreNativeShader()
    {
        if (_shadersToStorage.Count == 0)
            return;
        for (int i = 0; i < _shadersToStorage.Count;i++ )
        {
            _rends[i].material.shader = _shadersToStorage[i];
        }
        _shadersToStorage.Clear();
    }

    void OnDisable()
    {
        if (GetRends()==null)//we kill by destroying objects, so do not you bother to change shaders
            return;
        RestoreNativeShader();            
    }
    public bool isInOperationState()
    {
        return _operation != FadeOperation.FO_NONE;
    }

    // Update is called once per frame
    void Update()
    {
        if (_operation == FadeOperation.FO_NONE)
            return;
        float workingTime = Time.time - _startTime;
        if (workingTime >= _lifeTime)
        {
            // Disabling afterwards also calls OnDisable, whose restore returns early because the
            // list was just cleared.
            RestoreNativeShader();
            _operation = FadeOperation.FO_NONE;
            enabled = false;
            return;

        }

        float delta = workingTime / _lifeTime;
        delta = Mathf.Clamp(delta, 0.0f, 1.0f);
        switch (_operation)
        {
            case FadeOperation.FO_APPEAR:
                 
                SetDissolveCoeff(delta);
                break;
            case FadeOperation.FO_DISAPPEAR:
                SetDissolveCoeff(1.0f-delta);              
                break;
            case FadeOperation.FO_FOFI:
                // Covers one full cosine period: 1 at the start, 0 halfway through and 1 again at
                // the end; at delta 0.25 it gives 0.5.
                float val = (Mathf.Cos(delta * 2 * Mathf.PI) + 1) * 0.5f;
                SetDissolveCoeff(val);               
                break;
        }
    }
}
