/*
 * Yes/no dialog window: setContent fills the message and button captions and binds the two
 * handlers, and the back button acts as no.
 */
using UnityEngine;
using Ether;
using Veltelix.Common;

public class UIDialogBox : UIWindow
{
    public delegate void ButtonHandler();

    [SerializeField]
    private UIButton2 m_yesButtonObj;
    [SerializeField]
    private UIButton2 m_noButtonObj;
    [SerializeField]
    private UILabel m_titleLabel;
    [SerializeField]
    private UILabel m_textLabel;
    [SerializeField]
    private UILabel m_yesTextLabel;
    [SerializeField]
    private UILabel m_noTextLabel;

    /// <summary>
    /// Returns the wrapper set by setContent, not the handler passed in.
    /// </summary>
    public System.Action getYesButtonAction()
    {
        return m_yesButtonObj.onAction;
    }

    public System.Action getNoButtonAction()
    {
        return m_noButtonObj.onAction;
    }

    /// <summary>
    /// Clears the title and replaces empty captions with the stored yes/no texts. The handlers
    /// replace earlier ones and are wrapped so a null handler makes the button do nothing. Hiding
    /// the dialog is left to the handlers.
    /// </summary>
    public void setContent(string text, ButtonHandler yesHandler, ButtonHandler noHandler, string yesStr = "", string noStr = "")
    {
        EtherDbg.Assert("uidev", text != null);
        m_titleLabel.text = string.Empty;
        if(string.IsNullOrEmpty(yesStr))
        {
            yesStr = TextStorage.GetText("yes_button");
        }

        if(string.IsNullOrEmpty(noStr))
        {
            noStr = TextStorage.GetText("no_button");
        }

        _setText(text, yesStr, noStr);
        
        m_yesButtonObj.onAction = () => { if(yesHandler != null) yesHandler(); };
        m_noButtonObj.onAction = () => { if(noHandler != null) noHandler(); };
    }

    public string GetLabelText()
    {
        return m_textLabel.text;
    }

    private void _setText(string text, string yesStr, string noStr)
    {
        EtherDbg.Assert("uidev", text != null);
        // The text label is optional here, though onAwake asserts that it is set.
        if (m_textLabel != null)
        {
            m_textLabel.text = text;
        }

        m_yesTextLabel.text = yesStr;
        m_noTextLabel.text = noStr;
    }

    protected override void onAwake()
    {        
        EtherDbg.Assert("uidev", m_yesButtonObj != null);        
        EtherDbg.Assert("uidev", m_noButtonObj != null);        
        EtherDbg.Assert("uidev", m_textLabel != null);

        // escape
        bindInputEvent(InputEvent.ButtonBack, m_noButtonObj);
    }
}
