using System;
using System.Collections.Generic;
using Audio;
using Common;

using UnityEngine;

using WorldGridSharedTypes;
using WorldGridLogic;

namespace WorldGrid {
	/// <summary>
	/// Owns one BuildingObject per grid cell and places each scene object under a shared parent,
	/// two world units per cell.
	/// </summary>
	public class BuildingCore {
		private const float WORLD_POS_Y = 0;
		private const String PARENT_NAME = "WorldGrid Buildings";
		private GameObject m_parent;
		private Dictionary<GridItemPos, BuildingObject> m_buildings = new Dictionary<GridItemPos, BuildingObject>();
		

		public BuildingCore(){
		}

		/// <summary>
		/// Add the specified buildingLogic at x, y and create and instantiate a GameObject<see cref="UnityEngine.GameObject"/> at the specified position.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="house"> The building logic</param>
		public bool Add(int x, int y , Building house){
			GridItemPos gp = new GridItemPos(x, y);
			// An occupied cell is never overwritten; the caller gets false and nothing is
			// instantiated.
			if (m_buildings.ContainsKey (gp)) {
				return false;
			}
			GameObject go = WorldGridFactory.Instantiate(house);
			// Create returns null for a null building, so the stored entry can be null;
			// AutoActivate skips such entries.
			BuildingObject bo = BuildingObject.Create(house, go);
			m_buildings.Add(gp, bo);
			PlaceOnGrid(gp , go);
			return true;
		}

		/// <summary>
		///  Removes the building on  x, y and destroys the <see cref="UnityEngine.GameObject"/>
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public void RemoveAt(int x , int y){
			GridItemPos gp = new GridItemPos(x, y);
			if(m_buildings.ContainsKey(gp)){
				if(m_buildings[gp].Mono != null){
				GameObject.Destroy(m_buildings[gp].Mono);
				}
			}
			// Runs even when the cell is empty, where Dictionary.Remove just returns false.
			m_buildings.Remove(gp);
		}

		/// <summary>
		/// Gets all positions where a building is placed.
		/// </summary>
		/// <returns>
		/// The all positions.
		/// </returns>
		public List<GridItemPos> GetAllPositions(){
			List<GridItemPos> buildingPositioins = new List<GridItemPos>();
			foreach (var keyValueBo in m_buildings) {
				buildingPositioins.Add(keyValueBo.Key);
			}
			return buildingPositioins;
		}

		/// <summary>
		/// Gets the building object at (int, int).
		/// </summary>
		/// <returns>
		/// The building object at (int, int).
		/// </returns>
		/// <param name='x'>
		/// X-Position in the grid
		/// </param>
		/// <param name='y'>
		/// Y-Position in the grid
		/// </param>
		public Building GetBuildingObject(int x, int y){
			GridItemPos gp = new GridItemPos(x, y);
			BuildingObject bo;
			if (!m_buildings.TryGetValue(gp, out bo)) {
				return null;
			}else{
				return bo.Logic;
			}
		}
		/// <summary>
		/// Get a list with all building gameObjects.
		/// </summary>
		public List<GameObject> GetAllBuildingObjects(){
			List<GameObject> gos = new List<GameObject>();
			foreach (var keyValueBo in m_buildings) {
				gos.Add(keyValueBo.Value.Mono);
			}
			return gos;
		}

		/// <summary>
		/// Play an animation which has been defined on the prefab object
		/// </summary>
		public void PlayBuildAnimation(int x, int y)
		{
			GridItemPos gp = new GridItemPos(x, y);
			
			if (m_buildings.ContainsKey(gp)) {
				BuildingObject bo  = m_buildings[gp];
				// Assumes the entry has a scene object; a building without one throws here.
				BuildingEffect effect = bo.Mono.GetComponent<BuildingEffect>();
				if (effect) {
					effect.PlayOnBuild();
				}
			}
		}	

		/// <summary>
		/// Rebuilds every scene object from its logic; ReplaceGameObject moves the new object to
		/// the old one's parent and position, overriding the placement done just before.
		/// </summary>
		public void ReinstantiateAllObjects(){
			foreach (var keyValueBo in m_buildings) {
				BuildingObject bo = keyValueBo.Value;
				GameObject go = WorldGridFactory.Instantiate(bo.Logic);
				PlaceOnGrid(keyValueBo.Key, go);
				bo.ReplaceGameObject(go);
			}
		}

