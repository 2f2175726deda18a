/*
 * A single-button message box with a header. setContent sets the body and header text and replaces
 * the OK button's action. The back input is bound to the OK button. Unlike UIImportantMessageBox,
 * this box never changes the button caption or the icon's visibility.
 */
using UnityEngine;
using System;

using Ether;

using EtherGUI;
    
public class UIMessageBox : UIWindow
{
    public delegate void ButtonHandler();

    [SerializeField]
    private UIButton2 m_okButtonObj;

    [SerializeField]
    private UISprite m_okButtonIcon;

    [SerializeField]
    private UILabel m_textLabel;

    [SerializeField]
    private UILabel m_headerLabel;

    [SerializeField]
    private UISprite m_checkmark;

    public Action getOkButtonAction()
    {
        return m_okButtonObj.onAction;
    }

    public void setContent(string text, ButtonHandler okHandler)
    {
        // Passes an empty header, so a header left from an earlier call is cleared.
        setContent(text, string.Empty, string.Empty, okHandler);
    }

    public void setContent(string text, string buttonText, string headerText, ButtonHandler okHandler)
    {
        EtherDbg.Assert("jdoe", text != null);

        _setText(text);

        m_headerLabel.text = headerText;

        // The action is replaced on every call, and a null okHandler results in a button that does
        // nothing.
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
    
    protected override void onAwake()
    {
        EtherDbg.Assert("jdoe", m_okButtonObj != null);
        EtherDbg.Assert("jdoe", m_textLabel != null);

        bindInputEvent(InputEvent.ButtonBack, m_okButtonObj);
    }
}
