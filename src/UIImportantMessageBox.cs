/*
 * A single-button message box. setContent fills in the text and the button caption and installs
 * the OK action. When the caption is empty, a checkmark and an icon are shown in place of the
 * label. The back input is bound to the OK button. onWindowShow reapplies label and icon
 * visibility from the label's current text.
 */
using UnityEngine;
using System;

using Ether;

using EtherGUI;

public class UIImportantMessageBox : UIWindow
{
    public delegate void ButtonHandler();

    [SerializeField]
    private UIButton2 m_okButtonObj;

    [SerializeField]
    private UISprite m_okButtonIcon;

    [SerializeField]
    private UILabel m_textLabel;

    [SerializeField]
    private UISprite m_checkmark;

    public Action getOkButtonAction()
    {
        return m_okButtonObj.onAction;
    }

    public void setContent(string text, ButtonHandler okHandler)
    {
        setContent(text, string.Empty, okHandler);
    }

    /// <summary>
    /// An empty buttonText means no caption: the checkmark and icon are shown and the label is
    /// hidden. Any other text shows the label only.
    /// </summary>
    public void setContent(string text, string buttonText, ButtonHandler okHandler)
    {
        EtherDbg.Assert("jdoe", text != null);

        _setText(text);

        UILabel buttonLabel = m_okButtonObj.GetComponentInChildren<UILabel>();
        buttonLabel.text = buttonText;
        UIForm.ui_setActiveRec(m_checkmark, buttonText == string.Empty);
        UIForm.ui_setActiveRec(buttonLabel, buttonText != string.Empty);
        UIForm.ui_setActiveRec(m_okButtonIcon, buttonText == string.Empty);

        // onAction is replaced, not appended to, so each setContent call drops the previous
        // handler. A null okHandler leaves a button that does nothing.
        m_okButtonObj.onAction = () =>
        {
            if (okHandler != null)
            {
                okHandler();
            }
        };
    }
    
    public string GetLabelText()
    {
        return m_textLabel.text;
    }

    private void _setText(string text)
    {
        EtherDbg.Assert("jdoe", m_textLabel != null);
        EtherDbg.Assert("jdoe", text != null);

        m_textLabel.text = text;        
    }

    protected override void onWindowShow()
    {
        var buttonLabel = m_okButtonObj.GetComponentInChildren<UILabel>();
        UIForm.ui_setActiveRec(buttonLabel, buttonLabel.text != string.Empty);
        UIForm.ui_setActiveRec(m_okButtonIcon, buttonLabel.text == string.Empty);
    }
    
    protected override void onAwake()
    {
        EtherDbg.Assert("jdoe", m_okButtonObj != null);
        EtherDbg.Assert("jdoe", m_textLabel != null);

        // The back input is routed to the OK button, so dismissing with back runs the same handler
        // as pressing OK.
        bindInputEvent(InputEvent.ButtonBack, m_okButtonObj);
    }
}
