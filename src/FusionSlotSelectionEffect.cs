/*
 * Shows and hides a fusion slot selection highlight. StartTweens tweens the alpha of each listed
 * renderer material and of the background texture to the shared fusionSelectAlpha over
 * fusionSelectDuration, and starts every particle effect. StopTweens stops those tweens and at
 * once sets renderer alpha to 0 and background alpha to 0.01, then stops and deactivates the
 * particles.
 */
using UnityEngine;

public class FusionSlotSelectionEffect : MonoBehaviour
{
	[SerializeField]
	private UITexture m_background;
	[SerializeField]
	private System.Collections.Generic.List<MeshRenderer> m_renderers;
	[SerializeField]
	private System.Collections.Generic.List<UIWindowParticles> m_particleEffects;

	public void StartTweens()
	{
		float duration = GameParamStorage.uiParam.fusionSelectDuration;
		float alpha = GameParamStorage.uiParam.fusionSelectAlpha;

		foreach (MeshRenderer renderer in m_renderers)
		{
			TgTween.ValueTo(renderer, "material.color.a", alpha, duration, 0f);
		}

		// The background is activated before its alpha tween starts.
		Common.GoHelper.ui_setActive(m_background, true);
		TgTween.ValueTo(m_background, "color.a", alpha, duration, 0f);

		foreach (UIWindowParticles particle in m_particleEffects)
		{
			particle.gameObject.SetActive(true);
			particle.StartEmission();
		}
	}

	public void StopTweens()
	{
		foreach (MeshRenderer renderer in m_renderers)
		{
			TgTween.StopAll(renderer.transform);
			var color = renderer.material.color;
			renderer.material.color = new Color(color.r, color.g, color.b, 0);
		}

		TgTween.StopAll(m_background.transform);
		var uiColor = m_background.color;
		m_background.color = new Color(uiColor.r, uiColor.g, uiColor.b, 0.01f);

		foreach (UIWindowParticles particle in m_particleEffects)
		{
			particle.StopEmission();
			particle.gameObject.SetActive(false);
		}
	}
}
