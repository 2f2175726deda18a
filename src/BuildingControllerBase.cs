/*
 * Base of the views that show logic buildings on the grid. The non-generic class carries the
 * linked logic building, a click callback, the spawn sound and the effect offset and scale. The
 * generic class owns one effect of type T. Start ensures a collider and, only for an active
 * building, creates the effect from the subclass prefab, parents it here and applies the offset
 * and scale. OnEnable hides an existing effect once the building is inactive.
 */
using UnityEngine;

using System;

using Common.Logger;

using WorldGridLogic;

public abstract class BuildingControllerBase : MonoBehaviour {
    [SerializeField]
    private Audio.Sound _spawnSound;

    public WorldGridLogic.Building logicBuilding;

    public Action onClick;

    [SerializeField]
    private Vector3 _snfEffectOffset = Vector3.zero;

    [SerializeField]
    private float _snfEffectScale = 1f;

    protected Vector3 snfEffectOffset { get { return _snfEffectOffset; } }
    protected float snfEffectScale { get { return _snfEffectScale; } }

    public Audio.Sound spawnSound { get { return _spawnSound; } }

    public abstract void onActivated(bool playSound);

    public abstract void onDisabled(bool playSound);

    public abstract void onWorldCompleted();
}

// T = effect
[ExecuteInEditMode]
public abstract class BuildingControllerBase<T> : BuildingControllerBase where T : BuildingEffectBase {
    [HideInInspector]
    [SerializeField]
    private T _snfEffect;
    protected T snfEffect { get { return _snfEffect; } }

    protected abstract T getEffectPrefab();


    /// <summary>
    /// Adds a 2x2x2 BoxCollider when the object has none, so the object always has a collider after
    /// Start.
    /// </summary>
    private void _makeSureColliderExists() {
        if (collider == null) {
            gameObject.AddComponent<BoxCollider>().size = 2f * Vector3.one;
            return;
        }
    }

    /// <summary>
    /// Returns true once an effect exists. When none exists, it loads the common resources on
    /// demand and returns false if loading fails or the shared sign-and-feedback prefab has no
    /// BuildingEffectController. Otherwise it instantiates the subclass prefab at this transform
    /// and parents it here.
    /// </summary>
    private bool _makeSureSnfEffectExists() {
        if (_snfEffect == null) {
            if (!Data.CommonResources.isDataLoaded && !Data.CommonResources.loadData()) {
                return false;
            }

            BuildingEffectController ebc = Data.CommonResources.instance.buildingSignAndFeedbackEffect.getComponent<BuildingEffectController>();
            if (ebc == null) {
                return false;
            }

            _snfEffect = Instantiate(getEffectPrefab(), transform.position, transform.rotation) as T;
            _snfEffect.transform.parent = transform;
        }
        return true;
    }

    private void _updateSnfEffectParameters() {
        if (!_makeSureSnfEffectExists()) {
            return;
        }

        // A parented effect takes the offset in local space, while an effect that has been moved
        // elsewhere is placed at the offset in world space from this object.
        if (_snfEffect.transform.parent == transform) {
            _snfEffect.transform.localPosition = snfEffectOffset;
        } else {
            _snfEffect.transform.position = transform.position + snfEffectOffset;
        }

        _snfEffect.transform.localScale = snfEffectScale * Vector3.one;
    }


    private void OnDestroy() {
    }

    private void Update() {}


    public void OnClick() {
        if (onClick != null) {
            onClick();
        }
    }

    protected virtual void OnEnable() {
        if (logicBuilding != null && !logicBuilding.Active && _snfEffect != null) {
            _snfEffect.gameObject.SetActive(false);
        }
    }

    protected virtual void Start() {
        _makeSureColliderExists();

        if (logicBuilding != null && logicBuilding.Active) {
            // snf effect signals that player can do something with the building
            // only if logicBuilding != null and logicBuilding.Active then player can do something
            _updateSnfEffectParameters();
        }
    }

    public override void onWorldCompleted() {
        // Passing true includes inactive children, so hidden effects are silenced too; clearing
        // playOnAwake keeps them from restarting when reactivated.
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem ps in particleSystems) {
            ps.playOnAwake = false;
            ps.Stop(true);
            ps.Clear(true);
        }
    }
}
