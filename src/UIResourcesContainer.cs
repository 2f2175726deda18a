using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common.Logger;
using UnityEngine;

public class UIResourcesContainer : ScriptableObject
{
    #region Types declaration

    public interface IResourceSetting
    {
        void load(Mode mode);
    }
    
    [Serializable]
    public abstract class ResourceSetting<T> : IResourceSetting where T : MonoBehaviour
    {
        [SerializeField]
        private T _referenceObject;
        [SerializeField]
        private string _name;

        public abstract void load (Mode mode);
        public abstract string getTargetPath (Mode mode);
        public abstract void markReferenceAsDirty ();

        public ResourceSetting(T referenceObject, string path)
        {
            _referenceObject = referenceObject;
        }

        public string name 
        { 
            get { return _name; }
        }

        public string getMainAssetPath(Mode mode)
        {
            return string.Format("{0}/{1}.prefab", getTargetPath(mode), name);
        }

        public T getMainAsset (Mode mode)
        {
            return _getAssetByPath(getMainAssetPath(mode));
        }

        public T referenceAsset
        {
            get 
            { 
                return _referenceObject;
            }
            set
            {
                _referenceObject = value;
            }
        }

        private T _getAssetByPath(string path)
        {
            T asset = ResourcesEx.Load(_getResourceNameByAssetPath(path), typeof(T)) as T;
            
            if (asset == null)
            {
                _log.Error("Couldn't load asset {0}", path);
            }
            
            return asset; 
        }
    }

    [Serializable]
    public class FontSetting : ResourceSetting<UIFont>
    {
        #region Properties definition

        [Serializable]
        private class Properties
        {
            [SerializeField]
            private int _fontSize;
            [SerializeField]
            private int _textureWidth;
            [SerializeField]
            private int _textureHeight;

            public int fontSize { get { return _fontSize; } }
            public int textureWidth { get { return _textureWidth; } }
            public int textureHeight { get { return _textureHeight; } }
        }

        #endregion

        [SerializeField]
        private string _lang = "en";
        [SerializeField]
        private string _fontSystemName;
        [SerializeField]
        private Properties _SDProperties;
        [SerializeField]
        private Properties _HDProperties;
        [SerializeField]
        private bool _isBold = false;

        private AtlasSetting _atlas;

        public FontSetting(UIFont referenceObject, string path) : base(referenceObject, path)
        {
        }

        #region Actions

        public void initResource(AtlasSetting atlas)
        {
            _atlas = atlas;
        }

        private static readonly string SOURCE_SUBFOLDER = "font";
        
        public string getSourceFolder (Mode mode)
        {
                switch (mode)
                {
            case Mode.SD:               
                    return Path.Combine(_atlas.sourceFolder, _atlas.textureFolders[0].path);              
                case Mode.HD:                   
                    return Path.Combine(Path.Combine(_atlas.sourceFolder, _atlas.textureFolders[0].path), HD_FOLDER);               
                default:                   
                    return string.Empty;
                }
        }
        
        public override string getTargetPath (Mode mode)
        {
            return _atlas.getTargetPath(mode);
        }

        private Properties _getProperties (Mode mode)
        {
            switch(mode)
            {
            case Mode.SD:
                return _SDProperties;
            case Mode.HD:
                return _HDProperties;
            }
            return null;
        }

        #endregion

        public override void load (Mode mode)
        {
            referenceAsset.replacement = getMainAsset(mode);
        }

        public override void markReferenceAsDirty ()
        {
            referenceAsset.MarkAsChanged();
        }
    }
    
    [Serializable]
    public class AtlasSetting : ResourceSetting<UIAtlas>
    {
        #region Types definition

        [Serializable]
        private class Properties
        {
            [SerializeField]
            private string _targetFolder;

            public string targetFolder { get { return _targetFolder; } }
        }

        public enum AtlasTag
        {
            None,
            MainAtlas,
            MainAtlas2,
            LobbyAtlas
        }

        [Serializable]
        public class TextureFolder
        {
            [SerializeField] private string _path;
            [SerializeField] private string _searchOption;
            [SerializeField] private bool   _recursive;

            public string   path            { get { return _path; } }
            public string   searchOption    { get { return _searchOption; } }
            public bool     recursive       { get { return _recursive; } }
        }

        #endregion

        [SerializeField]
        private Properties _SDProperties;
        [SerializeField]
        private Properties _HDProperties;
        [SerializeField]
        private string _sourceFolder = string.Empty;
        [SerializeField]
        private AtlasTag _atlasTag;
        [SerializeField]
        private List<TextureFolder> _textureFolders = new List<TextureFolder>();
        [SerializeField]
        private SystemLanguage _fontLanguage = SystemLanguage.Unknown;
        [SerializeField]
        public List<FontSetting> _fonts = new List<FontSetting>();

        #region Accessors

        public ReadOnlyCollection<TextureFolder> textureFolders
        {
            get 
            { 
                return _textureFolders.AsReadOnly();
            }
        }

        public ReadOnlyCollection<FontSetting> fonts
        {
            get 
            { 
                return _fonts.AsReadOnly();
            }
        }

        public string sourceFolder
        {
            get 
            { 
                return _sourceFolder;
            }
        }
        
        public bool hasFonts 
        { 
            get { return _fonts.Count > 0; } 
        }

        public UIFont defaultFont
        {
            get
            {
                return _fonts.Count > 0 ? _fonts[0].referenceAsset : null;
            }
        }
        public AtlasTag atlasTag
        {
            get
            {
                return _atlasTag;
            }
        }

        private Properties _getProperties (Mode mode)
        {
            switch (mode)
            {
            case Mode.SD:
                return _SDProperties;
            case Mode.HD:
                return _HDProperties;
            }   
            return null;
        }

