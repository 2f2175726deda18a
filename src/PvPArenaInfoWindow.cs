/*
 * Info window opened from the top panel's info button. Each time it is shown, it reads league
 * data, shows the banner image if cached, and sets the main text to the localized banner tooltip.
 * The OK and close buttons both hide it with animation.
 */
using UnityEngine;
using Veltelix.Common;

public class PvPArenaInfoWindow : UIWindow
{
    [SerializeField]
    private UIButton2 _okButton;

    [SerializeField]
    private UIButton2 _closeButton;

    [SerializeField]
    private UILabel _mainText;

    [SerializeField]
    private UITexture _eventTexture;

    protected override void onWindowShow()
    {
        SharedTypes.LeagueData leagueData = Logic.ArenaPvPManager.leagueData;
        if (leagueData == null)
        {
            // With no league data, the window keeps whatever content it showed before.
            return;
        }

        string language = TextStorage.Language.GetLanguageKey();

        Texture2D eventBannerTexture = null;
        if (!string.IsNullOrEmpty(leagueData.imageLinkId))
        {
            eventBannerTexture = ImagesCache.Instance.GetImage(leagueData.imageLinkId);
        }

        // The banner is shown only if the image is already in the cache.
        if (eventBannerTexture != null)
        {
            _eventTexture.gameObject.SetActive(true);
            ImagesCache.SetUITextureAndSize(_eventTexture, eventBannerTexture);
        }
        else
        {
            _eventTexture.gameObject.SetActive(false);
        }

        string tooltip = string.Empty;
        // A missing translation leaves the previous text in place.
        if (leagueData.arenaBannerTooltip.TryGetValue(language, out tooltip))
        {
            _mainText.text = tooltip;
        }
    }

    protected override void onAwake()
    {
        getEventListener(_okButton).onClick += s =>
        {
            hide(WindowMode.Animated);
        };

        getEventListener(_closeButton).onClick += s =>
        {
            hide(WindowMode.Animated);
        };
    }
}
