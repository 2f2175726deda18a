/*
 * Shows a ghost copy of a grid block in a slot and drives the clips of every Animation under it.
 * Awake records each Animation's clip names in the order it enumerates them, and the index
 * constants pick the appear, disappear, moved and apply clip from each list. A create overload
 * must succeed before anything else works: it spawns the visual block, parents it to the slot and
 * sets _init, which every play and sample method checks first. The play-and-destroy methods start
 * their clips, then wait for the longest one before returning the block and destroying this
 * object.
 */
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldGridLogic;
using WorldGridMono;
using WorldGridSharedTypes;

public class WorldBlockPhantomController : MonoBehaviour
{
	private static readonly string SHARED_COLOR_PARAM = "_TintColor";

	private static readonly string SHARED_USHIFT_PARAM = "_UShift";

	/// <summary>
	/// Indices into each Animation's clip name list, so they depend on the order Awake reads the
	/// clips.
	/// </summary>
	private static readonly int ANIM_APPEAR_INDEX = 0;

	private static readonly int ANIM_DISAPPEAR_INDEX = 1;

	private static readonly int ANIM_MOVED_INDEX = 2;

	private static readonly int ANIM_APPLY_INDEX = 3;

	[SerializeField]
	private Transform _worldBlockSlot;

	[SerializeField]
	private Transform _availableBlockSlot;

	[SerializeField]
	private Color _glowTint;

	private Dictionary<Animation, List<string>> _animations = new Dictionary<Animation, List<string>>();

	private GridItemPos? _pos;

	private IGridItem _block;

	private GameObject _blockMono;

	/// <summary>
	/// Set only at the end of a successful create, so an early return there leaves the phantom
	/// inert.
	/// </summary>
	private bool _init;

	private int _currIdx;

	public GridItemPos? Pos
	{
		get
		{
			return this._pos;
		}
	}

	public void setAvailablePosVisible(bool isVisible)
	{
		this._availableBlockSlot.gameObject.SetActive(isVisible);
	}

	public void create(GridItemPos pos, IGridItem block, GameObject blockMono)
	{
		if (this._init)
		{
			return;
		}
		// Pos is set before the shared overload runs because a joker block is generated at
		// Pos.Value.
		this._pos = new GridItemPos?(pos);
		this.create(block, blockMono);
	}

	public void destroy()
	{
		this.returnBlockToPool();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void returnBlockToPool()
	{
		GridManagerMono.TryDestroyOrReturnToPool(this._blockMono);
	}

	public void create(IGridItem block, GameObject blockMono)
	{
		if (this._init)
		{
			return;
		}
		this._block = block;
		// The source's local scale is captured so it can be reapplied after the new object is
		// reparented.
		Vector3 localScale = blockMono.transform.localScale;
		switch (this._block.ItemType)
		{
		case GridItemType.WORLD_BLOCK:
		{
			WorldBlock worldBlock = this._block as WorldBlock;
			this._blockMono = WorldBlockMono.Create(worldBlock);
			break;
		}
		case GridItemType.JOKER_BLOCK:
		{
			JokerBlock jokerBlock = this._block as JokerBlock;
			// If generation fails, the method returns before _init is set, so later calls do
			// nothing.
			if (!jokerBlock.Generate(this.Pos.Value))
			{
				UnityEngine.Debug.LogError("Couldn't generate a block for a joker");
				return;
			}
			this._blockMono = WorldBlockMono.Create(jokerBlock.WorldBlock);
			break;
		}
		}
		if (this._blockMono != null && this._block != null)
		{
			WorldBlockWaveController.instance.getBlockGlowing(this._block as WorldBlock, this._blockMono, this._glowTint);
		}
		this._blockMono.transform.position = blockMono.transform.position;
		this._blockMono.transform.rotation = blockMono.transform.rotation;
		// Assigning parent keeps the world pose, so the next lines snap it to the slot origin and
		// restore the captured scale.
		this._blockMono.transform.parent = this._worldBlockSlot;
		this._blockMono.transform.localPosition = Vector3.zero;
		this._blockMono.transform.localScale = localScale;
		this._init = true;
	}

	public void sampleIdle()
	{
		if (!this._init)
		{
			return;
		}
		using (Dictionary<Animation, List<string>>.Enumerator enumerator = this._animations.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Animation, List<string>> current = enumerator.Current;
				// Poses the model at the end of its appear clip without playing it: normalizedTime
				// 1 with full weight is sampled once, then the state is disabled so it doesn't run
				// on.
				AnimationState animationState = current.Key[current.Value[WorldBlockPhantomController.ANIM_APPEAR_INDEX]];
				animationState.normalizedTime = 1f;
				animationState.weight = 1f;
				animationState.enabled = true;
				current.Key.Sample();
				animationState.enabled = false;
			}
		}
	}

	public void playAppear()
	{
		if (!this._init)
		{
			return;
		}
		using (Dictionary<Animation, List<string>>.Enumerator enumerator = this._animations.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Animation, List<string>> current = enumerator.Current;
				current.Key.Play(current.Value[WorldBlockPhantomController.ANIM_APPEAR_INDEX]);
			}
		}
	}

	public void playMovedAndDestroy()
	{
		if (!this._init)
		{
			return;
		}
		this._playAndDestoy(WorldBlockPhantomController.ANIM_MOVED_INDEX);
	}

	public void playApplyAndDestroy()
	{
		if (!this._init)
		{
			return;
		}
		this._playAndDestoy(WorldBlockPhantomController.ANIM_APPLY_INDEX);
	}

	public void playDissapearAndDestroy()
	{
		if (!this._init)
		{
			return;
		}
		this._playAndDestoy(WorldBlockPhantomController.ANIM_DISAPPEAR_INDEX);
	}

	private void _playAndDestoy(int animIndex)
	{
		// Example: clips of 0.5s and 1.2s give a 1.2s delay; if no Animation has the index, the
		// delay stays 0.
		float longestClip = 0f;
		using (Dictionary<Animation, List<string>>.Enumerator enumerator = this._animations.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Animation, List<string>> current = enumerator.Current;
				// A list of three names covers indices 0 to 2, so an Animation with only three
				// clips skips apply (3).
				if (current.Value.Count - 1 >= animIndex)
				{
					string clipName = current.Value[animIndex];
					if (current.Key[clipName].length > longestClip)
					{
						longestClip = current.Key[clipName].length;
					}
					current.Key.Play(clipName);
				}
			}
		}
		base.StartCoroutine(this._destroy(longestClip));
	}

	private IEnumerator _destroy(float delay)
	{
		yield return new WaitForSeconds(delay);
		// destroy returns the block to the pool before destroying this object.
		this.destroy();
		yield break;
	}

	private void Awake()
	{
		base.gameObject.tagForMetagame(true);
		// Each list is keyed by its Animation so play calls reach every animated child under this
		// object.
		Animation[] componentsInChildren = base.GetComponentsInChildren<Animation>();
		foreach (Animation animation in componentsInChildren)
		{
			List<string> list = new List<string>();
			foreach (AnimationState animationState in animation)
			{
				list.Add(animationState.name);
			}
			this._animations.Add(animation, list);
		}
	}
}