        #endregion

        public AtlasSetting(UIAtlas referenceObject, string path) : base(referenceObject, path)
        {
        }

        #region Actions

        public bool checkFontLanguage (SystemLanguage lang)
        {
            if(isFontAtlas() == false)
                return false;
            return lang == _fontLanguage;
        }

        public bool isFontAtlas ()
        {
            return _fontLanguage != SystemLanguage.Unknown;
        }

        public string getMaterialAssetPath (Mode mode)
        {
            return string.Format("{0}/{1}.mat", getTargetPath(mode), name);
        }
        
        public override string getTargetPath (Mode mode)
        {
            return _getProperties(mode).targetFolder;
        }
        
        public override void markReferenceAsDirty()
        {
            referenceAsset.MarkAsChanged();
        }

        public void initResource ()
        {
            foreach (var f in _fonts)
            {
                f.initResource(this);
            }
        }

        public static void SetupShaderPassForMaterial (Material material)
        {
            bool isHdSupported = EoUIRoot.isHdSupported();
#if !UNITY_EDITOR
            if(isHdSupported)
            {
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    material.SetFloat("_useColorForAlpha", 0);
                }
                else
                {
                    material.SetFloat("_useColorForAlpha", 1);
                }
    
            }
            else
		{
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    material.SetFloat("_useColorForAlpha", 0);
                }
                else
                {
                    material.SetFloat("_useColorForAlpha", 1);
                }	
            }

#endif
        }
        #endregion

        public override void load (Mode mode)
        {
            initResource();          
            var atlas = getMainAsset(mode);
            referenceAsset.replacement = atlas;
            if(atlas != null)
            {
                SetupShaderPassForMaterial(referenceAsset.spriteMaterial);               
                foreach (var f in _fonts)
                {
                    f.load(mode);
                }
            }
        }
    }

    public enum Mode
    {
        SD,
        HD
    };
    #endregion

    #region Public fields

    [SerializeField]
    public List<AtlasSetting> _atlases;

    #endregion

    #region Private fields
    private static readonly Logger _log = Logger.get(typeof(UIResourcesContainer), false);

    private static readonly string HD_FOLDER = "hd";
    private static UIResourcesContainer _container = null;

    [SerializeField]
    private List<string> _textureSDPaths;

    [SerializeField]
    private List<string> _textureHDInBundlePaths;

    [SerializeField]
    private List<string> _textureHDInResourcesPaths;
    #endregion

    #region Accessors

    public List<string> textureSDPaths 
    { 
        get { return _textureSDPaths; } 
    }

    public List<string> textureHDInBundlePaths 
    { 
        get { return _textureHDInBundlePaths; } 
    }

    public List<string> textureHDInResourcesPaths 
    { 
        get { return _textureHDInResourcesPaths; } 
    }

    #endregion

    #region Actions

    public void loadAll(Mode mode)
    {
        AtlasSetting fontAtlas = null;
        foreach(AtlasSetting sett in _atlases)
        {
            if(sett.isFontAtlas() == false)
            {
                sett.load(mode);
            }
            else
            {
                if(sett.checkFontLanguage(Application.systemLanguage))
                    fontAtlas = sett;
                else
                    if(fontAtlas == null && sett.checkFontLanguage(SystemLanguage.English))
                        fontAtlas = sett;
            }
            if(fontAtlas != null)
                fontAtlas.load(mode);
        }
    }

    public void clearReferences()
    {
        _atlases.RemoveAll(i => i.name == "iconAtlas");
        foreach (AtlasSetting atlasEntry in _atlases)
        {
            if (atlasEntry.referenceAsset)
            {
                atlasEntry.referenceAsset.replacement = null;
                atlasEntry.referenceAsset.spriteMaterial = null;
            }

            atlasEntry._fonts.RemoveAll(i => i.referenceAsset == null);
            foreach(FontSetting fontEntry in atlasEntry.fonts)
            {
                if (fontEntry.referenceAsset)
                {
                    fontEntry.referenceAsset.replacement = null;
                    fontEntry.referenceAsset.atlas = null;
                    fontEntry.referenceAsset.material = null;
                }
            }
        }
    }
    #endregion

    #region Accessors

    public UIAtlas mainAtlas
    {
        get
        {
            return _atlases.Find(i => i.atlasTag == AtlasSetting.AtlasTag.MainAtlas).referenceAsset;
        }
    }

    public UIAtlas mainAtlas2
    {
        get
        {
            return _atlases.Find(i => i.atlasTag == AtlasSetting.AtlasTag.MainAtlas2).referenceAsset;
        }
    }

    public UIAtlas lobbyAtlas
    {
        get 
        {
            return _atlases.Find(i => i.atlasTag == AtlasSetting.AtlasTag.LobbyAtlas).referenceAsset;
        }
    }

    public UIFont defaultFont
    {
        get
        {
            return _atlases.Count > 0 ? _atlases[0].defaultFont : null;
        }
    }

    public UIAtlas getAtlasByTag (AtlasSetting.AtlasTag atlasTag)
    {
        return _atlases.Find(i => i.atlasTag == atlasTag).referenceAsset;
    }

    #endregion

    #region Static methods

    public static UIResourcesContainer getContainer ()
    {
        if (_container == null)
        {
            _container = Resources.Load("textures/interface/uiResources", typeof(UIResourcesContainer)) as UIResourcesContainer;
        }
        return _container;
    }

    private static string _getResourceNameByAssetPath (string path)
    {
        var sb = new StringBuilder(path);
        sb.Replace("assets/resources/", string.Empty);
        sb.Replace("assets/bundled_resources/", "bundled_resources/");
        sb.Replace(".prefab", string.Empty);
        return sb.ToString();
    }

    #endregion
}
