/*
 * Tooltip window showing a localized hint for one resource. ResourcesPanel sets worldPos and
 * userResource before calling show, and a click on the background hides it with animation.
 */
using Veltelix.Common;
using UnityEngine;


public class ResourcesPanelHint : UIWindow
{
  [SerializeField]
  private Transform _widget;

  [SerializeField]
  private UILabelSymbolDrawer _textLabel;

  [SerializeField]
  private UIBounds _bounds;

  public Vector2 worldPos {get;set;}
  public SharedTypes.UserResource userResource {get;set;}

  /// <summary>
  /// Any other resource value leaves the previous text. Only x and y follow worldPos; the widget
  /// keeps its own z.
  /// </summary>
  protected override void onWindowShow ()
  {
    switch (userResource) {
      case SharedTypes.UserResource.GOLD:
        _textLabel.label.text = TextStorage.GetText ("ResourcesPanel_MatterHint");
        break;
      case SharedTypes.UserResource.CRYSTALS:
        _textLabel.label.text = TextStorage.GetText ("ResourcesPanel_CrystalsHint");
        break;
      case SharedTypes.UserResource.ETHER:
        _textLabel.label.text = TextStorage.GetText ("ResourcesPanel_EtherHint");
        break;
      case SharedTypes.UserResource.FRIENDS_POINTS:
        _textLabel.label.text = TextStorage.GetText ("ResourcesPanel_HonorPointsHint");
        break;
      case SharedTypes.UserResource.LIVES:
        _textLabel.label.text = TextStorage.GetText ("ResourcesPanel_LivesHint");
        break;
    }
    // Asks the symbol drawer to recalculate after the text change.
    _textLabel.calculateNow = true;
    _widget.position = new Vector3 (worldPos.x, worldPos.y, _widget.position.z);
  }

  protected override void onAwake ()
  {
    getEventListener (backgroundCollider).onClick += 
      delegate(GameObject go) {hide (WindowMode.Animated);};
  }
}
