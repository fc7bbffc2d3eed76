/*
 * Slides a counter of solved puzzles in from off-screen when a map spot becomes solved. When the
 * collected star finishes, it plays a squash-and-stretch bump on the label, then slides the
 * counter back out after an optional delay. Show and Hide share coroutine handles: each one stops
 * the opposite slide, any pending delayed Hide and any label bump before starting its own slide.
 * Init runs once, from Awake, Show or Hide. It caches the label's base scale and subscribes to
 * resolution changes.
 */
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.Animation;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
  public class CollectedStarsDisplay : MonoBehaviour
  {
    [SerializeField, Range(0.01f, 1)]
    private float _fadeDuration = .3f;
    [SerializeField]
    private float _yOffScreen;
    [SerializeField]
    private UintSpriteLabel _puzzlesSolvedCountLabel;
    [SerializeField]
    private float _hideDelay;
    [SerializeField]
    private GameObject _labelChangedEffect;
    [SerializeField]
    private SoundEffect _soundEffect;

    private Vector3 _offset;
    private Vector3 _puzzlesSolvedCountLabelScale;
    private Coroutine _delayCoroutine;
    private Coroutine _showCoroutine;
    private Coroutine _hideCoroutine;
    private Coroutine _labelChangedAnimation;
    private bool _isVisible;
    private bool _initialized;

    public void Show()
    {
      // Init runs before activation because an inactive object has not had Awake called yet, and
      // the label scale must be cached before it is restored below.
      Init();
      gameObject.SetActiveSafe(true);

      if (_hideCoroutine != null)
      {
	StopCoroutine(_hideCoroutine); 
	_hideCoroutine = null;
      }

      _showCoroutine = StartCoroutine(
	ExecuteOverTime(
	  (f) =>
	  {
	    // (f-1)^2 falls from 1 to 0, so the counter eases in from _yOffScreen above its resting
	    // offset. At f = 0.5 it is still 0.25 * _yOffScreen away.
	    var offsetInFunctionForm = (f - 1) * (f - 1);
	    transform.localPosition = _offset + Vector3.up * (offsetInFunctionForm * _yOffScreen);
	  }, 
	  () =>
	  {
	    _showCoroutine = null;
	  },
	  _fadeDuration));
      
      // Stopping the delay coroutine cancels a Hide that is still waiting, so a new solve keeps
      // the counter on screen.
      if (_delayCoroutine != null)
      {
	StopCoroutine(_delayCoroutine);
	_delayCoroutine = null;
      }

      if (_labelChangedAnimation != null)
      {
	StopCoroutine(_labelChangedAnimation);
	_labelChangedAnimation = null;
	_puzzlesSolvedCountLabel.transform.localScale = _puzzlesSolvedCountLabelScale;
      }

      _isVisible = true;
    }

    /// <summary>
    /// _isVisible is cleared before the slide starts, so further Hide calls during the slide-out
    /// return early.
    /// </summary>
    public void Hide()
    {
      if (!gameObject.activeInHierarchy || !_isVisible)
      {
	return;
      }
      
      _isVisible = false;
      Init();

      if (_delayCoroutine != null)
      {
	StopCoroutine(_delayCoroutine);
	_delayCoroutine = null;
      }

      if (_labelChangedAnimation != null)
      {
	StopCoroutine(_labelChangedAnimation);
	_labelChangedAnimation = null;
	_puzzlesSolvedCountLabel.transform.localScale = _puzzlesSolvedCountLabelScale;
      }

      if (_showCoroutine != null)
      {
	StopCoroutine(_showCoroutine); 
	_showCoroutine = null;
      }

      _hideCoroutine = StartCoroutine(
	ExecuteOverTime(
	  (f) =>
	  {
	    // 1-(f-1)^2 rises from 0 to 1, so the slide out starts slowly and speeds up. At f = 0.5
	    // the counter is 0.75 of the way off-screen.
	    var offsetInFunctionForm = 1 - (f - 1) * (f - 1);
	    transform.localPosition = _offset + Vector3.up * (offsetInFunctionForm * _yOffScreen);
	  }, 
	  () =>
	  {
	    _hideCoroutine = null;
	    // The object is deactivated only after the slide finishes, and this is what lets the
	    // early-return check in Hide skip later calls.
	    gameObject.SetActiveSafe(false);
	  },
	  _fadeDuration));
    }

    private void Awake()
    {
      Init();
    }

    private void Start()
    {
      var puzzleMap = GameplayFrame.Instance.PuzzleMap;
      this.ExecuteIfTrue(() => 
	{
	  _puzzlesSolvedCountLabel.Value = puzzleMap.SolvedPuzzlesCount;
	  gameObject.SetActiveSafe(false);
	},
	() => puzzleMap.Initialized);
      puzzleMap.SpotChangedToSolvedState += PuzzleMapOnSpotChangedToSolvedState;

      var collectedStar = CollectedStar.Instance;
      collectedStar.Finished += CollectedStarOnFinished;
      
      // Deleting progress resets the label to 0 without any animation.
      GameplayFrame.Instance.Player.ProgressDeleted += () => _puzzlesSolvedCountLabel.Value = 0;
    }

    private void Init()
    {
      if (_initialized)
      {
	return;
      }
      
      _puzzlesSolvedCountLabelScale = _puzzlesSolvedCountLabel.transform.localScale;
      VideoSettingsOnResolutionChanged(Screen.width, Screen.height);
      VideoSettings.ResolutionChanged += VideoSettingsOnResolutionChanged;
      _initialized = true;
    }

    private void OnDestroy()
    {
      // The handler is removed so the resolution event no longer calls into this component after
      // it is destroyed.
      VideoSettings.ResolutionChanged -= VideoSettingsOnResolutionChanged;
    }

    private IEnumerator ChangeLabelValueAnimation(uint solvedPuzzlesCount)
    {
      _labelChangedEffect?.SetActiveSafe(true);
      // The label starts wider by 0.5 and shorter by 0.5 than its cached base scale, and the new
      // value is shown at that moment.
      var scale = _puzzlesSolvedCountLabelScale;
      scale.x += .5f;
      scale.y -= .5f;
      _puzzlesSolvedCountLabel.transform.localScale = scale;
      _puzzlesSolvedCountLabel.Value = solvedPuzzlesCount;
      
      float duration = .4f;
      var time = 0f;

      float doublePi = 2 * Mathf.PI;
      float halfPi = .5f * Mathf.PI;
      while (time < duration)
      {
	time += Time.deltaTime;

	var progress = time / duration;
	if (progress > 1)
	{
	  progress = 1;
	}

	// sin(p*2π+π/2) equals cos(2πp), damped by 0.5*(1-p). At p = 0 it is 0.5, at p = 0.5 it is
	// -0.25 (narrower and taller), and at p = 1 it is 0, returning to the base scale.
	var scaleMultiplier = Mathf.Sin(progress * doublePi + halfPi) * .5f * (1 - progress);
	scale = _puzzlesSolvedCountLabelScale;
	scale.x += scaleMultiplier;
	scale.y -= scaleMultiplier;
	_puzzlesSolvedCountLabel.transform.localScale = scale;

	yield return new WaitForEndOfFrame();
      }

      _puzzlesSolvedCountLabel.transform.localScale = _puzzlesSolvedCountLabelScale;
      _labelChangedAnimation = null;
    }

    private void CollectedStarOnFinished(CollectedStar source)
    {
      _soundEffect?.Play();
      // The count is read from the puzzle map at the moment the star finishes, not when the spot
      // was solved.
      _labelChangedAnimation =
	StartCoroutine(ChangeLabelValueAnimation(GameplayFrame.Instance.PuzzleMap.SolvedPuzzlesCount));

      if (_hideDelay > 0)
      {
	// The delayed Hide is kept in _delayCoroutine so that Show or Hide can cancel it.
	_delayCoroutine = StartCoroutine(ExecuteWithDelay(Hide, _hideDelay));
      }
      else
      {
	Hide();
      }
    }

    private void PuzzleMapOnSpotChangedToSolvedState(MapSpot mapSpot)
    {
      Show();
    }

    private IEnumerator ExecuteWithDelay(System.Action action, float delay)
    {
      if (delay > 0)
      {
	yield return new WaitForSeconds(delay);    
      }

      action?.Invoke();
      // Clearing _delayCoroutine assumes this helper is only used for the delayed Hide started in
      // CollectedStarOnFinished.
      _delayCoroutine = null;
    }

    private IEnumerator ExecuteOverTime(System.Action<float> action, System.Action done, float duration)
    {
      // A minimum duration prevents division by zero. Because progress is clamped, the action
      // always receives 1 on the last frame before done runs.
      if (duration < 0.001f)
      {
	duration = 0.001f;
      }

      float time = 0;
      while (time < duration)
      {
	time += Time.deltaTime;

	var progress = time / duration;
	if (progress > 1)
	{
	  progress = 1;
	}

	action.Invoke(progress);

	yield return null;
      }

      done?.Invoke();
    }
    
    private void VideoSettingsOnResolutionChanged(int width, int height)
    {
      // x and y are the half-width and half-height of the orthographic view. For a size of 5 at
      // 1280x720, x = 5/720*1280 ≈ 8.89, so the resting offset is (-8.89, 5).
      var y = Camera.main.orthographicSize;
      var x = y / height * width;

      _offset = new Vector3(-x, y, transform.localPosition.z);
      // Every resolution change puts the counter back at its off-screen position, _yOffScreen
      // above the resting offset.
      transform.localPosition = _offset + Vector3.up * _yOffScreen;
    }
  }
}
