/*
 * A ScriptableObject asset holding a serialized list of label style presets (font, size, overflow,
 * alignment, colors, outline or shadow effect, gradient), loaded lazily from Resources and shared
 * through a static accessor. Lookups by id go either through a linear scan of the list or through
 * a static dictionary that is rebuilt from the list on every access. New ids are drawn at random
 * until one is absent from that rebuilt dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UILabelSettings : ScriptableObject
{
    #region Nested types

    [Serializable]
    public class Preset
    {
        [SerializeField]
        private int _id;
        [SerializeField]
        private string _name;
        [SerializeField]
        private UIFont _nguiFont;
        [SerializeField]
        private int _fontSize = 28;
        [SerializeField]
        private UILabel.Overflow _overflow = UILabel.Overflow.ResizeHeight;
        [SerializeField]
        private NGUIText.Alignment _alignment;
        [SerializeField]
        private Color _color = Color.white;
        [SerializeField]
        private UILabel.Effect _effectStyle;
        [SerializeField]
        private Color _effectColor = Color.white;
        [SerializeField]
        private Vector2 _effectDistance = Vector2.one;
        [SerializeField]
        private bool _applyGradient;
        [SerializeField]
        private Color _gradientTop = Color.white;
        [SerializeField]
        private Color _gradientBottom = new Color(0.7f, 0.7f, 0.7f);
        
        public Preset() {}

        /// <summary>
        /// Sets only the id and a default name; every other field keeps its initializer, such as
        /// size 28, ResizeHeight overflow, white colors and a 0.7 grey gradient bottom.
        /// </summary>
        public Preset(int id)
        {
            _id = id;
            _name = "New preset";
        }       
        
        public static readonly int INVALID_ID = -1;

        #region Accessors

        public int id { get { return _id; } }
        public string name { get { return _name; } }
        public UIFont nguiFont { get { return _nguiFont; } }
        public int fontSize { get { return _fontSize; } }
        public UILabel.Overflow overflowMethod { get { return _overflow; } }
        public NGUIText.Alignment alignment { get { return _alignment; } }
        public Color color { get { return _color; } }
        public UILabel.Effect effectStyle { get { return _effectStyle; } }
        public Color effectColor { get { return _effectColor; } }
        public Vector2 effectDistance { get { return _effectDistance; } }
        public bool applyGradient { get { return _applyGradient; } }
        public Color gradientTop { get { return _gradientTop; } }
        public Color gradientBottom { get { return _gradientBottom; } }

        #endregion
    }
    
    #endregion
    
    private static UILabelSettings _instance;

    public static UILabelSettings instance
    {
        get
        {
            // If the asset is missing, the load yields null, so the load is retried on every
            // access and members reached through the instance throw.
            if (_instance == null)
            {
                _instance = Resources.Load("textures/interface/UILabelSettings", typeof(UILabelSettings)) as UILabelSettings;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Scans the whole list and returns null when no preset has the id.
    /// </summary>
    public static UILabelSettings.Preset getPresetLinearSearch(int presetId)
    {
        return instance._presets.Find(i => (i.id == presetId));
    }
   
    [SerializeField, HideInInspector]
    private List<UILabelSettings.Preset> _presets = new List<UILabelSettings.Preset>();

    private static Dictionary<int, Preset> _idToPreset = new Dictionary<int, Preset>();
    public static Dictionary<int, Preset> presets
    {
        get 
        {
            // The same static dictionary is cleared and refilled on each get, so a reference kept
            // from an earlier call changes with the next access.
            _idToPreset.Clear();
            foreach (var p in instance._presets)
            {
                // With duplicate ids, the first preset in list order is kept and each later one is
                // only logged.
                if (_idToPreset.ContainsKey(p.id))
                {
                    Debug.LogError("Preset duplicate with the id "+p.id+" found");
                }
                else
                {
                    _idToPreset.Add(p.id, p);
                }
            }
            return _idToPreset;
        }
    }
    
    /// <summary>
    /// Repeats random draws until the id is not already used, rebuilding the preset dictionary once
    /// beforehand.
    /// </summary>
    private int _getUniqueId()
    {
        var presetsDictionary = UILabelSettings.presets;
        int id = UILabelSettings.Preset.INVALID_ID;
        
        do
        {
            id = SharedTypes.RandomStatic.Next(0, int.MaxValue);
        }
        while (presetsDictionary.ContainsKey(id));
        return id;
    }
}
