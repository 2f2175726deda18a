// Stand-in for the UI kit's text input (UIInput): keeps the value set, shows it in its label (or
// defaultText, in defaultColor, while empty) and calls onChange when the value changes. The UI
// camera stand-in sends no selection or typing, so onSelect and onSubmit are kept and not called.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public string defaultText = string.Empty;
    public Color defaultColor = new Color(0.7f, 0.7f, 0.7f, 1f);
    public Color activeTextColor = Color.white;

    public List<EventDelegate> onSelect = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    private string mValue = string.Empty;

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? string.Empty;
            if (mValue == v)
                return;
            mValue = v;
            UpdateLabel();
            EventDelegate.Execute(onChange);
        }
    }

    private void UpdateLabel()
    {
        if (label == null)
            return;
        bool empty = string.IsNullOrEmpty(mValue);
        label.text = empty ? defaultText : mValue;
        label.color = empty ? defaultColor : activeTextColor;
    }

    private void Start()
    {
        UpdateLabel();
    }
}
