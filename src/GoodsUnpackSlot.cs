/*
 * Shows one reward from a goods package and lets the player collect it with a click. SetContent
 * first resets the slot. It then dispatches on the exact runtime type of the goods to an overload
 * that does one of two things: lights one glory effect, fills one count label, sets the icon
 * texture and spawns a particle child, or replaces the icon with a creature bubble or a booster
 * model. PlayAnimation runs the appearance clip and then the levitation clip. A click on the mesh
 * collider dispatches on the same types to an OnCollect overload, which spawns a collect effect,
 * plays a sound and, except for boosters, shrinks the slot before unpacking the goods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;
using Data;

public class GoodsUnpackSlot : UIForm {

	/// <summary>
	/// The BoxCollider on this object receives the clicks, and its material shows the icon texture.
	/// Particle, creature and booster views are parented under its transform.
	/// </summary>
	[SerializeField] private Renderer m_meshRenderer;
	/// <summary>
	/// m_appearance plays the per-slot intro clip named from GoodsAnimationTemplate, and
	/// m_levitation starts once that clip stops.
	/// </summary>
	[SerializeField] private Animation m_appearance;
	[SerializeField] private Animation m_levitation;
	[SerializeField] private GameObject m_gloryGoldEffect;
	[SerializeField] private GameObject m_gloryEtherEffect;
	[SerializeField] private GameObject m_gloryHeartsEffect;
	[SerializeField] private GameObject m_gloryHonorEffect;
	[SerializeField] private GameObject m_gloryCrystalsEffect;
	[SerializeField] private GameObject m_gloryEtherWindEffect;
	[SerializeField] private BitmapMeshText m_goldLabel;
	[SerializeField] private BitmapMeshText m_etherLabel;
	[SerializeField] private BitmapMeshText m_heartLabel;
	[SerializeField] private BitmapMeshText m_honorLabel;
	[SerializeField] private BitmapMeshText m_crystalsLabel;
	[SerializeField] private BitmapMeshText m_etherWindLabel;

	private Transform m_transform;
	private BoxCollider m_collider;
	/// <summary>
	/// Views spawned for the current goods. Each is destroyed and set to null before new content is
	/// applied.
	/// </summary>
	private GameObject m_particleEffect;
	private GameObject m_boosterView;
	private UnitBubbleController m_unitBubble;
	/// <summary>
	/// Read by OnClick to pick the collect handler and set only by SetContent.
	/// </summary>
	private IGoods m_currentGoods;

	/// <summary>
	/// {0} is the slot's 1-based index and {1} the number of shown slots, so slot 2 of 3 gives
	/// fx_revard02_[3].
	/// </summary>
	private readonly string GoodsAnimationTemplate = "fx_revard0{0}_[{1}]";
	private List<GameObject> m_gloryEffects = new List<GameObject>();
	private List<GameObject> m_labels = new List<GameObject>();

	/// <summary>
	/// Cleared on the first accepted click so a slot collects only once, and set again by
	/// SetContent.
	/// </summary>
	private bool m_handleClicks = true;

	private void Awake()
	{
		m_transform = GetComponent<Transform>();
		// Every serialized effect and label reference must be assigned, because Awake reads each
		// one to build the lists that the HideAll helpers iterate.
		m_collider = m_meshRenderer.GetComponent<BoxCollider>();

		getEventListener(m_collider).onClick += OnClick;

		// Store glory effects to list for iteration purposes
		m_gloryEffects.Add(m_gloryGoldEffect);
		m_gloryEffects.Add(m_gloryEtherEffect);
		m_gloryEffects.Add(m_gloryHeartsEffect);
		m_gloryEffects.Add(m_gloryHonorEffect);
		m_gloryEffects.Add(m_gloryCrystalsEffect);
		m_gloryEffects.Add(m_gloryEtherWindEffect);

		// Same with labels
		m_labels.Add(m_goldLabel.gameObject);
		m_labels.Add(m_etherLabel.gameObject);
		m_labels.Add(m_heartLabel.gameObject);
		m_labels.Add(m_honorLabel.gameObject);
		m_labels.Add(m_crystalsLabel.gameObject);
		m_labels.Add(m_etherWindLabel.gameObject);
	}

	private void OnEnable()
	{
	}

	public void PlayAnimation(int goodsIndex, int goodsCount)
	{
		StartCoroutine(PlayAnimationC(goodsIndex, goodsCount));
	}

	/// <summary>
	/// Clears every effect, label and spawned view and re-enables the icon and clicks before the
	/// type-specific overload adds its own parts, so a reused slot carries nothing over from its
	/// previous goods.
	/// </summary>
	public void SetContent(IGoods goods)
	{
		m_currentGoods = goods;

		HideAllGloryEffects();
		HideAllLabels();

		m_handleClicks = true;
		m_meshRenderer.enabled = true;

		DestroyParticleEffect();
		DestroyBoosterView();
		DestroyUnitBubble();

		// The comparison is on the exact runtime type, so a subclass of a listed type falls
		// through to the error log. The cast then selects the matching private overload at compile
		// time.
		Type contentType = goods.GetType();

		if (contentType == typeof(EtherPackageGoods))
		{
			SetContent(goods as EtherPackageGoods);
		}
		else
		if (contentType == typeof(CrystalGoods))
		{
			SetContent(goods as CrystalGoods);
		}
		else
		if (contentType == typeof(EtherWindGoods))
		{
			SetContent(goods as EtherWindGoods);
		}
		else
		if (contentType == typeof(CreatureGoods))
		{
			SetContent(goods as CreatureGoods);
		}
		else
		if (contentType == typeof(BoosterGoods))
		{
			SetContent(goods as BoosterGoods);
		}
		else
		if (contentType == typeof(HonorPackageGoods))
		{
			SetContent(goods as HonorPackageGoods);
		}
		else
		if (contentType == typeof(JokerPackageGoods))
		{
			SetContent(goods as JokerPackageGoods);
		}
		else
		{
			Debug.LogError(String.Format("Case for {0} not implemented", contentType));
		}
	}

	private void SetContent_Gold(IGoods goldGoods)
	{
		m_gloryGoldEffect.SetActive(true);
		SetIcon(CommonResources.instance.unpackGoldEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackGoldEffect.Particles);
	}

	private void SetContent(JokerPackageGoods jokerGoods)
	{
		m_gloryEtherEffect.SetActive(true);
		SetResourceLabel(m_goldLabel, jokerGoods.jokerCount);
		SetIcon(CommonResources.instance.unpackGoldEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackGoldEffect.Particles);
	}

	/// <summary>
	/// Resource overloads share one pattern: one glory effect, a count label that is hidden when
	/// the count is zero or below, the icon texture and a particle child kept in m_particleEffect.
	/// </summary>
	private void SetContent(EtherPackageGoods etherGoods)
	{
		m_gloryEtherEffect.SetActive(true);
		SetResourceLabel(m_etherLabel, etherGoods.etherCount);
		SetIcon(CommonResources.instance.unpackEtherEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackEtherEffect.Particles);
	}

	private void SetContent_Hearts(IGoods heartsGoods)
	{
		m_gloryHeartsEffect.SetActive(true);
		SetIcon(CommonResources.instance.unpackHeartsEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackHeartsEffect.Particles);
	}

	private void SetContent(HonorPackageGoods honorGoods)
	{
		m_gloryHonorEffect.SetActive(true);
		SetResourceLabel(m_honorLabel, honorGoods.honorCount);
		SetIcon(CommonResources.instance.unpackHonorEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackHonorEffect.Particles);
	}

	private void SetContent(CrystalGoods crystalsGoods)
	{
		m_gloryCrystalsEffect.SetActive(true);
		SetResourceLabel(m_crystalsLabel, crystalsGoods.count);
		SetIcon(CommonResources.instance.unpackCrystalsEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackCrystalsEffect.Particles);
	}

	private void SetContent(EtherWindGoods etherWindGoods)
	{
		m_gloryEtherWindEffect.SetActive(true);
		SetResourceLabel(m_etherWindLabel, etherWindGoods.count);
		SetIcon(CommonResources.instance.unpackEtherWindEffect.Icon);
		m_particleEffect = CreateEffectAsChild(CommonResources.instance.unpackEtherWindEffect.Particles);
	}

	/// <summary>
	/// Hides the icon mesh and shows a creature bubble in its place, built from the goods' unit id
	/// and level with the Common variation.
	/// </summary>
	private void SetContent(CreatureGoods creatureGoods)
	{
		m_meshRenderer.enabled = false;
		DestroyUnitBubble();
		m_unitBubble = Instantiate(MetagameData.data.getUnitBubble()) as UnitBubbleController;
		m_unitBubble.init(
			UnitInstance.CreateNotForCollection(creatureGoods.unitId, creatureGoods.unitLvl, Veltelix.BattleLogic.UnitVariation.Common),
			null
			);

		// The auto-loot delay is set to float.MaxValue and onRemove to a no-op, which leaves
		// removal of the bubble to DestroyUnitBubble.
		m_unitBubble.setAutoLootDelay(float.MaxValue);
		m_unitBubble.onRemove = (x) => { };
		m_unitBubble.transform.parent = m_meshRenderer.transform;
		m_unitBubble.transform.localPosition = Vector3.zero;
		m_unitBubble.transform.localScale = Vector3.one * GameParamStorage.goodsUnpackParam.UnitBubbleScale;
		// The layer is copied from the slot so the bubble renders with the rest of the slot.
		Common.GoHelper.setLayerRecursively(m_unitBubble.gameObject, gameObject.layer);

		// Stops the bubble's own position animation and resets its offset so it stays centred on
		// the icon mesh.
		if (m_unitBubble.PositionAnimation != null)
		{
			m_unitBubble.PositionAnimation.playAutomatically = false;
			m_unitBubble.PositionAnimation.Stop();
			m_unitBubble.transform.localPosition = Vector3.zero;
		}

		// Each mesh renderer, inactive ones included, gets a UIMeshRenderer if it lacks one. The
		// particle systems have their emission switched off.
		foreach (var item in m_unitBubble.GetComponentsInChildren<MeshRenderer>(true))
		{
			if (item.GetComponent<UIMeshRenderer>() == null)
			{
				item.gameObject.AddComponent<UIMeshRenderer>();
			}
		}

		foreach (var item in m_unitBubble.GetComponentsInChildren<ParticleSystem>(true))
		{
			item.enableEmission = false;
		}

		// Each FacingCreature's transform is turned to 180 degrees about Y before the component is
		// destroyed, and FacingFull components are destroyed as well.
		foreach (var item in m_unitBubble.GetComponentsInChildren<FacingCreature>())
		{
			item.transform.rotation = Quaternion.Euler(0, 180f, 0);
			UnityEngine.Object.Destroy(item);
		}

		foreach (var item in m_unitBubble.GetComponentsInChildren<FacingFull>())
		{
			UnityEngine.Object.Destroy(item);
		}
	}

	/// <summary>
	/// Loads the unpack-specific booster prefab first. Only when that load returns nothing does it
	/// fall back to the general booster icon prefab, which then gets the same UIMeshRenderer and
	/// emission treatment as the creature bubble.
	/// </summary>
	private void SetContent(BoosterGoods boosterGoods)
	{
		m_meshRenderer.enabled = false;
		DestroyBoosterView();

		string path = GameParamStorage.goodsUnpackParam.GetBoosterIconPath(boosterGoods.boosterSkinType);
		GameObject effect = Resources.Load(path, typeof(GameObject)) as GameObject;

		if (effect != null)
		{
			m_boosterView = CreateEffectAsChild(effect);
		}
		else
		{
			path = GameParamStorage.boosterParam.GetIconPath(boosterGoods.boosterSkinType);
			effect = Resources.Load(path, typeof(GameObject)) as GameObject;
			m_boosterView = CreateEffectAsChild(effect);

			foreach (var item in m_boosterView.GetComponentsInChildren<MeshRenderer>(true))
			{
				if (item.GetComponent<UIMeshRenderer>() == null)
				{
					item.gameObject.AddComponent<UIMeshRenderer>();
				}
			}

			foreach (var item in m_boosterView.GetComponentsInChildren<ParticleSystem>(true))
			{
				item.enableEmission = false;
			}
		}
	}

	/// <summary>
	/// Clicks are ignored after the first accepted one and while BoosterController.IsActive. Clicks
	/// are disabled before dispatch, so goods of an unlisted type also stop taking clicks.
	/// </summary>
	public void OnClick(GameObject go)
	{
		if (!m_handleClicks)
		{
			return;
		}

		if (BoosterController.IsActive)
		{
			return;
		}

		// Any animation still playing on the clicked object is stopped first.
		Animation anim = go.animation;

		if (anim && anim.isPlaying)
		{
			anim.Stop();
		}

		m_handleClicks = false;

		Type contentType = m_currentGoods.GetType();

		if (contentType == typeof(EtherPackageGoods))
		{
			OnCollect(m_currentGoods as EtherPackageGoods);
		}
		else
		if (contentType == typeof(CrystalGoods))
		{
			OnCollect(m_currentGoods as CrystalGoods);
		}
		else
		if (contentType == typeof(EtherWindGoods))
		{
			OnCollect(m_currentGoods as EtherWindGoods);
		}
		else
		if (contentType == typeof(CreatureGoods))
		{
			OnCollect(m_currentGoods as CreatureGoods);
		}
		else
		if (contentType == typeof(BoosterGoods))
		{
			OnCollect(m_currentGoods as BoosterGoods);
		}
		else
		if (contentType == typeof(HonorPackageGoods))
		{
			OnCollect(m_currentGoods as HonorPackageGoods);
		}
		else
		if (contentType == typeof(JokerPackageGoods))
		{
			OnCollect(m_currentGoods as JokerPackageGoods);
		}
	}

	private void OnCollect(JokerPackageGoods jokerGoods)
	{
		CreateEffect(CommonResources.instance.unpackGoldEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_GOLD);

		ScaleDown(delegate()
		{
			if (DataSync.IsInit)
			{
				jokerGoods.Unpack();
			}
		});
	}

	private void OnCollect_Gold(IGoods goldGoods)
	{
		CreateEffect(CommonResources.instance.unpackGoldEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_GOLD);

		ScaleDown(delegate()
		{
			if (DataSync.IsInit)
			{
				goldGoods.Unpack();

				if (Camera.main != null)
				{
					LootManager.addGold(0, UiToWorldPos(), false);
				}
			}
		});
	}

	/// <summary>
	/// The collect effect is spawned beside the slot, the sound plays, and the slot shrinks. The
	/// goods are unpacked only when the tween completes and DataSync.IsInit is set; a zero-amount
	/// loot fly-out then starts from the slot's position mapped into the main camera's world, if a
	/// main camera exists.
	/// </summary>
	private void OnCollect(EtherPackageGoods etherGoods)
	{
		CreateEffect(CommonResources.instance.unpackEtherEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_ETHER);

		ScaleDown(delegate()
		{
			if (DataSync.IsInit)
			{
				etherGoods.Unpack();

				if (Camera.main != null)
				{
					LootManager.addEther(0, UiToWorldPos(), false);
				}
			}
		});
	}

	private void OnCollect_Hearts(IGoods heartsGoods)
	{
		CreateEffect(CommonResources.instance.unpackHeartsEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_HEARTS);

		ScaleDown(delegate()
		{
			if (DataSync.IsInit)
			{
				heartsGoods.Unpack();

				if (Camera.main != null)
				{
					LootManager.addLives(0, UiToWorldPos(), false);
				}
			}
		});
	}

	private void OnCollect(HonorPackageGoods honorGoods)
	{
		CreateEffect(CommonResources.instance.unpackHonorEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_HONOR);

		ScaleDown(delegate()
		{
			if (DataSync.IsInit)
			{
				honorGoods.Unpack();

				if (Camera.main != null)
				{
					LootManager.addFriendPoints(0, UiToWorldPos(), false);
				}
			}
		});
	}

	/// <summary>
	/// Crystal and ether-wind goods are unpacked when the shrink ends, without the DataSync.IsInit
	/// check.
	/// </summary>
	private void OnCollect(CrystalGoods crystalsGoods)
	{
		CreateEffect(CommonResources.instance.unpackCrystalsEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_CRYSTALS);

		ScaleDown(delegate()
		{
			crystalsGoods.Unpack();
		});
	}

	private void OnCollect(EtherWindGoods etherWindGoods)
	{
		CreateEffect(CommonResources.instance.unpackEtherWindEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_ETHERWIND);

		ScaleDown(delegate()
		{
			etherWindGoods.Unpack();
		});
	}

	/// <summary>
	/// The creature bubble is destroyed at the end of the shrink, just before unpacking.
	/// </summary>
	private void OnCollect(CreatureGoods creatureGoods)
	{
		CreateEffect(CommonResources.instance.unpackEtherEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_CREATURE);

		ScaleDown(delegate()
		{
			DestroyUnitBubble();

			creatureGoods.Unpack();
		});
	}

	/// <summary>
	/// Boosters skip the shrink: the view is destroyed at once, and goods marked autoCollected only
	/// report completion instead of unpacking.
	/// </summary>
	private void OnCollect(BoosterGoods boosterGoods)
	{
		CreateEffect(CommonResources.instance.unpackEtherEffect.CollectEffect, typeof(EffectPlayOnce));

		Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.COLLECT_REWARD_CREATURE);

		DestroyBoosterView();

		if (boosterGoods.autoCollected)
		{
			boosterGoods.OnUnpackComplete();
		}
		else
		{
			boosterGoods.Unpack();
		}
	}

	/// <summary>
	/// Waits one frame after Play before polling isPlaying, then starts the levitation once the
	/// appearance clip has ended.
	/// </summary>
	private IEnumerator PlayAnimationC(int goodsIndex, int goodsCount)
	{
		string animName = string.Format(GoodsAnimationTemplate, goodsIndex, goodsCount);

		m_appearance.Play(animName);

		yield return null;

		while (m_appearance.isPlaying)
		{
			yield return null;
		}

		m_levitation.Play();
	}

	private void SetIcon(Texture2D icon)
	{
		m_meshRenderer.material.mainTexture = icon;
	}

	//spawns goods as child of the display mesh
	private GameObject CreateEffectAsChild(GameObject prefab)
	{
		// A null prefab returns null, so callers then store null in their view field. The child is
		// placed at the mesh's origin at unit scale and given the slot's layer.
		if (prefab == null)
		{
			return null;
		}

		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = m_meshRenderer.transform;

		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		Common.GoHelper.setLayerRecursively(go, gameObject.layer);

		return go;
	}

	/// <summary>
	/// The effect goes under the slot's parent at the slot's world pose, so the slot's own
	/// scale-down does not shrink it. Each type in components, such as EffectPlayOnce, is added to
	/// the instance.
	/// </summary>
	private GameObject CreateEffect(GameObject prefab, params Type[] components)
	{
		if (prefab == null)
		{
			return null;
		}

		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = m_transform.parent;

		go.transform.position = m_transform.position;
		go.transform.rotation = m_transform.rotation;
		go.transform.localScale = Vector3.one;

		Common.GoHelper.setLayerRecursively(go, gameObject.layer);

		foreach (var item in components)
		{
			go.AddComponent(item);
		}

		return go;
	}

	/// <summary>
	/// Tweens the slot's scale to zero over the configured time and ease and runs onComplete when
	/// the tween ends; the unpack calls above wait for that callback.
	/// </summary>
	private void ScaleDown(System.Action onComplete)
	{
		var scaleTime = GameParamStorage.goodsUnpackParam.GoodsCollectScaleTime;
		var easeType = GameParamStorage.goodsUnpackParam.GoodsCollectScaleEaseType;

		TgTween.ScaleTo(m_transform, Vector3.zero, scaleTime, 0, false, easeType, null, null, onComplete);
	}

	/// <summary>
	/// Takes the slot's screen point through the UI camera, casts a main-camera ray through it and
	/// intersects a plane through the world origin that faces the main camera. If the ray misses,
	/// the slot's own position is returned.
	/// </summary>
	private Vector3 UiToWorldPos()
	{
		Vector3 screenPos = EoUIRoot.uiCamera.WorldToScreenPoint(m_transform.position);
		Camera cam = Camera.main;
		Plane plane = new Plane(-Camera.main.transform.forward, Vector3.zero);
		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		float hitDistance;
		if (plane.Raycast(ray, out hitDistance))
		{
			return ray.GetPoint(hitDistance);
		}

		return m_transform.position;
	}

	/// <summary>
	/// A value of 12 shows the label with the text 12, while zero or a negative value hides it.
	/// </summary>
	private void SetResourceLabel(BitmapMeshText label, int value)
	{
		if (value > 0)
		{
			label.gameObject.SetActive(true);
			label.Text = value.ToString();
		}
		else
		{
			label.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Setting the field to null after Destroy lets these helpers run any number of times. Unity
	/// removes the object at the end of the frame.
	/// </summary>
	private void DestroyParticleEffect()
	{
		if (m_particleEffect != null)
		{
			UnityEngine.Object.Destroy(m_particleEffect.gameObject);
		}
		m_particleEffect = null;
	}

	private void DestroyBoosterView()
	{
		if (m_boosterView != null)
		{
			UnityEngine.Object.Destroy(m_boosterView.gameObject);
		}
		m_boosterView = null;
	}

	private void DestroyUnitBubble()
	{
		if (m_unitBubble != null)
		{
			UnityEngine.Object.Destroy(m_unitBubble.gameObject);
		}
		m_unitBubble = null;
	}

	/// <summary>
	/// Relies on Awake having filled the lists.
	/// </summary>
	private void HideAllGloryEffects()
	{
		foreach (GameObject go in m_gloryEffects)
		{
			go.SetActive(false);
		}
	}

	private void HideAllLabels()
	{
		foreach (GameObject go in m_labels)
		{
			go.SetActive(false);
		}
	}
}
