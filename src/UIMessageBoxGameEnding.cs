/*
 * A message box with a title, body text and one button whose caption is optional. An empty caption
 * hides the label and shows an icon in its place. setContent replaces the OK action on each call.
 * onWindowShow reapplies visibility from the label's current text, so a caption set on the label
 * before showing is also honoured. The back input is bound to the OK button.
 */
using UnityEngine;
using System;

public class UIMessageBoxGameEnding : UIWindow
{
    public delegate void ButtonHandler();

    [SerializeField]
    private UIButton2 m_okButtonObj;

    [SerializeField]
    private UISprite m_okButtonIcon;

    [SerializeField]
    private UILabel m_textLabel;

    [SerializeField]
    private UILabel m_titleLabel;

    public Action getOkButtonAction()
    {
        return m_okButtonObj.onAction;
    }

    public void setContent(string title, string text, ButtonHandler okHandler)
    {
        setContent(title, text, string.Empty, okHandler);
    }
    /// <summary>
    /// This box makes no null assertions: the title and text are written exactly as given.
    /// </summary>
    public void setContent(string title, string text, string buttonText, ButtonHandler okHandler )
    {
        m_titleLabel.text = title;
        m_textLabel.text = text;
        UILabel buttonLabel = m_okButtonObj.GetComponentInChildren<UILabel>();
        buttonLabel.text = buttonText;
        UIForm.ui_setActiveRec( buttonLabel, buttonText != string.Empty );
        UIForm.ui_setActiveRec( m_okButtonIcon, buttonText == string.Empty );


        // A null okHandler leaves a button that does nothing, and each call discards the previous
        // action.
        m_okButtonObj.onAction = () =>
        {
            if ( okHandler != null )
            {
                okHandler();
            }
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
        var buttonLabel = m_okButtonObj.GetComponentInChildren<UILabel>();
        UIForm.ui_setActiveRec( buttonLabel, buttonLabel.text != string.Empty );
        UIForm.ui_setActiveRec( m_okButtonIcon, buttonLabel.text == string.Empty );
    }

    protected override void onAwake()
    {
        bindInputEvent(InputEvent.ButtonBack, m_okButtonObj);
    }

}
