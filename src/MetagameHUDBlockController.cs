/*
 * HUD form for a metagame block that keeps one world block under _worldBlockParent. It plays
 * scale-up, scale-down and flip animations through UIForm events registered in onInitEvents. Each
 * play or sample method calls traverseTree before it touches an animation.
 */
using UnityEngine;

public class MetagameHUDBlockController : UIForm
{
	public static readonly UIForm.Event EVT_FLIP = UIForm.Event.get("MG_BLOCK_FLIP");
	public static readonly UIForm.Event EVT_SCALE_DOWN = UIForm.Event.get("MG_BLOCK_SCALE_DOWN");
	public static readonly UIForm.Event EVT_SCALE_UP = UIForm.Event.get("MG_BLOCK_SCALE_UP");

	[SerializeField] private Transform _worldBlockParent;

	[SerializeField] private float _flipTweenDelay;
	[SerializeField] private float _flipTweenLength;
	[SerializeField] private iTween.EaseType _flipTweenEaseType;
	
	public void setWorldBlock(GameObject worldBlock)
	{
		// Clears any earlier block so that the parent holds only the new one.
		foreach (Transform obj in _worldBlockParent)
		{
			Destroy(obj.gameObject);
		}
		
		worldBlock.transform.parent = _worldBlockParent;
		worldBlock.transform.localPosition = Vector3.zero;
	}
	
	public void playScaleUp()
	{
		traverseTree();
		playAnimation(EVT_SCALE_UP);
	}

	public void playScaleDown()
	{
		traverseTree();
		playAnimation(EVT_SCALE_DOWN);
	}

	public float playFlip(Vector3 startPosition, Vector3 finalPosition)
	{
		traverseTree();

		transform.position = startPosition;

		// The world-space move starts after _flipTweenDelay and runs alongside the flip animation.
		iTween.MoveTo(gameObject, iTween.Hash("position", finalPosition,
											  "delay", _flipTweenDelay, 
											  "time", _flipTweenLength, 
											  "easetype", _flipTweenEaseType));

		playAnimation(EVT_FLIP);

		// Gives the seconds until the move ends; for example, a delay of 0.2 plus a length of 0.5
		// gives 0.7.
		return (_flipTweenDelay + _flipTweenLength);
	}

	public void sampleFlipFirstFrame()
	{
		traverseTree();
		// Poses the block at the flip's first frame without playing the animation.
		sampleAnimation(EVT_FLIP, SampleMethod.FirstFrame);
	}

	public void sampleFlipLastFrame()
	{
		traverseTree();
		sampleAnimation(EVT_FLIP, SampleMethod.LastFrame);
	}
	
	protected override void onInitEvents()
	{
		registerEvent(EVT_FLIP);
		registerEvent(EVT_SCALE_UP);
		registerEvent(EVT_SCALE_DOWN);
		registerEvent(MetagamePanel.MG_HUD_BLOCK_ENABLE);
		registerEvent(MetagamePanel.MG_HUD_BLOCK_DISABLE);
		registerEvent(PvPArenaWindow.OPEN);
		registerEvent(PvPArenaWindow.CLOSE);
	}
}
