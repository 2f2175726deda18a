/*
 * Lays out a story dialog window: setContent fills the speaker name, the character render and the
 * text, then sizes both halves of the frame background and the text label from the screen width in
 * UI units. The frame height follows the text label height plus padding, and onUpdate sets it
 * again every frame so it tracks later label changes. The size properties default to zero unless
 * set before setContent.
 */
using UnityEngine;
using Data;


public class StoryWindowPanel : UIForm
{
	[SerializeField] private UILabel _textLabel;

	public int frameMinHeight { get; set; }

	public int framePadding { get; set; }

	public int frameBackgroundHorzPadding { get; set; }

	public int frameBackgroundMinWidth { get; set; }

	public int textBackgroundHorzPadding { get; set; }

	public int textMinScreenHorzPadding { get; set; }



	[SerializeField] private UILabelSymbolDrawer _textLabelSymbolDrawer;
	[SerializeField] private UILabel _nameLabel;
	[SerializeField] private UITexture _characterImage;
	
	[SerializeField] private UISprite _frameBackgroundLeft;
	[SerializeField] private UISprite _frameBackgroundRight;

	private void _setFrameHeight()
	{
		_frameBackgroundLeft.height = Mathf.Max(_textLabel.height + framePadding, frameMinHeight);
	}

	public void setContent(string name, string text, DialogDataEntry param)
	{
		_nameLabel.text = name;
		_textLabelSymbolDrawer.calculateNow = true;
		Texture2D tex=DataLoader.LoadUnitRender(param.Icon);
		if(tex)
		{
			_characterImage.gameObject.SetActive(true);
			_characterImage.mainTexture = tex;
		}
		else
		{
			_characterImage.gameObject.SetActive(false);
		}

		// Converts screen pixels into UI units, e.g. activeHeight 720 on a 1920x1080 screen gives
		// ratio 0.667 and a width of 1280; without a UI root the pixel width is used as is.
		float activeToScreenHeightRatio = (EoUIRoot.uiRoot == null)? 1 : (float)EoUIRoot.uiRoot.activeHeight / Screen.height;
		int activeScreenWidth = Mathf.RoundToInt(activeToScreenHeightRatio * Screen.width);

		int frameBackgroundWidth = Mathf.Max(activeScreenWidth - frameBackgroundHorzPadding, frameBackgroundMinWidth);
		// Integer division, so an odd total width loses one unit between the two halves.
		_frameBackgroundLeft.width = frameBackgroundWidth / 2;
		_frameBackgroundRight.width = frameBackgroundWidth / 2;

		int textWidth = frameBackgroundWidth - textBackgroundHorzPadding;
		textWidth = Mathf.Min(textWidth, activeScreenWidth - textMinScreenHorzPadding);
		_textLabel.width = textWidth;
		
		_textLabel.text = text;
		// Anchors are refreshed after the new text is set, before the frame height is taken from
		// the label height.
		_textLabel.UpdateAnchors();
		
		_setFrameHeight();
	}

	protected override void onUpdate()
	{
		_setFrameHeight();
	}
}
