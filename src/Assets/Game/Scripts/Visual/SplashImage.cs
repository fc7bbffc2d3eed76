/*
 * Plays a splash sequence: a full-screen blend shape fades out, a logo fades in after a delay,
 * stays on screen, then fades out, and finally the done callback runs. Play chooses the logo
 * sprite before starting the Execute coroutine. Execute drives every fade by adding Time.deltaTime
 * to a timer each frame, and it deactivates each renderer's GameObject once its fade has finished.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Utilities;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
  public class SplashImage : MonoBehaviour
  {
    [SerializeField]
    private SpriteRenderer _blendShape;
    [SerializeField]
    private float _blendShapeBlendOutDuration = 0.25f;
    [SerializeField]
    private Sprite _defaultLogo;
    [SerializeField]
    private Sprite _sChineseLogo;
    [SerializeField]
    private Sprite _tChineseLogo;
    [SerializeField]
    private SpriteRenderer _logo;
    [SerializeField, Range(0, 1)]
    private float _logoAlphaMultiplier = 1.0f;
    [SerializeField]
    private float _logoBlendInDelay = 1.0f;
    [SerializeField]
    private float _logoBlendDuration = 0.5f;
    [SerializeField]
    private float _showDuration = 2.0f;

    /// <summary>
    /// The logo sprite is set before the coroutine starts, so it is in place before the logo
    /// GameObject is activated partway through Execute.
    /// </summary>
    public void Play(Action done)
    {
      _logo.sprite = GetLogoSprite();
      StartCoroutine(Execute(done));
    }

    private IEnumerator Execute(Action done)
    {
      float time = 0.0f;
      while (time < _blendShapeBlendOutDuration)
      {
	time += Time.deltaTime;
	// Progress is clamped so the last frame cannot overshoot. For example, with a duration of 0.25
	// and an elapsed time of 0.27, progress is 1.08 and becomes 1, so the alpha ends at exactly 0.
	var progress = time / _blendShapeBlendOutDuration;
	if (progress > 1)
	{
	  progress = 1;
	}

	var blendShapeColor = _blendShape.color;
	blendShapeColor.a = (1.0f - progress);
	_blendShape.color = blendShapeColor;
	yield return new WaitForEndOfFrame();
      }
      _blendShape.gameObject.SetActive(false);

      yield return new WaitForSeconds(_logoBlendInDelay);

      _logo.gameObject.SetActive(true);
      time = 0.0f;
      while (time < _logoBlendDuration)
      {
	time += Time.deltaTime;
	var progress = time / _logoBlendDuration;
	if (progress > 1)
	{
	  progress = 1;
	}

	var logoColor = _logo.color;
	// Alpha is scaled by _logoAlphaMultiplier, so the fully faded-in logo reaches that alpha
	// rather than 1. The fade-out below starts from the same peak.
	logoColor.a = progress * _logoAlphaMultiplier;
	_logo.color = logoColor;
	yield return new WaitForEndOfFrame();
      }

      yield return new WaitForSeconds(_showDuration);

      time = 0.0f;
      while (time < _logoBlendDuration)
      {
	time += Time.deltaTime;
	var progress = time / _logoBlendDuration;
	if (progress > 1)
	{
	  progress = 1;
	}

	var logoColor = _logo.color;
	logoColor.a = (1.0f - progress) * _logoAlphaMultiplier;
	_logo.color = logoColor;
	yield return new WaitForEndOfFrame();
      }
      _logo.gameObject.SetActive(false);

      done?.Invoke();
    }

    /// <summary>
    /// The Steam game language takes priority when Steam reports it is running. If Steam is not
    /// running, or any exception is thrown while reading it, the choice falls through to the
    /// operating system language.
    /// </summary>
    private Sprite GetLogoSprite()
    {
      try
      {
	if (SteamHandler.Running)
	{
	  var gameLanguage = SteamHandler.Instance.GameLanguage;
	  switch (gameLanguage)
	  {
	    case "chinese":
	    case "schinese":
	      return _sChineseLogo;
	    case "tchinese":
	      return _tChineseLogo;
	    default:
	      return _defaultLogo;
	  }
	}
      }
      catch (Exception) { }

      switch (Application.systemLanguage)
      {
	case SystemLanguage.Chinese:
	case SystemLanguage.ChineseSimplified:
	  return _sChineseLogo;
	case SystemLanguage.ChineseTraditional:
	  return _tChineseLogo;
	default:
	  return _defaultLogo;
      }
    }
  }
}
