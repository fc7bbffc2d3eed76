using System;
using System.Globalization;
using System.IO;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.UI;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>
    /// The game as the Unity player runs it: started on a data folder, fed one command a line, frames run until the
    /// game is idle, the screen printed as text. A test drives it in-process; Program loops standard input over it.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public const string Commands = "up down left right, confirm, undo, hold undo [SECONDS], restart, hint, back, menu, music, click NAME, hold NAME SECONDS, wait SECONDS, quit";

        private const float FrameTime = 1f / 30f;
        private const float IdleCap = 30f;

        private static string _processDataFolder;

        private readonly SceneBuilder _scene;
        private readonly ScreenPrinter _printer;
        private readonly string _mountedDataFolder;
        private bool _disposed;

        private GameHost(string dataFolder, string puzzlesFolder)
        {
            if (dataFolder != null)
            {
                // The game fixes its data paths once a process, at its first read of GAME_DATA_DIR (static readonly fields, as in Unity, where they never change):
                // a later start on another folder gets that folder's files copied in, and copied back when it ends.
                _processDataFolder ??= Path.GetDirectoryName(Path.GetFullPath(Assets.Game.Scripts.Data.StaticData.DirectoryPath));
                if (Path.GetFullPath(dataFolder) != _processDataFolder)
                {
                    _mountedDataFolder = dataFolder;
                    Mirror(dataFolder, _processDataFolder);
                }
                Directory.CreateDirectory(_processDataFolder);
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", _processDataFolder);
            }
            EngineLoop.Reset();
            Loader.Reset();
            Statics.Reset(typeof(GameplayFrame).Assembly, typeof(ReInput).Assembly, typeof(Steamworks.SteamClient).Assembly);
            EngineLoop.Start();
            var puzzles = new PuzzleLoader(puzzlesFolder ?? Path.Combine(AppContext.BaseDirectory, "Puzzles"));
            _scene = new SceneBuilder(puzzles);
            _scene.RegisterAssets();
            _scene.BuildMainScene();
            EngineLoop.SceneLoaded();
            _printer = new ScreenPrinter(_scene, puzzles);
        }

        /// <summary>
        /// True once the game has quit (the quit command or the game's own Quit).
        /// </summary>
        public bool HasQuit => EngineLoop.QuitRequested;

        /// <summary>
        /// Starts the game on the data folder (GAME_DATA_DIR when null) with the puzzles of the folder (host/Puzzles when
        /// null) and runs it until it shows its first screen.
        /// </summary>
        public static GameHost Start(string dataFolder = null, string puzzlesFolder = null)
        {
            var host = new GameHost(dataFolder, puzzlesFolder);
            host.RunUntilIdle();
            return host;
        }

        /// <summary>
        /// What the screen shows now, as text.
        /// </summary>
        public string Screen() => _printer.Print();

        /// <summary>
        /// Runs one command and returns the screen after it.
        /// </summary>
        public string Send(string command)
        {
            var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Screen();
            }
            var error = Execute(words[0].ToLowerInvariant(), words);
            if (error != null)
            {
                return error;
            }
            if (!HasQuit)
            {
                RunUntilIdle();
            }
            return HasQuit ? "bye" : Screen();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            EngineLoop.Quit();
            EngineLoop.Reset();
            Loader.Reset();
            if (_mountedDataFolder != null)
            {
                Mirror(_processDataFolder, _mountedDataFolder);
            }
        }

        private static void Mirror(string from, string to)
        {
            if (Directory.Exists(to))
            {
                Directory.Delete(to, true);
            }
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        #region Commands

        private string Execute(string verb, string[] words)
        {
            switch (verb)
            {
                case "up":
                case "down":
                case "left":
                case "right":
                    Direction(verb);
                    return null;
                case "confirm":
                    if (_scene.MainMenuDisplay.IsOpen)
                    {
                        EngineLoop.Submit();
                    }
                    Press(PlayerInput.ConfirmAction, 0f);
                    return null;
                case "undo":
                    Press(PlayerInput.UndoAction, 0f);
                    return null;
                case "restart":
                    Press(PlayerInput.RestartAction, 0f);
                    return null;
                case "hint":
                    Press(PlayerInput.ShowHintsAction, 0f);
                    return null;
                case "back":
                    Press(PlayerInput.BackToMapAction, 0f);
                    return null;
                case "menu":
                    Press(PlayerInput.MainMenuAction, 0f);
                    return null;
                case "music":
                    Press(PlayerInput.ToggleMusicAction, 0f);
                    return null;
                case "wait":
                    return Seconds(words, 1, out var wait) ? Wait(wait) : Usage();
                case "click":
                    return words.Length == 2 ? Pointer(words[1], 0f) : Usage();
                case "hold":
                    var held = 2f;
                    if (words.Length < 2 || words.Length > 3 || words.Length == 3 && !Seconds(words, 2, out held) || words.Length == 2 && words[1] != "undo")
                    {
                        return Usage();
                    }
                    if (words[1] == "undo")
                    {
                        Press(PlayerInput.UndoAction, held);
                        return null;
                    }
                    return Pointer(words[1], held);
                case "quit":
                    Application.Quit();
                    return null;
                default:
                    return Usage();
            }
        }

        private static string Usage() => "commands: " + Commands;

        private static bool Seconds(string[] words, int index, out float seconds)
        {
            seconds = 0f;
            return words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f;
        }

        private void Direction(string verb)
        {
            var horizontal = verb == "left" || verb == "right";
            var value = verb == "right" || verb == "up" ? 1f : -1f;
            if (_scene.MainMenuDisplay.IsOpen)
            {
                EngineLoop.Navigate(verb == "up" ? MoveDirection.Up : verb == "down" ? MoveDirection.Down : verb == "left" ? MoveDirection.Left : MoveDirection.Right);
            }
            Press(horizontal ? PlayerInput.HorizontalAction : PlayerInput.VerticalAction, 0f, value);
        }

        /// <summary>
        /// Presses the action for a frame (or holds it for the seconds) and releases it.
        /// </summary>
        private void Press(string action, float seconds, float value = 1f) => Hold(() => ReInput.Press(action, value), () => ReInput.Release(action), seconds);

        /// <summary>
        /// Presses, runs a frame (and the seconds held), releases and runs a frame.
        /// </summary>
        private void Hold(Action press, Action release, float seconds)
        {
            press();
            Frame();
            Wait(seconds);
            release();
            Frame();
        }

        /// <summary>
        /// A click (or a hold) on the named object: with the mouse over a world object's collider, through the
        /// EventSystem for a UI object.
        /// </summary>
        private string Pointer(string name, float seconds)
        {
            var target = EngineLoop.FindByName(name) ?? SpotByOrder(name);
            if (target == null)
            {
                return $"nothing named \"{name}\" on the screen";
            }
            var collider = target.GetComponent<Collider2D>();
            if (collider != null)
            {
                var camera = Camera.main;
                var viewport = camera.WorldToViewportPoint(target.transform.position);
                EngineLoop.SetMousePosition(new Vector2(viewport.x * camera.pixelWidth, viewport.y * camera.pixelHeight));
                Hold(() => EngineLoop.SetMouseButton(0, true), () => EngineLoop.SetMouseButton(0, false), seconds);
                return null;
            }
            Hold(() => EngineLoop.PointerDown(target), () => EngineLoop.PointerUp(target), seconds);
            return null;
        }

        /// <summary>
        /// A map spot by the number it shows.
        /// </summary>
        private GameObject SpotByOrder(string name)
        {
            var node = int.TryParse(name, out var order) ? _scene.Map.Nodes.Find(n => n.Order == order) : null;
            foreach (var spot in (MapSpot[])Loader.Get(_scene.Frame.PuzzleMap, "_mapSpots") ?? new MapSpot[0])
            {
                if (node != null && spot != null && spot.PuzzleId == node.Id && spot.gameObject.activeInHierarchy)
                {
                    return spot.gameObject;
                }
            }
            return null;
        }

        #endregion

        #region Frames

        private string Wait(float seconds)
        {
            for (var time = 0f; time < seconds && !HasQuit; time += FrameTime)
            {
                Frame();
            }
            return null;
        }

        private static void Frame()
        {
            EngineLoop.Frame();
            ReInput.EndFrame();
        }

        /// <summary>
        /// Idle: the game takes input again (a puzzle, the map, the open menu; the loading screen gone or a tutorial
        /// asking for input) for a few frames in a row, or a cap of game time has passed.
        /// </summary>
        private void RunUntilIdle()
        {
            var calm = 0;
            for (var time = 0f; time < IdleCap && calm < 3 && !HasQuit; time += FrameTime)
            {
                Frame();
                calm = IsIdle() ? calm + 1 : 0;
            }
        }

        private bool IsIdle()
        {
            var frame = _scene.Frame;
            if (frame.BeatBasedActionManager.IsRunning || CriticalInstancesInActionCollection.HasEntries ||
                frame.PuzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Loading)
            {
                return false;
            }
            if ((_scene.Tutorials.IsRunning || LoadingScreen.IsActive) && ScreenPrinter.MentorSays() == null)
            {
                return false;
            }
            if (_scene.MainMenuDisplay.IsOpen)
            {
                return _scene.MainMenuUi.gameObject.activeInHierarchy && !_scene.MenuBlend.activeSelf;
            }
            return frame.GameRules.IsGameplayInputActive || frame.PuzzleMap != null && frame.PuzzleMap.IsActive;
        }

        #endregion
    }
}
