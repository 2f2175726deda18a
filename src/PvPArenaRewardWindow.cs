/*
 * Shows a PvP arena reward: a league name in the player's language, an icon taken from the image
 * cache, and a text built from the rank and the reward packages' descriptions. SetContent stores
 * the packages, and pressing the get button queues a GoodsUnpackTask for them. The button handler
 * then drops the stored packages, clears the last arena reward in the user stats and hides the
 * window. When the window is hidden, the icon's texture is released.
 */
using System.Collections.Generic;

using UnityEngine;
using Veltelix.Common;
using Logic;
using SharedTypes;

public class PvPArenaRewardWindow : UIWindow
{
    #region Fields
    /// <summary>Кнопка.</summary>
    [SerializeField]
    private UIButton2 _getButton;
    [SerializeField]
    private UITexture _rewardIcon;
    [SerializeField]
    private UILabel _rewardLabel;
    [SerializeField]
    private UILabel _rewardText;
    #endregion

    /// <summary>
    /// Kept from SetContent until the button is pressed, and null afterwards, so a second press
    /// queues no further unpack task.
    /// </summary>
    private Dictionary<MailboxEntry, GoodsPackage> _packages = null;

    #region Methods

    /// <summary>Событие создания.</summary>
    protected override void onAwake()
    {
        this.getEventListener(_getButton).onClick += this.OnGetButtonClick;
    }

    public void SetContent(PvPArenaRewardMessage pvpArenaRewardMessage, Dictionary<MailboxEntry, GoodsPackage> packages, string imageId)
    {
        _packages = packages;

        if (pvpArenaRewardMessage != null)
        {
            string language = TextStorage.Language.GetLanguageKey();

            // The league label is shown only when a name exists for the current language key.
            if (pvpArenaRewardMessage.leagueName != null && pvpArenaRewardMessage.leagueName.ContainsKey(language))
            {
                _rewardLabel.gameObject.SetActive(true);
                _rewardLabel.text = pvpArenaRewardMessage.leagueName[language];
            }
            else
            {
                _rewardLabel.gameObject.SetActive(false);
            }

            Texture2D iconTexture = ImagesCache.Instance.GetImage(imageId);

            if (iconTexture != null)
            {
                _rewardIcon.gameObject.SetActive(true);
                _rewardIcon.mainTexture = iconTexture;
            }
            else
            {
                _rewardIcon.gameObject.SetActive(false);
            }

            // Descriptions are joined with commas, e.g. "A" and "B" give "A, B". Packages with no
            // mailboxDesc, or with no entry for the language, are skipped.
            string packageDesc = string.Empty;

            foreach (KeyValuePair<MailboxEntry, GoodsPackage> kvp in packages)
            {
                if (kvp.Value.mailboxDesc == null)
                {
                    continue;
                }

                string mbe = null;

                if (kvp.Value.mailboxDesc.TryGetValue(language, out mbe))
                {
                    if (packageDesc == string.Empty)
                    {
                        packageDesc = mbe;
                    }
                    else
                    {
                        packageDesc += ", " + mbe;
                    }
                }
            }

            string rewardText = TextStorage.GetText("PvpArena_RewardTemplate");
            _rewardText.gameObject.SetActive(true);
            // The template gets the rank as its first argument and the joined descriptions as its
            // second.
            _rewardText.text = string.Format(rewardText, pvpArenaRewardMessage.rank, packageDesc);
        }
        else
        {
            // With no message, all three views are hidden, but the packages stay stored, so the
            // button still queues their unpacking.
            _rewardText.gameObject.SetActive(false);
            _rewardLabel.gameObject.SetActive(false);
            _rewardIcon.gameObject.SetActive(false);
        }
    }

    protected override void onWindowHidden()
    {
        // Releases the reference to the cached texture once the window is fully hidden.
        _rewardIcon.mainTexture = null;
    }

    /// <summary>Событие нажатия.</summary>
    private void OnGetButtonClick(GameObject go)
    {
        if (_packages != null)
        {
            GameCore.Session.TaskManager.addTask(new GoodsUnpackTask(_packages));
        }

        _packages = null;

        // Clears the stored reward so it is not offered again.
        UserData.Stats.LastPvpArenaReward = null;

        this.hide(WindowMode.Animated);
    }
    #endregion
}
