/*
 * Serializable description of a text shown after a delay: its time, the message, a position, a
 * scale and a rotation, all kept in private Unity-serialized fields behind plain read/write
 * properties.
 */
using UnityEngine;
using System;

[Serializable]
public class DelayedWowText {

	[SerializeField]
	private float m_time;
	[SerializeField]
	private string m_text;
	[SerializeField]
	private float m_pos_x;
	[SerializeField]
	private float m_pos_y;
	[SerializeField]
	private float m_scale;
	[SerializeField]
	private float m_rotation;

	
	private DelayedWowText() {
		
	}
	
	public DelayedWowText(float _time, string _text, float _x, float _y, float _scale, float _rotation ) {
		this.m_time = _time;
		this.m_text = _text;
		this.m_pos_x = _x;
		this.m_pos_y = _y;
		this.m_scale = _scale;
		this.m_rotation = _rotation;
	}
	
	public float time {
		get{ return m_time; }
		set{ m_time = value; }
	}
	
	public string message {
		get{ return m_text; }
		set { m_text = value; }
	}
	
	public float pos_x {
		get{ return m_pos_x; }
		set { m_pos_x = value; }
	}
	
	public float pos_y {
		get{ return m_pos_y; }
		set { m_pos_y = value; }
	}
	
	public float scale {
		get { return m_scale; }
		set { m_scale = value; }
	}
	
	public float rotation {
		get { return m_rotation; }
		set { m_rotation = value; }
	}
	
	
	
	/// <summary>
	/// Needs a non-null text, or Clone throws; string.Clone returns the same instance, so the copy
	/// shares the message while the five numbers are copied by value.
	/// </summary>
	public DelayedWowText Clone() {
		return new DelayedWowText (this.m_time, this.m_text.Clone() as string, this.m_pos_x, this.m_pos_y, this.m_scale, this.m_rotation);
	}
}
