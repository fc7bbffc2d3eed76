using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using SpeechBubble = Assets.Game.Scripts.Visual.Models.SpeechBubble;

namespace Assets.Game.Scripts.Visual
{
  /// <summary>
  /// Represents all the tutorials that can potentially occur during the game.
  /// This GameObject subscribes to all the needed events, so every other script can stay clear of spaghetti.
  /// This can also act as a centralized source for the mentor,
  /// so some rules might be required about the mentor not being able to be in 2 places at once.
  /// </summary>
  [DisallowMultipleComponent]
  public class Tutorials : MonoBehaviour
  {
    /// <summary>
    /// Stop means a tutorial coroutine has started and the caller should hold its own sequence.
    /// </summary>
    public enum TutorialInitFeedback
    {
      Continue,
      Stop
    }

    public enum MapTutorialState
    {
      Movement,
      StartingPuzzle,
      Finished
    }

    [SerializeField]
    private SwipeInput _swipeInput;
    [SerializeField]
    private CustomButton _undoButton;
    [SerializeField, HideInInspector]
    private long _puzzle1Id;
    [SerializeField, HideInInspector]
    private long _puzzle2Id;
    [SerializeField]
    private float _mapTutorialDelay;

    /// <summary>
    /// Starts as Finished, so callers see no map tutorial until HandleMapControlsTutorial sets
    /// Movement.
    /// </summary>
    private MapTutorialState _currentMapTutorialState = MapTutorialState.Finished;
    public MapTutorialState CurrentMapTutorialState => _currentMapTutorialState;

    private bool _running;
    public bool IsRunning => _running;

    /// <returns>Stop, if a tutorial is about to run and so the loading screen should not begin to fade out.</returns>
    public TutorialInitFeedback CheckForTutorial(Puzzle puzzle)
    {
      // The first tutorial runs only while the loading screen is still up. Returning early also
      // means the undo observer is not started for this puzzle.
      if (LoadingScreen.IsActive && puzzle.Id == _puzzle1Id)
      {
	StartCoroutine(HandlePuzzle1Tutorial());
	return TutorialInitFeedback.Stop;
      }

      // Observation restarts on every puzzle until the undo tutorial has actually completed.
      if (!UserData.UndoExplained)
      {
	StartCoroutine(ObservePuzzleAndExplainUndoIfNeeded());
      }

      return TutorialInitFeedback.Continue;
    }

    public TutorialInitFeedback CheckForMapControlsTutorial()
    {
      if (UserData.MapControlsExplained)
      {
	return TutorialInitFeedback.Continue;
      }
      
      StartCoroutine(HandleMapControlsTutorial());
      return TutorialInitFeedback.Stop;
    }

    private void Awake()
    {
      if (!UserData.UndoExplained || !UserData.MapControlsExplained)
      {
	// The tutorial scene is loaded additively, 0.1 s later, only while some tutorial is pending
	// and no mentor exists yet.
	if (MentorModel.ActiveMentorModel == null)
	{
	  void InitScene()
	  {
	    SceneManager.LoadSceneAsync((int)GameScenes.Tutorials, LoadSceneMode.Additive);
	  }

	  this.ExecuteWithDelay(InitScene, .1f);
	}
      }
    }

    private IEnumerator HandlePuzzle1Tutorial()
    {
      _running = true;
      
      //// Wait until Mentor gets initialized, because we have a chicken and egg problem here.
      //// The mentor would be initialized after the SummaryScreen resumes,
      //// but that waits for the loading screen and the loading screen waits for this tutorial to finish.
      while (MentorModel.ActiveMentorModel == null)
      {
	yield return new WaitForSeconds(.1f);
      }

      // Wait until the Mentor Model finishes its moving.
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.AtTheTutorialPosition);

      yield return new WaitForSeconds(.5f);
      
      SpeechBubble.ActiveSpeechBubble.Show(SpeechBubble.Content.Movement);

      yield return new WaitForSeconds(.3f);

      var playerInput = GameplayFrame.Instance.PlayerInput;
      // Gameplay input is enabled only 0.3 s after the bubble is shown.
      playerInput.InputScheme = PlayerInput.InputSchemes.Gameplay;

