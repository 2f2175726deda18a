/*
 * Keeps a grid-keyed dictionary of ground blocks, each pairing a WorldBlock with the GameObject
 * that WorldBlockMono.CreateGround builds from it. Add refuses occupied cells, stores the pair and
 * places the object under a shared parent that is created on first placement. RemoveAt destroys
 * and forgets a cell's object. ReinstantiateAllObjects rebuilds every object from its stored
 * WorldBlock under the same grid keys.
 */
using System;
using System.Collections.Generic;

using Common;

using UnityEngine;

using WorldGridSharedTypes;
using WorldGridLogic;
using WorldGridMono;

namespace WorldGrid {
	public class GroundCore {
		private const float WORLD_POS_Y = 0;
		private const String PARENT_NAME = "WorldGrid Ground";
		private GameObject m_parent;
		private Dictionary<GridItemPos, Ground> m_ground = new Dictionary<GridItemPos, Ground>();

		public GroundCore(){

		}

		/// <summary>
		/// Add the specified ground at (int, int) and instantiates the appropriate <see cref="UnityEngine.GameObject"/>
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="worldBlock">World block.</param>
		public bool Add( int x, int y , WorldBlock worldBlock)
		{
			GridItemPos gp = new GridItemPos(x,y);
			// An occupied cell returns false before any GameObject is created.
			if (m_ground.ContainsKey (gp)) {
				return false;
			}
			GameObject go = WorldBlockMono.CreateGround(worldBlock);
			m_ground.Add(new GridItemPos(x, y) , new Ground(worldBlock, go));
			// If CreateGround returned null, PlaceOnGrid returns false but the entry stays stored
			// with a null GameObject.
			PlaceOnGrid(gp, go);
			return true;
		}

		/// <summary>
		///  Removes the ground at position x , y and destroys the <see cref="UnityEngine.GameObject"/>
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>

		public void RemoveAt(int x , int y){
			GridItemPos gp = new GridItemPos(x, y);
			if(m_ground.ContainsKey(gp)){
				GameObject.Destroy(m_ground[gp].GameObject);
			}
			// Dictionary.Remove on a missing key does nothing, so removing an empty cell is
			// harmless.
			m_ground.Remove(gp);
		}

		private bool PlaceOnGrid(GridItemPos gridPos, GameObject ground){
			if (ground == null) {
				return false;
			}
			ground.name = String.Format("({0,4}, {1,4})\t {2}", gridPos.X, gridPos.Y, ground.name);
			// Unity's overloaded null check also treats a destroyed parent as null, so a new
			// parent is created here.
			if (m_parent == null) {
				CreateParent();
			}
			ground.transform.parent = m_parent.transform;
			// Each cell spans two units, so cell (3, 5) lands at local position (6, 0, 10) under
			// the parent.
			ground.transform.localPosition = new Vector3((gridPos.X * 2),WORLD_POS_Y , (gridPos.Y * 2));
			ground.transform.localRotation = m_parent.transform.localRotation;
			return true;
		}

		public GameObject GetParent(){
			return m_parent;
		}

		public void CreateParent(){
			m_parent = GoHelper.getGameObjectForMetagame();
			m_parent.name = PARENT_NAME;
		}

		public void ReinstantiateAllObjects(){
			foreach (var keyValueGround in m_ground) {
				Ground g = keyValueGround.Value;
				GameObject go = WorldBlockMono.CreateGround(g.WorldBlock);
				PlaceOnGrid(keyValueGround.Key, go);
				g.GameObject = go;
			}
		}

		/// <summary>
		/// WorldBlock is fixed at construction, while GameObject is reassigned by
		/// ReinstantiateAllObjects.
		/// </summary>
		private class Ground{
			public WorldBlock WorldBlock {get; private set;}
			public GameObject GameObject { get; set;}
			public Ground(WorldBlock worldBlock, GameObject gameObject){
				WorldBlock = worldBlock;
				GameObject = gameObject;
			}
		}
	}
}
