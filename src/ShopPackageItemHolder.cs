/*
 * Groups ShopPackageItem slots under one form and classifies the group by how many slots it holds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.Common;
using UnityEngine;


public class ShopPackageItemHolder : UIForm
{
	public enum Type
	{
		Single,
		Double,
		Invalid
	}

	[SerializeField] private List<ShopPackageItem> _packages; // Cannot use ReadOnlyCollection because of Unity Editor

	/// <summary>
	/// One slot is Single and two is Double; zero or three or more is Invalid.
	/// </summary>
	public Type packageType 
	{
		get 
		{
			switch( packages.Count ) 
			{
			case 1:
				return Type.Single;
			case 2:
				return Type.Double;
			default:
				return Type.Invalid;
			}
		}
	}
	
	public ReadOnlyCollection<ShopPackageItem> packages
	{
		// Each read wraps the live list, so later edits to it show through.
		get { return _packages.AsReadOnly(); }
	}

	public void clearTextureReferences()
	{
		foreach (ShopPackageItem shopPackageItem in _packages)
		{
			shopPackageItem.clearTextureReferences();
		}
	}
}
