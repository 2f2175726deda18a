/*
 * Shows a message box with a title, body text and one OK button. setContent fills the labels and
 * wraps the handler. Empty button text hides the button label and shows its icon, and any other
 * text does the reverse. onWindowShow repeats that choice from the label's current text, and the
 * back input is routed to the OK button.
 */
using System;

using UnityEngine;

using Extensions;


public class UIMessageBox2 : UIWindow {

    public delegate void ButtonHandler();

    [SerializeField]
    private UIButton2       m_okButtonObj;
    [SerializeField]
    private UISprite        m_okButtonIcon;
    [SerializeField]
    private UILabel         m_textLabel;
    [SerializeField]
    private UILabel         m_titleLabel;

    /// <summary>
    /// Returns whatever action setContent last installed on the button.
    /// </summary>
    public Action getOkButtonAction()
    {
        return this.m_okButtonObj.onAction;
    }

    /// <summary>
    /// Passes empty button text, so the button shows its icon rather than a label.
    /// </summary>
    public void setContent(string title, string text, ButtonHandler okHandler)
    {
        setContent(title, text, string.Empty, okHandler);
    }

    public void setContent(string title,string text, string buttonText, ButtonHandler okHandler)
    {
        m_titleLabel.text = title;
        m_textLabel.text = text;

        UILabel l = m_okButtonObj.GetComponentInChildren<UILabel>();
        l.text = buttonText;
        UIForm.ui_setActiveRec(l, buttonText != string.Empty);
        UIForm.ui_setActiveRec(m_okButtonIcon, buttonText == string.Empty);

        // Replaces any earlier action on each call; with a null okHandler the installed action
        // does nothing.
        m_okButtonObj.onAction = ()=>
        {
            if (okHandler != null)
                okHandler();
        };
    }

	public string GetTitle()
	{
		return m_titleLabel.text;
	}

	public string GetText()
	{
		return m_textLabel.text;
	}

    protected override void onWindowShow()
    {
        UILabel l = m_okButtonObj.GetComponentInChildren<UILabel>();
        UIForm.ui_setActiveRec(l, l.text != string.Empty);
        UIForm.ui_setActiveRec(m_okButtonIcon, l.text == string.Empty);
    }

    protected override void onAwake()
    {
        // The back input triggers the OK button, so its handler also runs on back.
        bindInputEvent(InputEvent.ButtonBack, m_okButtonObj);
    }
}
