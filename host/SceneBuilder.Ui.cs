/*
 * Builds the in-game UI and the main menu out of plain objects, wiring clicks to GlobalController
 * and other actions through UnityAction listeners. BuildUi lays out the right panel buttons, the
 * snapshot stack, the hints display and unlock scroll, the collected star and the achievement
 * notification. It then adds a UiManager to the root that links all of these. BuildUi reads
 * MainMenuDisplay and Tutorials as they are when it runs, so both must be built before it for
 * UiManager to link them. BuildMainMenu fills menu columns with rows placed by Row from the
 * column's child count. It fills MainMenuUi only after all its rows exist, then builds
 * achievements grouped by area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.Animation;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Loader;

namespace Host
{
    internal sealed partial class SceneBuilder
    {
        #region In-Game UI

        private void BuildUi(GameObject root)
        {
            var t = root.transform;
            // The panel is also kept in RightPanel.
            var panel = RightPanel = Go("InGameRightPanel", t);
            var labels = new List<UiSpriteLabel>();
            Transform hintsButton = null;
            // The order of this array sets each button's place from top to bottom.
            var buttons = new (string Name, UnityAction Click)[]
            {
                ("Undo", () => GlobalController.UndoStep()), ("Restart", () => GlobalController.ResetPuzzle()),
                ("Hints", () => GlobalController.ShowHint()), ("BackToMap", () => GlobalController.BackToMap()),
            };
            for (var i = 0; i < buttons.Length; i++)
            {
                // Buttons sit 0.9 apart, matching _yDistanceBetweenButtons: Undo at y 1.35,
                // Restart 0.45, Hints -0.45 and BackToMap -1.35.
                var button = WorldButton(buttons[i].Name, panel.transform, new Vector3(1.5f, 1.35f - i * 0.9f, 0f), buttons[i].Click);
                // Each button gets one label, added in button order.
                labels.Add(Add<UiSpriteLabel>(Go("Label", button.transform)));
                // Keeps the Hints button's transform for the panel; the other buttons leave it
                // unchanged.
                hintsButton = buttons[i].Name == "Hints" ? button.transform : hintsButton;
            }
            Add<PanelVisibilityBehaviour>(panel, "_xHidden", 1.5f, "_xVisible", -0.6f, "_angleHidden", 90f, "_labels", labels,
                "_hintsButton", hintsButton, "_yDistanceBetweenButtons", 0.9f);
            // Clicking the snapshot stack also undoes one step.
            var snapshots = WorldButton("SnapshotsDisplay", t, Vector3.zero, () => GlobalController.UndoStep());
            var item = Sprite("Snapshot", snapshots.transform);
            // The snapshot item is a template, and the two removal animations are separate prefab
            // cards.
            Add<SnapshotsDisplay>(snapshots, "_snapshotItem", Add<SnapshotItem>(item.gameObject, "_image", Sprite("Picture", item.transform)),
                "_snapshotRemovedAtTheTopAnimation", Card<SnapshotRemovedAtTheTopAnimation>("RemovedAtTheTop"),
                "_snapshotRemovedAtTheBottomAnimation", Card<SnapshotRemovedAtTheBottomAnimation>("RemovedAtTheBottom"),
                "_stackBackground", Sprite("StackBackground", snapshots.transform), "_stackBackgroundFadeDuration", 0.3f);
            // The hints display and its movement keys start inactive; the keys are also kept in
            // HintKeys.
            var hints = Go("HintsDisplay", t, false);
            var hintsPanel = Go("Panel", hints.transform);
            var keys = HintKeys = Go("MovementKeys", hintsPanel.transform, false);
            // Arrows are built in the order Up, Down, Left, Right, which the indexes below rely
            // on.
            var arrows = new[] { "Up", "Down", "Left", "Right" }.Select(name => Sprite(name, keys.transform, false).gameObject).ToArray();
            Add<UiSpriteLabel>(Go("Label", hintsPanel.transform));
            HintsDisplay = Add<HintsDisplay>(hints, "_movementKeys", keys, "_up", arrows[0], "_down", arrows[1], "_left", arrows[2], "_right", arrows[3],
                "_yHidden", 1.5f, "_yVisible", -0.6f);
            var unlockRoot = Go("HintsUnlockAnimation", t);
            var scroll = Go("Scroll", unlockRoot.transform, false);
            // The scroll starts inactive, and its unlock clip fires AnimationFinished at its end,
            // 1.5 s.
            Animator(scroll, "unlock", 1.5f, ("AnimationFinished", 1.5f));
            var stars = Go("CollectedStarsDisplay", t);
            // The star is placed under the UI root, not under the stars display.
            var star = Go("CollectedStar", t);
            var body = Go("Body", star.transform);
            Sprite("Front", body.transform);
            var shine = Go("Shine", star.transform);
            Sprite("Ray0", shine.transform);
            Sprite("Ray1", shine.transform);
            // Both star effects are built to play when their objects are enabled.
            Add<CollectedStar>(star, "_body", body.transform, "_specular", Sprite("Specular", star.transform).transform, "_shineRoot", shine.transform,
                "_appearDuration", 0.5f, "_collectDelay", 0.5f, "_startDelay", 0.3f, "_shineRotationSpeed", 1f, "_shineScaleSpeed", 1f,
                "_frontColor", Color.yellow, "_sideColor", new Color(0.8f, 0.6f, 0f, 1f),
                "_speedSparkleParticleEffect", Effect<SpeedSparkleParticleEffect>(Go("Sparkles", star.transform, false), true),
                "_collectEffect", Effect<CherryCollectEffect>(Go("Collect", star.transform, false), true),
                "_appearSoundEffect", _prefabs.Sfx("StarAppear"), "_collectSoundEffect", _prefabs.Sfx("StarCollect"));
            var notification = Go("AchievementUnlockedNotification", t);
            var badge = Go("Badge", notification.transform, false);
            // The badge clip fires ShowSparkles at 0.5 s and Done at its end, 2.5 s.
            Animator(badge, "show", 2.5f, ("ShowSparkles", 0.5f), ("Done", 2.5f));
            Add<AchievementUnlockNotificationBadge>(badge, "_particles", Effect<SparkleParticles>(Go("Sparkles", badge.transform, false), true), "_soundEffect", _prefabs.Sfx("Achievement"));
            Add<AchievementUnlockedNotification>(notification, "_badge", badge.GetComponent<Animator>(), "_delay", 1f);
            // The snapshot template is a 16 by 12 texture with its pivot at the bottom left
            // corner.
            Add<SnapshotsRenderer>(Go("SnapshotsRenderer", t), "_singleSnapshotTemplate", Named(UnityEngine.Sprite.Create(new Texture2D(16, 12), new Rect(0, 0, 16, 12), Vector2.zero), "Snapshot"));
            Add<UiManager>(root, "_customMouseCursor", Add<CustomMouseCursor>(Go("MouseCursor", t)), "_inGameRightPanel", panel.GetComponent<PanelVisibilityBehaviour>(),
                "_snapshotsDisplay", snapshots.GetComponent<SnapshotsDisplay>(), "_hintsDisplay", HintsDisplay, "_hintsUnlockAnimationRoot", unlockRoot.transform,
                "_scrollAnimationHandler", Add<ScrollAnimationHandler>(scroll), "_mainMenuDisplay", MainMenuDisplay, "_tutorials", Tutorials,
                "_collectedStarsDisplay", Add<CollectedStarsDisplay>(stars, "_yOffScreen", 1.5f, "_hideDelay", 1f, "_labelChangedEffect", Go("Bump", stars.transform, false),
                    "_puzzlesSolvedCountLabel", Add<UintSpriteLabel>(Go("Count", stars.transform), "_digits", _digits), "_soundEffect", _prefabs.Sfx("Counter")));
        }

        /// <summary>
        /// A sprite button of the world: clicked with the mouse over its collider.
        /// </summary>
        private static GameObject WorldButton(string name, Transform parent, Vector3 position, UnityAction onClick)
        {
            var go = Go(name, parent, position);
            // The click area is a 0.8 by 0.8 box around the button's position.
            Add<BoxCollider2D>(go).size = new Vector2(0.8f, 0.8f);
            Add<CustomButton>(go).OnClick.AddListener(onClick);
            return go;
        }

        private static T Card<T>(string name) where T : Component
        {
            // A prefab card with the blank sprite, a Picture child and a 0.3 s duration.
            var card = Prefab(name);
            Add<SpriteRenderer>(card).sprite = BlankSprite;
            Sprite("Picture", card.transform);
            return Add<T>(card, "_duration", 0.3f);
        }

        /// <summary>
        /// The Animator and the state it plays when enabled, with the clip events the game waits for.
        /// </summary>
        private static Animator Animator(GameObject go, string state, float length, params (string Function, float Time)[] events)
        {
            var animator = Add<Animator>(go);
            // One clip for the given state, and each event becomes a triple with a null argument.
            EngineLoop.AddAnimatorClip(animator, state, length, false, events.Select(e => (e.Function, e.Time, (object)null)).ToArray());
            return animator;
        }

        #endregion

        #region Main Menu

        /// <summary>
        /// The main menu; returns its first selected row (Back).
        /// </summary>
        private GameObject BuildMainMenu(GameObject root, Transform ui)
        {
            var display = Go("MainMenu", ui);
            // The menu button starts inactive and is kept in MenuButton.
            var button = MenuButton = Go("MenuButton", display.transform, new Vector3(-0.7f, -0.7f, 0f), false);
            Add<BoxCollider2D>(button).size = new Vector2(0.8f, 0.8f);
            var mainMenuButton = Add<MainMenuButton>(button);
            var blend = MenuBlend = Go("MainMenuBlend", display.transform, false);
            // The fields of MainMenuUi are set further down, once its rows and containers exist.
            MainMenuUi = Add<MainMenuUi>(root);
            MainMenuDisplay = Add<MainMenuDisplay>(display, "_mainMenuButton", mainMenuButton, "_mainMenuUi", MainMenuUi, "_mainMenuBlend",
                Add<MainMenuBlend>(blend, "_stars", Enumerable.Range(0, 3).Select(i => Sprite("Star" + i, blend.transform)), "_angle", 90f, "_scale", 12f,
                    "_starScaleDuration", 0.25f, "_starScaleDelay", 0.05f, "_soundEffect", _prefabs.Sfx("MenuBlend")));
            mainMenuButton.OnClick.AddListener(MainMenuDisplay.ToggleState);
            var main = Go("Main", root.transform);
            // Back is the first row, closes the menu by toggling it, and is returned as the first
            // selected row.
            var back = MenuItem("Back", main, MainMenuDisplay.ToggleState);
            var credits = MenuItem("Credits", main, MainMenuUi.SwitchToCredits);
            // This row gets no click listener; the toggle behaviour added to it handles the row.
            var movement = MenuItem("BackgroundMovement", main, null);
            Add<Image>(movement);
            Add<BackgroundMovementToggleButton>(movement, "_on", BlankSprite, "_off", BlankSpriteCopy(), "_soundEffect", _prefabs.Sfx("Click"));
            var delete = MenuRow<MultiStepConfirmationButton>("DeleteProgress", main);
            // The confirmed event calls DeleteProgress on Frame.Player after the 3 s confirmation.
            Set(delete, "_confirmationDuration", 3f, "_idleState", Go("Idle", delete.transform), "_firstHalfOfProgress", Go("FirstHalf", delete.transform, false),
                "_secondHalfOfProgress", Go("SecondHalf", delete.transform, false), "_progressbar", Add<Image>("Progress", delete.transform), "_soundEffect", _prefabs.Sfx("Charge"),
                "_confirmed", Event(() => Frame.Player.DeleteProgress()));
            MenuItem("Quit", main, () => GlobalController.QuitTheGame());
            var website = MenuItem("Website", main, null);
            // The listener is the OpenUrl method of the component that is added inside the same
            // expression.
            website.GetComponent<Button>().onClick.AddListener(Add<OpenInBrowserButton>(website, "_url", "https://puzzle-game.example/").OpenUrl);
            var resolution = MenuRow<TMP_Dropdown>("Resolution", main);
            // Options are shown as "widthxheight", the current screen size picks the selected
            // index, and a change passes the new index to SetResolution.
            resolution.options = VideoSettings.Resolutions.Select(r => new TMP_Dropdown.OptionData($"{r.width}x{r.height}")).ToList();
            resolution.value = VideoSettings.FindIndex(Screen.width, Screen.height);
            resolution.onValueChanged.AddListener(VideoSettings.SetResolution);
            Add<DropDownSoundEffectsHandler>(resolution.gameObject, "_click", _prefabs.Sfx("Click"), "_select", _prefabs.Sfx("Select"));
            foreach (var volume in new[] { "MusicVolume", "SoundsVolume" })
            {
                // Slider and mixer parameter share the range -80 to 0, so slider values go to the
                // parameter unchanged.
                var slider = MenuRow<Slider>(volume, main, "_minValue", -80f, "_maxValue", 0f);
                Add<PointerEventHandle>(slider.gameObject);
                var parameter = Add<SerializedAudioMixerParameter>(slider.gameObject, "_mixer", _mixer, "_parameterName", volume, "_minValue", -80f, "_maxValue", 0f);
                // The slider starts at the parameter's current value, and every change is written
                // back to it.
                slider.value = parameter.Value;
                slider.onValueChanged.AddListener(value => parameter.Value = value);
            }
            var badges = Go("Achievements", main.transform, new Vector3(5f, 0f, 0f));
            // One badge for each value of the AchievementValue enum, locked state shown and
            // unlocked state hidden.
            foreach (AchievementsHandler.AchievementValue value in Enum.GetValues(typeof(AchievementsHandler.AchievementValue)))
            {
                var badge = Go(value.ToString(), badges.transform);
                Add<Image>(badge);
                Add<AchievementBadge>(badge, "_value", value, "_lockedState", Go("Locked", badge.transform), "_unlockedState", Go("Unlocked", badge.transform, false),
                    "_ringLockedColor", Color.gray, "_ringUnlockedColor", Color.yellow);
            }
            // The credits column starts hidden; its close row goes back to the main column.
            var creditsContainer = CreditsContainer = Go("CreditsContainer", root.transform, false);
            var close = MenuItem("CloseCredits", creditsContainer, MainMenuUi.SwitchToMain);
            var cursor = Go("UiCursor", root.transform);
            Set(MainMenuUi, "_mainContainer", main, "_backToMapButton", back, "_creditsButton", credits, "_creditsContainer", creditsContainer, "_closeCreditsButton", close,
                "_uiCursor", Add<UiCursor>(cursor, "_top", Add<RectTransform>(Go("Top", cursor.transform)), "_bottom", Add<RectTransform>(Go("Bottom", cursor.transform)),
                    "_soundEffect", _prefabs.Sfx("Select")));
            // Puzzles with an area, other than the final and bonus ones, are grouped by area in
            // order of first appearance.
            Add<AchievementsHandler>(Root("AchievementsHandler"), "_achievementBadgesContainer", badges, "_areaAchievement", _puzzles.Puzzles
                .Where(p => p.Area != null && p.Id != _puzzles.Map.Final && !_puzzles.Map.Bonus.Contains(p.Id)).GroupBy(p => p.Area)
                .Select((area, i) => New(Nested(typeof(AchievementsHandler), "AreaAchievement"), "Name", area.Key, "RequiredPuzzleIds", area.Select(p => p.Id).ToArray(),
                    "AchievementValue", (AchievementsHandler.AchievementValue)(1u << i))));
            return back;
        }

        private static UnityEvent Event(UnityAction action)
        {
            var unityEvent = new UnityEvent();
            unityEvent.AddListener(action);
            return unityEvent;
        }

        /// <summary>
        /// The next row of a menu column (automatic navigation goes by position).
        /// </summary>
        private static Vector3 Row(GameObject column) => new Vector3(0f, 2f - column.transform.childCount, 0f);

        private GameObject MenuItem(string name, GameObject parent, UnityAction onClick)
        {
            var button = MenuRow<Button>(name, parent);
            // With a null action the button is created with no listener.
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            return button.gameObject;
        }

        /// <summary>
        /// The next row of a menu column: a selectable the UI cursor can point at.
        /// </summary>
        private static T MenuRow<T>(string name, GameObject parent, params object[] fields) where T : Selectable
        {
            // The row's position is taken before it is created, so the count does not include the
            // row itself.
            var go = Go(name, parent.transform, Row(parent));
            // Every row gets a UI cursor target of 3 by 0.6, and the extra field pairs go to the
            // selectable.
            Add<UiCursorTarget>(go, "_size", new Vector2(3f, 0.6f));
            return Add<T>(go, fields);
        }

        #endregion
    }
}
