/*
 * Serializable tutorial-shop data: a category has a sprite name and packages, and each package a
 * sprite name and weighted units. Lists are exposed read-only, and each unitRandomizer read builds
 * a new weighted randomizer over the package's units.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace SharedTypes.TutorialShop
{
	[System.Serializable]
	public class Category
	{
		[SerializeField] string _imageSpriteName;		
		[SerializeField] List<Package> _packages = new List<Package>();

		UIResourcesContainer.AtlasSetting.AtlasTag _atlasTag = UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas;

		/// <summary>
		/// AsReadOnly wraps the list without copying, so later changes to _packages show through.
		/// </summary>
		public ReadOnlyCollection<Package> packages {get{ return _packages.AsReadOnly();}}

		public string imageSpriteName { get { return _imageSpriteName; } }

		[System.Serializable]
		public class Package
		{			
			[SerializeField] string _imageSpriteName;
			[SerializeField] List<Unit> _units = new List<Unit>();

			UIResourcesContainer.AtlasSetting.AtlasTag _atlasTag = UIResourcesContainer.AtlasSetting.AtlasTag.MainAtlas;
			
			/// <summary>
			/// Looked up on every read from the global container by the fixed main-atlas tag.
			/// </summary>
			public UIAtlas atlas {
				get{
					return UIResourcesContainer.getContainer().getAtlasByTag(_atlasTag);
				}
			}

			public string imageSpriteName { get { return _imageSpriteName; } }

			public WeightedRandomizer<Unit> unitRandomizer {
				get {
					var randomizer = new WeightedRandomizer<Unit>();
					foreach(var unit in _units) 
						randomizer.Set(stuff: unit, weight: (float)unit.weight, desc: string.Empty);// weight is integer actually
					return randomizer;
				}
			}


			[System.Serializable]
			public class Unit
			{
				[SerializeField] int _unitId;
				[SerializeField] int _weight;
				public int unitId { get { return _unitId; } }

				public int weight {get{ return _weight;}}

			}


		}

	}
}
