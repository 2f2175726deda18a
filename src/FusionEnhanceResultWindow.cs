/*
 * Plays the result of a fusion. The labels are first filled from the unit before fusion. A
 * coroutine then tweens experience, level, attack and health toward the unit after fusion, one
 * level-up at a time, and at its end opens the fusion bottom panel. show must store a result
 * before the window opens, because onWindowShow starts the coroutine that reads it. The continue
 * button stops the coroutine, the looping sound and all recorded tweens, writes the final values
 * at once and opens the same panel. The excellent glow effect is created once on awake and
 * switched on and off together with its own looping idle sound.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Audio;
using Extensions;

using Gui;

using Veltelix.BattleLogic;

public class FusionEnhanceResultWindow : UIWindow
{
	[SerializeField] private GameObject _continueButton		= null;
	[SerializeField] private GameObject _excellentEffectPrefab	= null;
	/// <summary>
	/// Copy of _excellentEffectPrefab made in onAwake and parented under this window. It stays null
	/// when no prefab is set, and then _setExcellentEffectActive does nothing.
	/// </summary>
	private GameObject					_excellentEffect		= null;
	
	[SerializeField] private UILabel	_healthLabel			= null;
	[SerializeField] private UILabel	_attackLabel			= null;
	[SerializeField] private UILabel	_nameLabel				= null;
	[SerializeField] private UILabel	_levelLabel				= null;
	[SerializeField] private UILabel	_expDeltaLabel			= null;
	[SerializeField] private UILabel	_expLabel				= null;
	
	[SerializeField] private UISlicedProgressBar _expProgressBar			= null;
	[SerializeField] private UISlicedProgressBar _expPredictionProgressBar	= null;
	[SerializeField] private UISprite _raceIcon;
	
	private FusionResult				_fusionResult			= null;
	private MyCoroutine					_animationCoroutine		= null;
	
	[SerializeField] private UITweener.Method		_tweenMethod			= UITweener.Method.EaseInOut;
	/// <summary>
	/// Tweens started by the current animation. Disabling and clearing them keeps old tweens from
	/// writing to the labels after a skip or a replay.
	/// </summary>
	private List<UITweener>							_tweens					= new List<UITweener>();

	public void show(FusionResult fusionResult)
	{
		_fusionResult = fusionResult;
		this.show(WindowMode.Animated, null);
	}
	
	protected override void onWindowShow()
	{
		this._stopTweens();
		
		_setExcellentEffectActive(false);
		// The coroutine is kept so the continue click can stop it before writing the final state.
		_animationCoroutine = this.StartCoroutineExt(_startAnimation());
	}
	
	protected override void onWindowHidden()
	{
		_animationCoroutine = null;
	}
	
	protected override void onWindowHide()
	{
		_setExcellentEffectActive(false);
	}
	
	protected override void onAwake()
	{
		this.getEventListener(_continueButton).onClick += _onContinueClick;
		
		if (_excellentEffectPrefab != null)
		{
			_excellentEffect = Instantiate(_excellentEffectPrefab) as GameObject;
			_excellentEffect.transform.parent = this.transform;
			_setExcellentEffectActive(false);
		}
		
		// Makes sure the window has an AudioSource for the looping add-experience sound, since
		// PlayAddExpSound and StopSound use the audio property.
		if (!audio)
		{
			gameObject.AddComponent<AudioSource>();
		}
	}
	
	private void _stopTweens()
	{
		foreach (var tween in _tweens)
		{
			tween.enabled = false;
		}
		_tweens.Clear();
	}
	
	private void _onContinueClick(GameObject go)
	{
		// Stopping the coroutine first keeps its pending waits from later starting tweens over the
		// final values set below.
		if (!_animationCoroutine.isStopped)
			_animationCoroutine.stopCoroutine();
		
		if (audio)
		{
			audio.Stop();
		}
		_stopTweens();
			
		// Jumps straight to the after-fusion values, then opens the bottom panel that the
		// coroutine would otherwise open when it ends.
		_setContent(_fusionResult.UnitAfter);
		EoUIRoot.get<FusionBottomPanel>().show(WindowMode.Animated, null);
	}
	
	private void _setContent(UnitInstance unit)
	{
		_levelLabel.applyLocalizeDefault(unit.Level);
		_expLabel.applyLocalizeDefault(unit.ExperiencePerc);
		_expProgressBar.setValue(unit.Experience01);
		
		_nameLabel.text = UnitDataLocale.GetColoredName(unit.UnitData).ToUpper();
		_attackLabel.text = unit.AttackWithPassiveBonus.ToString();
		_healthLabel.text = unit.HealthWithPassiveBonus.ToString();
		
		IconsAdjuster.setUnitRaceIcon(_raceIcon, unit);
		
		// For the before unit this reads zero: with no level-ups the bonus is ExperiencePerc minus
		// itself.
		_expDeltaLabel.applyLocalizeDefault(_getExpBonusInPerc(_fusionResult.UnitBefore, unit));
	}
	
	private void _addTween(UITweener tween)
	{
		// Every tween gets the easing set in the inspector and is recorded so _stopTweens can
		// disable it.
		tween.method = _tweenMethod;
		_tweens.Add(tween);
	}
	
	private void PlayAddExpSound()
	{
		if (audio)
		{
			Sound sound = GameConst.GetSound(MgSound.FUSION_ADD_EXP);
			if (sound != null)
			{
				audio.clip 	= sound.AudioClip;
				audio.volume= sound.Volume;
				// The clip loops so the sound lasts for a whole tween step, until StopSound ends
				// it.
				audio.loop	= true;
				
				audio.Play();
			}
		}
	}
	
	private void StopSound()
	{
		Sound sound = GameConst.GetSound(MgSound.FUSION_ADD_EXP);
		// The source is stopped only while it is still playing the add-experience clip.
		if (audio && audio.isPlaying && audio.clip == sound.AudioClip)
		{
			audio.Stop();
		}
	}
	
	private IEnumerator _startAnimation()
	{
		var beforeUnit = _fusionResult.UnitBefore;
		var afterUnit = _fusionResult.UnitAfter;
		
		// The loop counts this value down once per animated level-up. On an excellent fusion the
		// glow turns on when it reaches zero.
		int normalLevels = UnitInstance.GetLevelByExp(beforeUnit.Experience 
													+ _fusionResult.LevelDelta
													- _fusionResult.ExcellentExp);
		
		int expTotalBonusInPerc	= _getExpBonusInPerc(beforeUnit, afterUnit);
		
		// The total bar duration comes from a configured curve of the whole percentage gain and is
		// split over the steps in proportion to each step's share.
		float TOTAL_EXP_DELAY	= GameParamStorage.uiParam.fusionProgrBarDuration.evaluate(expTotalBonusInPerc);
		float ATTACK_DELAY		= GameParamStorage.uiParam.fusionParamChangeDuration.evaluate(afterUnit.AttackWithPassiveBonus - beforeUnit.AttackWithPassiveBonus);
		float HEALTH_DELAY		= GameParamStorage.uiParam.fusionParamChangeDuration.evaluate(afterUnit.HealthWithPassiveBonus - beforeUnit.HealthWithPassiveBonus);
		
		_setContent(beforeUnit);

		int currLevel = beforeUnit.Level;
		int levelUps = _getLevelUps(beforeUnit, afterUnit);
		
		float currExp01= beforeUnit.Experience01;
		int currExpPerc= beforeUnit.ExperiencePerc;
		
		int currExpDeltaPerc = 0;
		
		// At most three level-ups are animated. Any extra levels are added to the starting level
		// at once, so the label jumps and only the last three are played out. The skipped levels
		// count off the normal levels as well, which stop at zero if the bonus paid for some of them.
		if (levelUps > 3)
		{
			normalLevels = Mathf.Max(normalLevels - (levelUps-3), 0);
			currLevel	+= levelUps-3;
			levelUps	= 3;
		}
		
		while (levelUps > 0)
		{
			if (_fusionResult.ExcellentFusion && normalLevels == 0)
			{
				_setExcellentEffectActive(true);
			}
			
			//делта подсчитывается в процентах, т.е. если текущий уровень 2, то до получения 3го уровня эпыт 
			//будет считаться от 0 до 100. Если же текущий уровень не 2, то эпыт будет считаться от того, что есть до 100
			float delay = expTotalBonusInPerc != 0 ? TOTAL_EXP_DELAY*(100*(1-currExp01)/expTotalBonusInPerc) : 0f;
			// Worked example: before 40%, two level-ups, after 50%, so the bonus is 210. With a
			// 4.2s total, the first step takes 4.2*60/210=1.2s, the second 2s, and the final
			// partial step 1s.
			int expDeltaPerc = 100-currExpPerc;
						
			PlayAddExpSound();
			
			// The delta label counts up cumulatively, for example 0→60, then 60→160, then 160→210.
			_addTween(TweenLabel.Begin(_expDeltaLabel, delay, currExpDeltaPerc, currExpDeltaPerc+expDeltaPerc));	
			_addTween(TweenLabel.Begin(_expLabel, delay, (int)(currExp01*100), 100));	
			_addTween(TweenProgressBar.Begin(_expProgressBar, delay, currExp01, 1f));
			
			// The stat is evaluated at currLevel, which is only incremented after the wait, and
			// each step tweens from the before-fusion value.
			int attackValue = afterUnit.GetUnitParam(UnitParam.Attack, currLevel) + afterUnit.GetPassiveUnitParam(UnitParam.Attack);
			_addTween(TweenLabel.Begin(_attackLabel, delay, beforeUnit.AttackWithPassiveBonus, attackValue));
			
			int healthValue = afterUnit.GetUnitParam(UnitParam.MaxHealth, currLevel) + afterUnit.GetPassiveUnitParam(UnitParam.MaxHealth);
			_addTween(TweenLabel.Begin(_healthLabel, delay, beforeUnit.HealthWithPassiveBonus, healthValue));
			
			yield return new WaitForSeconds(delay);
			
			StopSound();
			
			levelUps--;
			currLevel++;
			currExpDeltaPerc += expDeltaPerc;
			// Each following step fills the bar from empty.
			currExpPerc = 0;
			currExp01 = 0f;
			
			SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_LEVEL_UP);
			// At max level the prediction bar and the experience label are hidden after each
			// level-up.
			if (afterUnit.IsMaxLevel)
			{
				UIForm.ui_setActiveRec(_expPredictionProgressBar, false);
				UIForm.ui_setActiveRec(_expLabel, false);
			}
			--normalLevels;
			
			// The level number changes midway between two equal pauses.
			yield return new WaitForSeconds(GameParamStorage.uiParam.fusionLevelChangeDelay);
			_levelLabel.applyLocalizeDefault(currLevel);
			yield return new WaitForSeconds(GameParamStorage.uiParam.fusionLevelChangeDelay);
		}
		
		// The final partial step runs from currExp01 to the after fraction. currExp01 is zero if
		// any level-up played, otherwise it is the before fraction.
		PlayAddExpSound();
		{
			float delay = expTotalBonusInPerc != 0 ? TOTAL_EXP_DELAY*(100*(afterUnit.Experience01-currExp01)/expTotalBonusInPerc) : 0;
			
			// Ends on the total bonus, the same value _setContent shows for the after unit.
			_addTween(TweenLabel.Begin(_expDeltaLabel, delay, currExpDeltaPerc, _getExpBonusInPerc(beforeUnit, afterUnit)));	
			_addTween(TweenLabel.Begin(_expLabel, delay, currExpPerc, afterUnit.ExperiencePerc));		
			_addTween(TweenProgressBar.Begin(_expProgressBar, delay, currExp01, afterUnit.Experience01));
	
			{
				int attackValue = afterUnit.GetUnitParam(UnitParam.Attack, currLevel) + afterUnit.GetPassiveUnitParam(UnitParam.Attack);
				_addTween(TweenLabel.Begin(_attackLabel, delay, beforeUnit.AttackWithPassiveBonus, attackValue));	
			}
			
			{
				int healthValue = afterUnit.GetUnitParam(UnitParam.MaxHealth, currLevel) + afterUnit.GetPassiveUnitParam(UnitParam.MaxHealth);
				_addTween(TweenLabel.Begin(_healthLabel, delay, beforeUnit.HealthWithPassiveBonus, healthValue));
			}
			
			yield return new WaitForSeconds(delay);
		}
		
		StopSound();
		// Opens the same panel the continue button opens.
		EoUIRoot.get<FusionBottomPanel>().show(WindowMode.Animated, null);
	}
	
	private int _getLevelUps(UnitInstance beforeUnit, UnitInstance afterUnit)
	{
		// Zero means no level-up animation. The sign is not checked.
		return afterUnit.Level - beforeUnit.Level;
	}
	
	private int _getExpBonusInPerc(UnitInstance beforeUnit, UnitInstance afterUnit)
	{
		// With level-ups, full middle levels count 100 each, plus what the before unit lacked,
		// plus the after unit's progress. For example, 40% → two levels → 50% gives 100+60+50=210.
		// Without level-ups it is the plain difference.
		return _getLevelUps(beforeUnit, afterUnit) > 0 ? (_getLevelUps(beforeUnit, afterUnit)-1)*100 + (100 - beforeUnit.ExperiencePerc) + afterUnit.ExperiencePerc : afterUnit.ExperiencePerc - beforeUnit.ExperiencePerc;
	}

	private void _setExcellentEffectActive(bool active)
	{
		if (_excellentEffect != null)
		{
			UIForm.ui_setActiveRec(_excellentEffect, active);
			
			// The effect gets an AudioSource here if it lacks one, so the idle loop has a source
			// to play on.
			AudioSource audioSource = _excellentEffect.GetComponent<AudioSource>();
			if (audioSource == null)
			{
				audioSource = _excellentEffect.AddComponent<AudioSource>();
			}
			
			if (active)
			{
				SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_EXCELLENT_GLOW);
				
				Sound sound = GameConst.GetSound(MgSound.FUSION_EXCELLENT_GLOW_IDLE);
				if (sound != null && sound.AudioClip != null)
				{
					audioSource.clip 	= sound.AudioClip;
					// Volume starts at 0 and TgTween fades it to sound.Volume over FadeInDuration,
					// so the idle loop fades in after the one-shot glow sound.
					audioSource.volume 	= 0;
					audioSource.loop 	= true;
					audioSource.Play();
					
					TgTween.ValueTo(audioSource, "volume", sound.Volume, sound.FadeInDuration);
				}
			}
			else
			{
				audioSource.Stop();
			}
		}
	}
}