      // Wait until player touches the screen.
      yield return new WaitUntil(() => playerInput.HasNewMoveDirection);

      SpeechBubble.ActiveSpeechBubble.Hide();

      // Wait until speech bubble disappears.
      yield return new WaitForSeconds(.3f);

      MentorModel.ActiveMentorModel?.Disappear();
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.DisappearAnimationFinished);
      
      _running = false;
    }

    /// <summary>
    /// Checks the board after each completed batch of operations. It runs the undo tutorial once
    /// every active tile id is unique, and stops without it once no active tile remains.
    /// </summary>
    private IEnumerator ObservePuzzleAndExplainUndoIfNeeded()
    {
      var gameplayFrame = GameplayFrame.Instance;
      // Grids that are not a Puzzle end observation without setting UndoExplained, so the next
      // puzzle checks again.
      if (!(gameplayFrame.PuzzleManager.GridAccessor is Puzzle puzzle))
      {
	yield break;
      }
      
      var puzzleTileIdToNumberDictionary = new Dictionary<long, int>();

      var beatBasedActionManager = gameplayFrame.BeatBasedActionManager;
      bool done = false;
      do
      {
	// First wait for operations to start, then for them to finish. This way each check happens
	// once per move, after the board settles.
	while (beatBasedActionManager.AllOperationsCompleted)
	{
	  yield return new WaitForSeconds(.1f);
	}
	
	while (!beatBasedActionManager.AllOperationsCompleted)
	{
	  yield return new WaitForEndOfFrame();
	}

	int activeTileCounter = 0;
	var puzzleOccupants = puzzle.CellOccupants;
	for (int i=0; i<puzzleOccupants.Count; ++i)
	{
	  if (puzzleOccupants[i].Behaviour.gameObject.activeInHierarchy)
	  {
	    // Id 0 means "no tile". Occupants that are neither a tile nor an ice block holding a tile
	    // are not counted.
	    long tileId = 0;
	    if (puzzleOccupants[i] is PuzzleTile puzzleTile)
	    {
	      tileId = puzzleTile.Id;
	    }
	    else if (puzzleOccupants[i] is IceBlock iceBlock && iceBlock.HasPuzzleTileToSpawn)
	    {
	      // An ice block counts as the tile it will spawn.
	      tileId = iceBlock.IdOfPuzzleTileToSpawn;
	    }
	    
	    if (tileId != 0)
	    {
	      if (!puzzleTileIdToNumberDictionary.ContainsKey(tileId))
	      {
		puzzleTileIdToNumberDictionary[tileId] = 1;
	      }
	      else
	      {
		++puzzleTileIdToNumberDictionary[tileId];
	      }

	      ++activeTileCounter;
	    }
	  }
	}
	
	if (activeTileCounter > 0)
	{
	  // Check if a Puzzle Tile is repeated at least once.
	  bool undoShouldBeExplained = true;
	  foreach (var idNumberPair in puzzleTileIdToNumberDictionary)
	  {
	    // For example, ids {5, 5, 7} keep observing, while {5, 7} triggers the undo tutorial.
	    if (idNumberPair.Value > 1)
	    {
	      undoShouldBeExplained = false;
	      break;
	    }
	  }
	  
	  if (undoShouldBeExplained)
	  {
	    var playerInput = gameplayFrame.PlayerInput;
	    // The flag is cleared only when HandlePuzzle2Tutorial finishes. If the coroutine is
	    // stopped early, it stays set.
	    playerInput.CheckOnlyForUndo = true;
	    yield return HandlePuzzle2Tutorial(playerInput);
	    playerInput.CheckOnlyForUndo = false;
	    UserData.UndoExplained = true;
	    done = true;
	  }
	  
	  // Counts are per pass and must start from zero on the next move.
	  puzzleTileIdToNumberDictionary.Clear();
	}
	else
	{
	  // A board with no active tiles ends observation without setting UndoExplained.
	  done = true;
	}
      } while (!done);
    }

    private IEnumerator HandlePuzzle2Tutorial(PlayerInput playerInput)
    {
      _running = true;
      
      //// Wait until Mentor gets initialized, because we have a chicken and egg problem here.
      //// The mentor would be initialized after the SummaryScreen resumes,
      //// but that waits for the loading screen and the loading screen waits for this tutorial to finish.
      while (MentorModel.ActiveMentorModel == null)
      {
	yield return new WaitForSeconds(.1f);
      }

      MentorModel.ActiveMentorModel.Appear(MentorModel.AppearType.Tutorial);
      // Wait until the Mentor Model finishes its moving.
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.AppearAnimationFinished);
      
      yield return new WaitForSeconds(.5f);
      
      SpeechBubble.ActiveSpeechBubble.Show(SpeechBubble.Content.Undo);

      yield return new WaitForSeconds(.3f);

      yield return new WaitUntil(() => playerInput.UndoButton == PlayerInput.ButtonState.OnPress ||
				       playerInput.UndoButton == PlayerInput.ButtonState.Pressed);
	
      // The wait above only observes the undo press. The snapshot restore is performed here.
      GameplayFrame.Instance.SnapshotManager.Restore();
      SpeechBubble.ActiveSpeechBubble.Hide();
      
      // Wait until speech bubble disappears.
      yield return new WaitForSeconds(.3f);
      
      MentorModel.ActiveMentorModel?.Disappear();
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.DisappearAnimationFinished);

      // The tutorial scene is unloaded only after the undo tutorial, 3 s after the mentor is gone.
      this.ExecuteWithDelay(() => SceneManager.UnloadSceneAsync((int)GameScenes.Tutorials), 3);
      
      _running = false;
    }

    private IEnumerator HandleMapControlsTutorial()
    {
      _running = true;

      _currentMapTutorialState = MapTutorialState.Movement;
      var playerInput = GameplayFrame.Instance.PlayerInput;

      // The time is taken before waiting for the mentor, so that wait counts toward
      // _mapTutorialDelay. For example, a delay of 2 s with a mentor wait of 0.5 s leaves 1.5 s to
      // wait.
      var t = Time.time;
      //// Wait until Mentor gets initialized, because we have a chicken and egg problem here.
      //// The mentor would be initialized after the SummaryScreen resumes,
      //// but that waits for the loading screen and the loading screen waits for this tutorial to finish.
      while (MentorModel.ActiveMentorModel == null)
      {
	yield return new WaitForSeconds(.1f);
      }
      var delay = _mapTutorialDelay - (Time.time - t);
      if (delay > 0)
      {
	yield return new WaitForSeconds(delay);
      }
      
      MentorModel.ActiveMentorModel.Appear(MentorModel.AppearType.Tutorial);
      // Wait until the Mentor Model finishes its moving.
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.AppearAnimationFinished);
      
      yield return new WaitForSeconds(.5f);
      
      SpeechBubble.ActiveSpeechBubble.Show(SpeechBubble.Content.MoveRight);

      yield return new WaitForSeconds(.3f);
      
      playerInput.InputScheme = PlayerInput.InputSchemes.Map;
      
      // This needs an exact match with Vector2.right.
      yield return new WaitUntil(() => playerInput.CursorDirection == Vector2.right);

      yield return new WaitForEndOfFrame();
      _currentMapTutorialState = MapTutorialState.StartingPuzzle;
      // Input is disabled while the bubble switches to the confirm prompt, then re-enabled after
      // 0.3 s.
      playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;

      SpeechBubble.ActiveSpeechBubble.Hide();
      yield return new WaitForSeconds(.3f);
      
      SpeechBubble.ActiveSpeechBubble.Show(SpeechBubble.Content.Confirm);
      yield return new WaitForSeconds(.3f);
      
      playerInput.InputScheme = PlayerInput.InputSchemes.Map;
      yield return new WaitUntil(() => playerInput.ConfirmButton == PlayerInput.ButtonState.OnPress);
      
      SpeechBubble.ActiveSpeechBubble.Hide();
      
      // Wait until speech bubble disappears.
      yield return new WaitForSeconds(.3f);
      
      MentorModel.ActiveMentorModel?.Disappear();
      yield return new WaitUntil(() => MentorModel.ActiveMentorModel.DisappearAnimationFinished);
      
      // Set only after the full sequence, so an interrupted tutorial runs again next time.
      UserData.MapControlsExplained = true;
      
      _currentMapTutorialState = MapTutorialState.Finished;
      _running = false;
    }
  }
}