		/// <summary>
		/// buildingId is not read; the cell's existing logic decides what gets instantiated, and a
		/// missing cell is logged and rejected.
		/// </summary>
		public bool Build(int x, int y , int buildingId){
			GridItemPos gp = new GridItemPos(x, y);
			BuildingObject bo;
			if(!m_buildings.TryGetValue(gp, out bo)){
				Debug.LogError("No house ( slot ) at " + gp);
				return false;
			}
			GameObject buildingGo = WorldGridFactory.Instantiate(bo.Logic);
			PlaceOnGrid(gp, buildingGo);
			bo.ReplaceGameObject(buildingGo);
			return true;
		}
		
		public bool AutoActivate(){
			bool buildingActivated = false;
			foreach (var keyValueBo in m_buildings) {
				
				if (keyValueBo.Value == null)
					continue;
				
				if (keyValueBo.Value.Logic == null)
					continue;

				// Every controller is told the world is completed, including those of inactive
				// buildings; only active ones are auto-activated.
				if(keyValueBo.Value.Logic.controller != null){
					keyValueBo.Value.Logic.controller.onWorldCompleted();
				}
				if (!keyValueBo.Value.Logic.Active)
					continue;
				buildingActivated = true;
						
				keyValueBo.Value.Logic.AutoActivate();
			}
			// The sound plays once per call, not once per activated building.
			if(buildingActivated){
				SoundManager.Singleton.PlaySoundOneShot(MgSound.BUILDING_DISABLE);
			}
			return buildingActivated;
		}

		private bool PlaceOnGrid(GridItemPos gridPos, GameObject house){
			if (house == null) {
				return false;
			}
			// Pads both coordinates to four characters, so cell (3, 12) gets the prefix "(   3,
			// 12)" ahead of the prefab name.
			house.name = String.Format("({0,4}, {1,4})\t {2}", gridPos.X, gridPos.Y, house.name);
			// The parent is created lazily on first placement, so GetParent returns null until
			// something has been placed.
			if (m_parent == null) {
				CreateParent();
			}
			house.transform.parent = m_parent.transform;
			// A cell maps to world x = 2 * X and z = 2 * Y, so (3, 5) sits at (6, 0, 10).
			house.transform.position = new Vector3((gridPos.X * 2),WORLD_POS_Y , (gridPos.Y * 2));
			return true;
		}

		private void CreateParent(){
			m_parent = GoHelper.getGameObjectForMetagame();
			m_parent.name = PARENT_NAME;
		}

		public GameObject GetParent(){
			return m_parent;
		}

		/// <summary>
		/// Binding for  <see cref="WorldGridLogic.Building"/> and <see cref="UnityEngine.GameObject"/>
		/// </summary>
		private class BuildingObject{
			private GameObject m_mono;
			public WorldGridLogic.Building Logic  {get; private set;}
			
			private BuildingObject(WorldGridLogic.Building house , GameObject gameObject){
				this.Logic = house;
				Mono = gameObject;
			}
			public GameObject Mono{
				get {
					return m_mono;
				}
				set{
					m_mono = value;
					// Unity's null check; assigning null or a destroyed object skips the wiring
					// below.
					if(m_mono){
						BuildingControllerBase controller = m_mono.GetComponent<BuildingControllerBase>();
						if(controller == null){
							// Prefabs lacking a controller get a default BuildingController so
							// every placed building can receive clicks and completion calls.
							controller = m_mono.AddComponent<BuildingController>();
						}
						Logic.controller = controller;
						controller.logicBuilding = Logic;

						controller.onClick = delegate() {
							Logic.OnClick(controller);
						};
						// Outside the Building state the controller is completed at once, because
						// the world-completed pass in AutoActivate has already run.
						if(EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building){
							controller.onWorldCompleted();
						}
					}
				}
			}

			public static BuildingObject Create(WorldGridLogic.Building house , GameObject gameObject){
				if(house == null){
					return null;
				}
				return new BuildingObject(house, gameObject);
			}

			/// <summary>
			/// Replace the gameObject, but use the position and parent of the current GameObject.
			/// </summary>
			/// <returns><c>true</c>, if game object was replaced, <c>false</c> otherwise.</returns>
			/// <param name="newGameObject">New game object.</param>
			public bool ReplaceGameObject(GameObject newGameObject){
				if(this.Mono != null){
					newGameObject.transform.parent = this.Mono.transform.parent;
					newGameObject.transform.position = this.Mono.transform.position;
					// The old object is destroyed only after its parent and position have been
					// copied.
					GameObject.Destroy(this.Mono.gameObject);
				}
				this.Mono = newGameObject;
				return true;
			}
		}
	}
}
