/*
 * Applies one of several visual skins to a booster made of three rings, lined sphere, sphere
 * background and surrounding light. Awake indexes the inspector-filled Settings entries by skin
 * type. SetSkin looks up one entry and maps its material and color choices to shared texture packs
 * (wood, iron, gold) and color packs (green, blue, yellow). It then writes textures, shader colors
 * and the sphere's animation clip. The material instances obtained through Renderer.material are
 * collected so OnDestroy can free them, and _debugSkin lets the skin be switched from the
 * inspector at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;
using Data;

public class BoosterSkin : MonoBehaviour
{
    [SerializeField] private Renderer _topRing;
    [SerializeField] private Renderer _centerRing;
    [SerializeField] private Renderer _bottomRing;
    
    [SerializeField] private Renderer _linesOnSphere;
    [SerializeField] private Renderer _sphere;
    [SerializeField] private Renderer _sphereBackground;
    [SerializeField] private Renderer _lightAround;

    [SerializeField] private Settings[] _settings;
    
    private SharedTypes.BoosterSkinType _currentSkin;
    /// <summary>
    /// Filled once in Awake from _settings; when two entries share a skin type, the later one wins.
    /// </summary>
    private Dictionary<SharedTypes.BoosterSkinType, Settings> _settingsBySkin = new Dictionary<BoosterSkinType, Settings>();

    [SerializeField] private Animation _shpereAnimation;

    [SerializeField] private SharedTypes.BoosterSkinType _debugSkin;
    
    [SerializeField] private TexturePack _woodSkins  = new TexturePack();
    [SerializeField] private TexturePack _ironSkins  = new TexturePack();
    [SerializeField] private TexturePack _goldSkins = new TexturePack();
    
    [SerializeField] private ColorPack _colorGreen = new ColorPack();
    [SerializeField] private ColorPack _colorBlue = new ColorPack();
    [SerializeField] private ColorPack _colorYellow = new ColorPack();

    private List<Material> _materialInstances = new List<Material>();
    
    private void Awake()
    {
        _settingsBySkin.Clear();
        
        foreach (var set in _settings)
        {
            _settingsBySkin[set.SkinType] = set;
        }

        // Reading Renderer.material gives the renderer its own material copy, so these are the
        // instances SetSkin edits and OnDestroy destroys.
        _materialInstances.Add(_topRing.material);
        _materialInstances.Add(_centerRing.material);
        _materialInstances.Add(_bottomRing.material);
        _materialInstances.Add(_linesOnSphere.material);
        _materialInstances.Add(_sphere.material);
        _materialInstances.Add(_sphereBackground.material);
        _materialInstances.Add(_lightAround.material);
        
        // _currentSkin has not been assigned yet, so this applies the skin of the enum's default
        // value, if _settings contains one.
        SetSkin(_currentSkin);
    }
    
    private void OnDestroy()
    {
        foreach (var material in _materialInstances)
        {
            if (material != null)
            {
                Destroy(material);    
            }
        }
    }

    private void Update()
    {
        // SetSkin copies the applied type into _debugSkin too, so this only reacts when the field
        // is changed from outside, such as in the inspector.
        if (_currentSkin != _debugSkin)
        {
            SetSkin(_debugSkin);
        }
    }
    
    public void SetSkin(SharedTypes.BoosterSkinType skinType)
    {
        Settings set = null;
        // An unknown skin is logged, and the method returns before anything changes, leaving the
        // look and both skin fields as they were.
        if (!_settingsBySkin.TryGetValue(skinType, out set))
        {
            Debug.LogError("Set booster skin " + skinType + " failed");
            return;
        }
        
        _topRing.material.mainTexture = GetTexturePack(set.TopRing).Ring;
        // "_Mask", "_TintColor" and "_Color" are shader property names and must match the shaders
        // these materials use.
        _topRing.material.SetTexture("_Mask", GetTexturePack(set.TopRing).Mask);
        _centerRing.material.mainTexture = GetTexturePack(set.CenterRing).Ring;
        _centerRing.material.SetTexture("_Mask", GetTexturePack(set.CenterRing).Mask);
        _bottomRing.material.mainTexture = GetTexturePack(set.BottomRing).Ring;
        _bottomRing.material.SetTexture("_Mask", GetTexturePack(set.BottomRing).Mask);

        _linesOnSphere.material.mainTexture = GetTexturePack(set.ShpereLines).Lines;

        // The clip is registered under its own name only once and is then made the Animation's
        // default clip; it is not played here.
        if (_shpereAnimation && set.SphereAnimationClip != null)
        {
            if (_shpereAnimation.GetClip(set.SphereAnimationClip.name) == null)
            {
                _shpereAnimation.AddClip(set.SphereAnimationClip, set.SphereAnimationClip.name);
            }
            
            _shpereAnimation.clip = set.SphereAnimationClip;
        }

        _sphere.material.color = GetColorPack(set.SphereColor).SphereColor;
        _sphereBackground.material.SetColor("_TintColor", GetColorPack(set.SphereColor).SphereBackgroundColor);
        _lightAround.material.SetColor("_Color", GetColorPack(set.SphereColor).LightAroundColor);

        _currentSkin = skinType;
        _debugSkin = skinType;
    }

    /// <summary>
    /// Returns the skin's own background prefab, falling back to the shared one from
    /// CommonResources when the current skin has no settings entry or no prefab.
    /// </summary>
    public UnityEngine.Object GetBackgroundPrefab()
    {
        Settings set = null; 
        if (!_settingsBySkin.TryGetValue(_currentSkin, out set))
        {
            return CommonResources.instance.boosterBackgroundPrefab.getGameObject();
        }

        if (set.BackgroundPrefab == null)
        {
            return CommonResources.instance.boosterBackgroundPrefab.getGameObject();
        }
        
        return set.BackgroundPrefab;
    }

    private enum MaterialType
    {
        Wood,
        Iron,
        Gold
    };

    enum ColorType
    {
        Green,
        Blue,
        Yellow
    }
    
    [System.Serializable]
    private class TexturePack
    {
        public Texture2D Ring;
        public Texture2D Lines;
        public Texture2D Mask;
    }

    [System.Serializable]
    public class ColorPack
    {
        /// <summary>
        /// Channels are written as 0–255 values divided by 255, e.g. 210/255 ≈ 0.82; serialized
        /// inspector values replace these initializers.
        /// </summary>
        public Color SphereColor = new Color(0/255.0f, 210/255.0f, 1.0f, 1.0f);
        public Color SphereBackgroundColor = new Color(0/255.0f, 21/255.0f, 42/255.0f, 128/255.0f);
        public Color LightAroundColor = new Color(0/255.0f, 125/255.0f, 1.0f, 1.0f);
    }
    
    [System.Serializable]
    class Settings
    {
        public SharedTypes.BoosterSkinType SkinType;
        
        public MaterialType TopRing;
        public MaterialType CenterRing;
        public MaterialType BottomRing;
        public MaterialType ShpereLines;

        public ColorType SphereColor;
        
        public AnimationClip SphereAnimationClip;

        public GameObject BackgroundPrefab;
    }
    
    /// <summary>
    /// An unhandled value logs an error and returns a fresh pack whose textures are null;
    /// GetColorPack likewise falls back to a pack with the default colors.
    /// </summary>
    private TexturePack GetTexturePack(MaterialType type)
    {
        switch (type)
        {
            case MaterialType.Wood:
                return _woodSkins;
            case MaterialType.Iron:
                return _ironSkins;

            case MaterialType.Gold:
                return _goldSkins;

            default:
                Debug.LogError(string.Format("Case for {0} not implemented", type));
                return new TexturePack();
        }
    }

    private ColorPack GetColorPack(ColorType type)
    {
        switch (type)
        {
            case ColorType.Green:
                return _colorGreen;
       
            case ColorType.Blue:
                return _colorBlue;

            case ColorType.Yellow:
                return _colorYellow;

            default:
                Debug.LogError(string.Format("Case for {0} not implemented", type));
                return new ColorPack();
        }
    }
}
