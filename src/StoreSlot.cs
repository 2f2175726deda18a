/*
 * A store entry that holds a goods package and writes its cost as text. It can load an icon from a
 * URL into its texture, and it wires its buy button to a click handler.
 */
using SharedTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreSlot : UIForm
{
	[SerializeField]
	private UILabel m_nameLabel;

	[SerializeField]
	private UILabel m_descriptionLabel;

	[SerializeField]
	private UILabel m_costLabel;

	[SerializeField]
	private UIButton m_buyButton;

	[SerializeField]
	private UITexture m_iconTexture;

	private UIGrid m_grid;

	private GoodsPackage m_goods;

	public UIGrid parentGrid
	{
		get
		{
			return this.m_grid;
		}
		set
		{
			this.m_grid = value;
		}
	}

	public GoodsPackage goods
	{
		get
		{
			return this.m_goods;
		}
		private set
		{
			this.m_goods = value;
		}
	}

	public void SetContent(GoodsPackage _goods)
	{
		this.goods = _goods;
		// Example: a baseCost of 100 gives "100 " followed by the resource type's enum name.
		this.m_costLabel.text = _goods.baseCost.ToString() + " " + _goods.resourceType.ToString();
	}

	private IEnumerator _loadIcon(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		// After the download, the texture widget takes the image's pixel size, and its depth rises
		// by 100 on each load.
		this.m_iconTexture.width = www.texture.width;
		this.m_iconTexture.height = www.texture.height;
		this.m_iconTexture.mainTexture = www.texture;
		this.m_iconTexture.depth += 100;
		yield break;
	}

	private void _onClick()
	{
	}

	protected override void onAwake()
	{
		UIEventListener eventListener = base.getEventListener(this.m_buyButton);
		// Delegate.Combine appends this handler to any existing click handlers instead of
		// replacing them.
		eventListener.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(eventListener.onClick, new UIEventListener.VoidDelegate(delegate(GameObject button)
		{
			this._onClick();
		}));
	}
}
