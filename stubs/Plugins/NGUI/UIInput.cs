// Stand-in for the UI kit's text input (UIInput): keeps the value set, shows it in its label (or
// defaultText, in defaultColor, while empty) and calls onChange when the value changes. A press
// selects it (onSelect); while selected it takes the characters typed in each frame
// (Input.inputString): a backspace takes the last one off, the return key submits (onSubmit).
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

    private bool mSelected;

    private void Start()
    {
        UpdateLabel();
    }

    private void OnSelect(bool selected)
    {
        mSelected = selected;
        if (selected)
            EventDelegate.Execute(onSelect);
    }

    private void Update()
    {
        if (!mSelected)
            return;
        foreach (char c in Input.inputString)
        {
            if (c == '\b')
                value = mValue.Length > 0 ? mValue.Substring(0, mValue.Length - 1) : mValue;
            else if (c == '\n' || c == '\r')
                EventDelegate.Execute(onSubmit);
            else
                value = mValue + c;
        }
    }
}
