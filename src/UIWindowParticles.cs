/*
 * Drives a ParticleSystem as a UI widget. The particles play when the form event chosen for them
 * arrives, either show, hide or a named custom event, and they can also be started or stopped
 * directly. A flag records whether emission has begun since the last disable, so that
 * initialization can stop and clear leftover particles without cutting off a fresh start. Each
 * update copies the draw call's render queue onto the particle material so the particles sort with
 * the surrounding widgets.
 */
using UnityEngine;
using System.Collections.Generic;
using Common.Logger;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class UIWindowParticles : UIWidget {
	private static readonly Logger _log	= Logger.get(typeof(UIWindowParticles), false);

	public enum Event {
		Show,
		Hide,
		Custom,
	}

	public enum AliveCriteria {
		IsEmittingAndHasParticles,
		Never,
	}

	[SerializeField]
	Event _event;
	[SerializeField]
	string _customEvent = string.Empty;
	[SerializeField]
	bool _withChildren = false;
	[SerializeField]
	AliveCriteria _aliveCriteria = AliveCriteria.IsEmittingAndHasParticles;

	[SerializeField]
	int _depth = 0;

	bool _stopOnInit = true;

	[SerializeField]
	bool _playOnAwake = false;

	protected override bool scaleToVector3One		{ get { return false; } }

	public Event uiEvent {
		get { return _event; }
		set { _event = value; }
	}

	public string customEvent {
		get { return _customEvent; }
		// Null is stored as an empty string, so the field is never null when onEvent compares it.
		set { _customEvent = !string.IsNullOrEmpty(value)? value : string.Empty; }
	}

	public bool withChildren {
		get { return _withChildren; }
		set { _withChildren = value; }
	}

	public AliveCriteria aliveCriteria {
		get { return _aliveCriteria; }
		set { _aliveCriteria = value; }
	}

	public bool playOnAwake {
		get { return _playOnAwake; }
		set { _playOnAwake = value; }
	}

	/// <summary>
	/// Render queue of the particle material. It reads as 0 and ignores writes when the renderer
	/// has no shared material.
	/// </summary>
	public int rq {
		get {
			return particleSystem.renderer.sharedMaterial? particleSystem.renderer.sharedMaterial.renderQueue : 0;
		}
		set {
			if(particleSystem.renderer.sharedMaterial) {
				// While playing, writes go to the renderer's own material; in the editor they
				// change the shared material directly.
				if(UnityEngine.Application.isPlaying) {
					particleSystem.renderer.material.renderQueue = value;
				}
				else {
					particleSystem.renderer.sharedMaterial.renderQueue = value;
				}
			}
		}
	}

	public override bool emptyDrawcall		{ get { return true; } }
	public override bool isVisible	{ get { return enabled; } }
	public override bool hasVertices {	get { return true;	} }

	protected override void OnStart() {
		base.OnStart();

		width = 1;
		height = 1;
	}

	public HashSet<string> getCustomEventNames() {

		var res = new HashSet<string>();

		// Only a Custom event with a non-empty name reports that name; for every other setting the
		// set is empty.
		if(_event == Event.Custom && !string.IsNullOrEmpty(_customEvent)) {
			res.Add(_customEvent);
		}

		return res;
	}

	public void onEvent(UIForm.Event e) {
		if(gameObject == null) {
			_log.Error("Object is already destroyed");
			return;
		}

		if(particleSystem == null) {
			_log.Error("Particle system is null");
			return;
		}

		// Events reaching an inactive object are ignored without logging.
		if(!gameObject.active) {
			return;
		}

		if(e.Equals(UIForm.Event.invalid)) {
			_log.Error("Invalid event: " + e);
		}
		else if(e.Equals(UIForm.Event.showEvent)) {
			if(_event == Event.Show) {
				particleSystem.Play(_withChildren);
				// Clearing the flag keeps OnInit from stopping the emission that was just started.
				_stopOnInit = false;
			}
		}
		else if(e.Equals(UIForm.Event.hideEvent)) {
			if(_event == Event.Hide) {
				particleSystem.Play(_withChildren);
				_stopOnInit = false;
			}
		}
		else if(_event == Event.Custom  &&  _customEvent == e.serializedName) {
			particleSystem.Play(_withChildren);
			_stopOnInit = false;
		}
	}

	public void StartEmission() {
		particleSystem.Play(_withChildren);
		_stopOnInit = false;
	}

	public void StopEmission() {
		onSkip();
	}
	
	public void onSkip() {
		particleSystem.Stop(_withChildren);
		particleSystem.Clear(_withChildren);
	}

	public bool isPlaying() {
		
		return false;
	}

	protected override void OnInit() {
		base.OnInit();

		// Stops and clears particles on init unless emission was started since the last disable,
		// or playOnAwake lets them keep running.
		if(_stopOnInit  &&  !_playOnAwake) {
			particleSystem.Stop();
			particleSystem.Clear();
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		// Re-arms the stop so the next init after re-enabling starts from a cleared system.
		_stopOnInit = true;
	}

	protected override void OnUpdate() {
		base.OnUpdate();

		// Follows the draw call's render queue. For example, a queue of 3000 becomes 3005 when the
		// draw call moves to 3005. Without a draw call, the queue is reset to 0.
		if(drawCall) {
			if(drawCall.renderQueue != rq) {
				rq = drawCall.renderQueue;
			}
		}
		else if(rq != 0) {
			rq = 0;
		}
	}

}
