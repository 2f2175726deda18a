/*
 * Shows one page of the paged notification window: an optional image, a localized title and text,
 * and arrows that reflect the page's position. NotificationWindow sets page, pageIndex, pagesCount
 * and notificationWindow before it calls setContent. The bottom button scrolls to the next page,
 * or closes the window on the last page. The top close button closes the window from any page.
 */
using UnityEngine;
using Veltelix.Common;
using Logic;
using SharedTypes;

public class NotificationPage : PagedScrollPage
{
    [SerializeField]
    private UILabel _textLabel;

    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private UIButton2 _bottomCloseButton;

    [SerializeField]
    private GameObject _leftArrow;

    [SerializeField]
    private GameObject _rightArrow;

    [SerializeField]
    private UIButton2 _closeButton;

    public NotificationData.Page page { get; set; }
    public int pageIndex { get; set; }
    public int pagesCount { get; set; }
    public NotificationWindow notificationWindow { get; set; }

    public void clearTexture()
    {
        _texture.mainTexture = null;
    }

    public void setContent()
    {
        var languageKey = Veltelix.Common.TextStorage.Language.GetLanguageKey();

        // The image comes from the shared ImagesCache. If no texture is returned, the texture
        // widget is hidden instead of showing an earlier image.
        var texture = ImagesCache.Instance.GetImage(page.imageLink);

        if (texture != null)
        {
            UIForm.ui_setActiveRec(_texture, true);
            ImagesCache.SetUITextureAndSize(_texture, texture);
        }
        else
        {
            UIForm.ui_setActiveRec(_texture, false);
        }

        // The title and text are only overwritten when a translation exists for the current
        // language; otherwise the labels keep their previous text.
        if (page.title.ContainsKey(languageKey))
        {
            _titleLabel.text = page.title[languageKey];
        }

        if (page.text.ContainsKey(languageKey))
        {
            _textLabel.text = page.text[languageKey];
        }

        // For example, with 3 pages, index 0 shows only the right arrow and index 2 shows only the
        // left arrow.
        UIForm.ui_setActiveRec(_leftArrow, pageIndex > 0);
        UIForm.ui_setActiveRec(_rightArrow, pageIndex < pagesCount - 1);
    }

    private void _onCloseClicked()
    {
        // For example, with pagesCount 3: pageIndex 1 gives 3 > 2, so the drag panel springs to
        // the negated local position of the page at rightIdx, which centres that page; pageIndex 2
        // hides the window instead.
        if (pagesCount > pageIndex + 1)
        {
            SpringPanel.Begin(notificationWindow._dragPanel.gameObject,
                              -1 * notificationWindow._pages[notificationWindow.rightIdx].transform.localPosition, 8);
        }
        else
        {
            notificationWindow.hide(UIWindow.WindowMode.Animated);
        }
    }

    protected override void onAwake()
    {
        base.onAwake();
        _bottomCloseButton.onAction += _onCloseClicked;
        _closeButton.onAction += () => notificationWindow.hide(UIWindow.WindowMode.Animated);
    }
}
