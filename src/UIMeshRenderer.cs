using UnityEngine;

/// <summary>
/// This script strips away everything from UIWidget down to the absolute bare minimum,
/// while still remaining compatible with UIPanel.FillDrawCall().
/// This script won't itself draw anything, however it does keep its material's
/// render queue in step with the render queue of the draw call it belongs to.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class UIMeshRenderer : UIWidget
{
	/// <summary>
	/// Acts on the shared material, so every renderer using it sees the change.
	/// </summary>
	public int rq
	{
		get
		{
			return this.renderer.sharedMaterial.renderQueue;
		}
		set
		{
			this.renderer.sharedMaterial.renderQueue = value;
		}
	}

	public override bool emptyDrawcall
	{
		get
		{
			return true;
		}
	}

	public override bool isVisible
	{
		get
		{
			return this.enabled;
		}
	}

	public override bool hasVertices
	{
		get
		{
			return true;
		}
	}

	public override bool ignoreBounding
	{
		get
		{
			return true;
		}
		set
		{

		}
	}

	
	/// <summary>
	/// Does nothing without a material. It copies the draw call's queue, or falls back to 0 when
	/// there is no draw call. It writes only when the value differs.
	/// </summary>
	public void UpdateRQ ()
	{
		if (this.renderer.sharedMaterial != null)
		{
			if (drawCall)
			{
				if (this.renderer.sharedMaterial != null && drawCall.renderQueue != rq)
				{
					rq = drawCall.renderQueue;
				}
			}
			else
			{
				if (rq != 0)
				{
					rq = 0;
				}
			}
		}
	}

	void LateUpdate()
	{
		UpdateRQ();
	}

}
