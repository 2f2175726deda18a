/*
 * Holds serialized links to shared effect assets, booster prefabs, unpack-effect settings and a
 * fusion slot parameter set, all read through one static instance. loadData loads the asset once
 * from a fixed Resources path, and callers run it before reading instance.
 */
using Common.Logger;
using UnityEngine;
using DebugUtils;

namespace Data
{
	public class CommonResources : ScriptableObject
	{
		private static readonly Logger _log = Logger.@get(typeof (CommonResources));

		private static readonly string PACK_PATH = "packs/common_pack";

		[SerializeField] public ResourceLink buildingSignAndFeedbackEffect;
		
		[SerializeField] public ResourceLink buildingVitalBuffEffect;
		[SerializeField] public ResourceLink buildingKinetBuffEffect;
		[SerializeField] public ResourceLink buildingChaotBuffEffect;
		
		[SerializeField] public ResourceLink goldLootEffect;
		[SerializeField] public ResourceLink etherLootEffect;
		[SerializeField] public ResourceLink livesLootEffect;
		[SerializeField] public ResourceLink jokerLootEffect;
		[SerializeField] public ResourceLink honorLootEffect;
		[SerializeField] public ResourceLink crystalLootEffect;
		[SerializeField] public ResourceLink runeLootEffect;
	
		[SerializeField] public ResourceLink boosterPrefab;
		[SerializeField] public ResourceLink boosterBackgroundPrefab;
		
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackGoldEffect;
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackEtherEffect;
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackHeartsEffect;
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackHonorEffect;
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackCrystalsEffect;
		[SerializeField] public GoodsUnpackParams.ResourceSettings unpackEtherWindEffect;

		[SerializeField] public UiParamFusionSlot fusionSlot;
		
		/// <summary>
		/// Stays null until loadData finds the asset; every field above is reached through it.
		/// </summary>
		public static CommonResources instance { get; private set; }
		
		public static bool isDataLoaded
		{
			get { return instance != null; }
		}

		/// <summary>
		/// Returns true at once after an earlier success, so repeated calls load only once. A
		/// failed load leaves instance null, so the next call tries again.
		/// </summary>
		public static bool loadData()
		{
            if (isDataLoaded)
                return true;

			string serializedData = string.Empty;
			// The as cast gives null both when nothing is at the path and when the asset there is
			// not a CommonResources, and both cases end in the error branch.
			instance = Resources.Load(PACK_PATH, typeof(CommonResources)) as CommonResources;
			
			Info.LogTaskMemoryUsage("CommonResources loadData passed");
			
			if (instance == null)
			{
				_log.Error("No asset at the path '{0}' found", PACK_PATH);
				return false;
			}

			return true;
		}
	}
}
