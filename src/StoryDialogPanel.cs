/*
 * Form for one story dialog line: a character icon and title on the left or right, plus the text.
 * setContent fills it in, and either close button raises onClose.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StoryDialogPanel : UIForm
{
  [SerializeField]
  private UIButton _leftCloseButton;

  [SerializeField]
  private UIButton _rightCloseButton;

  [SerializeField]
  private GameObject _leftCharacterPanel;

  [SerializeField]
  private GameObject _leftCharacterIconParent;

  [SerializeField]
  private UITexture _leftCharacterIcon;

  [SerializeField]
  private UILabel _leftCharacterTitle;

  [SerializeField]
  private GameObject _rightCharacterPanel;

  [SerializeField]
  private UITexture _rightCharacterIcon;

  [SerializeField]
  private GameObject _rightCharacterIconParent;

  [SerializeField]
  private UILabel _rightCharacterTitle;

  [SerializeField]
  private UILabelSymbolDrawer _textLabel;

  /// <summary>
  /// Sent to the icon material as "_radius" in setContent.
  /// </summary>
  [SerializeField]
  private float _iconRadius = 32f;

  private Transform _lastParent;

  //--------------------------------
  //  Public Events
  //--------------------------------

  public event System.Action onClose;

  /// <summary>
  /// Switches the text label's pivot between its top and bottom forms and keeps left or right
  /// alignment; other pivots become Top or Bottom. It then zeroes the label's local y and resets
  /// this form's position and scale.
  /// </summary>
  private void _setVerticalMode (bool isTop)
  {
    if (isTop) {
      switch (_textLabel.label.pivot) {
        case UIWidget.Pivot.BottomLeft:
          _textLabel.label.pivot = UIWidget.Pivot.TopLeft;
          break;

        case UIWidget.Pivot.BottomRight:
          _textLabel.label.pivot = UIWidget.Pivot.TopRight;
          break;

        case UIWidget.Pivot.Bottom:
        default:
          _textLabel.label.pivot = UIWidget.Pivot.Top;
          break;

      }
    } else {
      switch (_textLabel.label.pivot) {
        case UIWidget.Pivot.TopLeft:
          _textLabel.label.pivot = UIWidget.Pivot.BottomLeft;
          break;

        case UIWidget.Pivot.TopRight:
          _textLabel.label.pivot = UIWidget.Pivot.BottomRight;
          break;
        default:
          _textLabel.label.pivot = UIWidget.Pivot.Bottom;
          break;
      }
    }

    Vector3 pos = _textLabel.transform.localPosition;
    pos.y = 0f;
    _textLabel.transform.localPosition = pos;

    transform.localPosition = Vector3.zero;
    transform.localScale = Vector3.one;
  }

  /// <summary>
  /// The close button goes on the side opposite the character panel; rightCharacter true shows the
  /// right panel and the left close button.
  /// </summary>
  public void setContent (string icon, string title, string text, bool topPosition, bool rightCharacter)
  {
    ui_setActiveRec (_leftCloseButton, rightCharacter);
    ui_setActiveRec (_rightCloseButton, !rightCharacter);

    ui_setActiveRec (_leftCharacterPanel, !rightCharacter);
    ui_setActiveRec (_rightCharacterPanel, rightCharacter);

    _textLabel.label.text = text;
    _textLabel.calculateNow = true;

    UITexture iconWidget = rightCharacter ? _rightCharacterIcon : _leftCharacterIcon;
    iconWidget.textureName = icon;

    // Gives the shader the icon size and centre; a 128x128 icon gets _centerX and _centerY of 64.
    // Without a texture, both icon parents are hidden.
    if (iconWidget.mainTexture != null) {
      iconWidget.material.SetFloat ("_radius", this._iconRadius);
      iconWidget.material.SetFloat ("_scaleX", iconWidget.width);
      iconWidget.material.SetFloat ("_scaleY", iconWidget.height);
      iconWidget.material.SetFloat ("_centerX", iconWidget.width / 2);
      iconWidget.material.SetFloat ("_centerY", iconWidget.height / 2);
    } else {
      ui_setActiveRec (_leftCharacterIconParent, false);
      ui_setActiveRec (_rightCharacterIconParent, false);
    }

    UILabel textWidget = rightCharacter ? _rightCharacterTitle : _leftCharacterTitle;
    textWidget.text = title;
  }

  /// <summary>
  /// Both close buttons raise onClose only when someone has subscribed.
  /// </summary>
  protected override void onAwake ()
  {
    getEventListener (_leftCloseButton).onClick +=
      delegate (GameObject go) {
        if (onClose != null) {
          onClose ();
        }
      };
    getEventListener (_rightCloseButton).onClick +=
      delegate (GameObject go) {
        if (onClose != null) {
          onClose ();
        }
      };
  }

  protected override void onUpdate ()
  {
  }
}
