/*
 * Shows a price: the cost text, an optional quantity, and an icon picked by resource type. Ether
 * and gold icons come from the main atlas and honor points from the second atlas. Any other
 * resource hides the icon.
 */
using UnityEngine;

public class PriceReminder : MonoBehaviour
{
	[SerializeField]
	public UISprite m_sprite;
	[SerializeField]
	public UILabel m_costLabel;
	[SerializeField]
	public UILabel m_quantityLabel;
	private string m_etherIcon = "fuse/ephire_icon";
	private string m_goldIcon = "briefing/bbrf_resourses_icon_gold";
	private string m_honorIcon = "metagame_new/honor_80";
	public virtual void SetContent(SharedTypes.UserResource resource, string cost, int quantity)
	{
		// Re-activates the icon first, so a hide from an earlier call with an unlisted resource
		// does not stick.
		this.m_sprite.gameObject.SetActive(true);
		if (this.m_quantityLabel != null)
		{
			this.m_quantityLabel.text = quantity.ToString();
		}
		switch (resource)
		{
		case SharedTypes.UserResource.ETHER:
			this.m_sprite.atlas = UIResourcesContainer.getContainer().getAtlasByTag(UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas);
			this.m_sprite.spriteName = this.m_etherIcon;
			break;
		case SharedTypes.UserResource.FRIENDS_POINTS:
			this.m_sprite.atlas = UIResourcesContainer.getContainer().getAtlasByTag(UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas2);
			this.m_sprite.spriteName = this.m_honorIcon;
			break;
		case SharedTypes.UserResource.GOLD:
			this.m_sprite.atlas = UIResourcesContainer.getContainer().getAtlasByTag(UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas);
			this.m_sprite.spriteName = this.m_goldIcon;
			break;
		default:
			this.m_sprite.gameObject.SetActive(false);
			break;
		}
		this.m_costLabel.text = cost;
	}
}
