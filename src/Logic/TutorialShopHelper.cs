/*
 * Builds, on first access, a tutorial store from the configured tutorial categories and grants the
 * single purchase it allows. Each category becomes a paged category with its own page layout, and
 * each package a free goods entry plus a full-row placeholder, with localized texts looked up by
 * category and package index. purchase adds the package's first creature to the collection, marks
 * the tutorial complete, saves, and plays the booster effect whose completion coroutine opens the
 * unit window.
 */
using Common;
using Common.Logger;
using Veltelix.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using UnityEngine;

namespace Logic
{
	/// <summary>
	/// Контроллирует состояние туториального магазина
	/// </summary>
	public static class TutorialShopHelper
	{
		static readonly Logger _log = Logger.get(typeof(TutorialShopHelper));

		/// <summary>
		/// Indices are zero-based: category 1, package 0 gives
		/// ShopTutorial_Category1_Package0_Name.
		/// </summary>
		static readonly string CATEGORY_NAME_KEY = "ShopTutorial_Category{0}_Name";
		static readonly string PACKAGE_NAME_KEY = "ShopTutorial_Category{0}_Package{1}_Name";
		static readonly string PACKAGE_DESC_KEY = "ShopTutorial_Category{0}_Package{1}_Desc";
		static readonly string FREE_KEY = "ShopTutorial_Free";

		static string _languageKey { get { return Veltelix.Common.LanguageExtensions.GetLanguageKey(Veltelix.Common.TextStorage.Language); } }

		static string _getCategoryName(int index) { return Veltelix.Common.TextStorage.GetText(string.Format(CATEGORY_NAME_KEY, index)); }

		static string _getPackageName(int categoryIndex, int packageIndex)
		{
			return Veltelix.Common.TextStorage.GetText(string.Format(PACKAGE_NAME_KEY, categoryIndex, packageIndex));
		}
		static string _getPackageDescription(int categoryIndex, int packageIndex)
		{
			return Veltelix.Common.TextStorage.GetText(string.Format(PACKAGE_DESC_KEY, categoryIndex, packageIndex));
		}

		static StoreLayout _storeLayout;
		static GoodsBundle _goodsBundle;
		


		/// <summary>
		/// goodsId comes from one counter across all categories, so ids run 0, 1, 2 over the whole
		/// store.
		/// </summary>
		static void _createShopData()
		{
			_storeLayout = new StoreLayout();
			_goodsBundle = new GoodsBundle();
			
			int uniqueCounter = 0;
			foreach(var tutCategory in GameParamStorage.storeTutorialParam.categories)
			{
				PagedCategory category = new PagedCategory();

				// storeLayout does not rebuild here because _storeLayout is already assigned; the
				// number of categories added so far is this category's index and page number.
				int categoryIndex = storeLayout.pagedCategories.Count;
				category.pageNumbers.Add(storeLayout.pageLayouts.Count);			
				category.goodsCategory[_languageKey] = _getCategoryName(categoryIndex);
				category.imageLinkId = tutCategory.imageSpriteName;


				PageLayout layout = new PageLayout();			
				for(int i=0; i < tutCategory.packages.Count; ++i)
				{
					SharedTypes.TutorialShop.Category.Package tutPackage = tutCategory.packages[i];
					
					GoodsPackage package = new GoodsPackage();
					package.goodsId = uniqueCounter++;				
				
					package.resourceType = UserResource.REAL_MONEY;
					package.costString = Veltelix.Common.TextStorage.GetText(FREE_KEY); // because if totally free layout show button for get an item instead of 'BUY BUTTON'
								
					// The creature is drawn once when the store is built; a null draw leaves the
					// package empty, and purchase then logs an error.
					var unitToBuy = tutPackage.unitRandomizer.Next();
					if(unitToBuy != null)
					{
						// The level is the booster level dropped by the highest unlocked main
						// mission, or 1 if that mission can't be found.
						int maxAvailableBoosterLvl = 1;
						var maxUnlockedMission = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId);
						if(maxUnlockedMission == null)
							UnityEngine.Debug.LogWarning("Cant get max unlocked mission for boosterLvl");
						else
							maxAvailableBoosterLvl = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).boosterLvlDrop;
						
						package.creatureGoods.Add(new CreatureGoods() { unitId = unitToBuy.unitId, unitLvl = maxAvailableBoosterLvl });
					}
					_goodsBundle.goodsList.Add(package);


					StorePlaceHolder placeholder = new StorePlaceHolder();
					placeholder.goodsId = package.goodsId;
					placeholder.isOccupiesWholeRow = true;
					placeholder.name[_languageKey] = _getPackageName(categoryIndex, i);
					placeholder.desc[_languageKey] = _getPackageDescription(categoryIndex, i);
					placeholder.iconLinkId = tutPackage.imageSpriteName;				
					// Positions run 0, 2, 4 for packages 0, 1, 2.
					placeholder.position = i * 2;
					layout.goodsPlaceholders.Add(placeholder);
				}

				_storeLayout.pagedCategories.Add(category);
				_storeLayout.pageLayouts.Add(layout);

			}

			
		}

		/// <summary>
		/// Whichever accessor is read first builds both fields.
		/// </summary>
		public static StoreLayout storeLayout{
			get {
				if(_storeLayout == null)
					_createShopData();
				return _storeLayout; 
			}
		}
		public static GoodsBundle goodsBundle {
			get {
				if(_goodsBundle == null)
					_createShopData();
				return _goodsBundle;
			}
		}

		/// <summary>
		/// While true, purchase does nothing.
		/// </summary>
		public static bool tutorialItemBought = false;
			
		public static void purchase(GoodsPackage package)
		{

			// Гарантия, что не будет обработано больше одной покупки
			if(tutorialItemBought)
				return;
			
			if(package.creatureGoods.Count == 0)
			{
				_log.Error("package.creatureGoods is empty");
				return;
			}

			// выдать пакет
			
			var ui = UserData.UnitCollection.Add(package.creatureGoods[0].unitId, package.creatureGoods[0].unitLvl);

			UserData.Stats.ShopTutorialCompleted = true;

			if(DataSync.IsInit) DataSync.LocalSaveAll(); 
			
			// показать эффект
							
			var pos = Vector2.zero;
			var camera = EoUIRoot.instance.boosterCamera;
			var screenPos = new Vector3 (pos.x * camera.pixelWidth, pos.y * camera.pixelHeight, 0);								
			// With pos at zero the effect sits at the bottom-left screen corner, 270 units from
			// the booster camera.
			var finalPos = camera.ScreenToWorldPoint (new Vector3 (pos.x * camera.pixelWidth, pos.y * camera.pixelHeight, 270));
				
			BoosterBehaviour boosterEffect = BoosterController.Instance.CreateBooster (finalPos, Quaternion.identity, ui, camera);
					
			BoosterController.Instance.ActivateBooster(
				() => EoUIRoot.get<ColliderWindow>().show(UIWindow.WindowMode.Animated, null), 
				() => boosterEffect.StartCoroutine( _boosterCT(ui) ),
				camera
			);
			
			// Set only after the grant, so an early return on an empty package leaves purchase
			// open.
			tutorialItemBought = true;				
		}
		
		/// <summary>
		/// Queues the unit window for the granted unit, waits one frame, then starts its flash
		/// appearance and deactivates booster effects.
		/// </summary>
		static IEnumerator _boosterCT(UnitInstance ui)
		{		
			EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(ui, false, null, true, true);

			yield return 0;
					
			EoUIRoot.get<UnitWindowRoot>().InitFlashAppear(null);						
			BoosterController.Instance.StartDeactivateEffects();						
		}
	}
}
