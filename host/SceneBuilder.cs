/*
 * Creates the game's assets and its main scene in code for the Unity player. RegisterAssets must
 * run before BuildMainScene: it sets _collection, which BuildMap later passes to the PuzzleMap. It
 * also registers each puzzle's prefab, the settings resources and the tutorials scene builder.
 * BuildMainScene creates every root under an active holder and links components through the public
 * fields, which later steps and ScreenPrinter read. The order of its steps matters because some
 * steps read fields that earlier ones set: Tutorials before the map and the global controller, and
 * Frame before CameraDirector. At the end the roots are detached from the holder and the holder is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Localization;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Pool;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using static Host.Loader;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The Unity player's part: registers the assets, builds the main scene as its Unity scene holds it, and gives the
    /// tutorials scene its builder.
    /// </summary>
    internal sealed partial class SceneBuilder
    {
        /// <summary>
        /// Supplies the puzzle list and the map, whose data drives the puzzle assets, map nodes,
        /// hint lists and music areas.
        /// </summary>
        private readonly PuzzleLoader _puzzles;
        private readonly Prefabs _prefabs;
        private GameObject _loading;
        private PuzzleCollection _collection;
        /// <summary>
        /// One digit collection shared by every UintSpriteLabel built here: the two counters and
        /// the label of each map spot.
        /// </summary>
        private readonly SpriteDigitsCollection _digits;
        /// <summary>
        /// One mixer shared by every group that MixerGroup creates, so the Sounds and Music groups
        /// belong to the same mixer.
        /// </summary>
        private readonly AudioMixer _mixer = new AudioMixer { name = "Mixer" };

        /// <summary>
        /// These public fields are null until BuildMainScene assigns them; later build steps and
        /// ScreenPrinter read them.
        /// </summary>
        public GameplayFrame Frame;
        public GlobalController GlobalController;
        public MainMenuDisplay MainMenuDisplay;
        public MainMenuUi MainMenuUi;
        public HintsDisplay HintsDisplay;
        public Tutorials Tutorials;
        public GameObject CreditsContent;
        public GameObject RightPanel;
        public GameObject WellDone;
        public GameObject MenuBlend;
        public GameObject MenuButton;
        public GameObject CreditsContainer;
        public GameObject HintKeys;
        public UintSpriteLabel FpsLabel;
        public UintSpriteLabel LateUpdatesLabel;

        public SceneBuilder(PuzzleLoader puzzles)
        {
            _puzzles = puzzles;
            _prefabs = new Prefabs();
            // Fields _0 to _9 each get a fresh blank sprite named by its digit, so digit 3 gives
            // the pair "_3" and a sprite named "3"; SelectMany flattens the ten pairs into one
            // argument array.
            _digits = Asset<SpriteDigitsCollection>("Digits", Enumerable.Range(0, 10).SelectMany(i => new object[] { "_" + i, Named(BlankSpriteCopy(), i.ToString()) }).ToArray());
        }

        public MapData Map => _puzzles.Map;

        #region Assets

        /// <summary>
        /// Must be called before BuildMainScene, because BuildMap reads _collection, which is set
        /// here.
        /// </summary>
        public void RegisterAssets()
        {
            var setup = Asset<PuzzlesSetup>("PuzzlesSetup", "_cellWidth", 1f, "_cellHeight", 1f);
            // Each path uses PuzzleLoader.AssetPath, the same key under which the loop below
            // registers that puzzle's prefab.
            _collection = Asset<PuzzleCollection>("PuzzleCollection", "_path", "Puzzles",
                "_puzzlePaths", _puzzles.Puzzles.Select(p => (object)new PuzzleCollection.PuzzlePath { Id = p.Id, Name = p.Name, AssetPath = PuzzleLoader.AssetPath(p) }));
            EngineLoop.RegisterResource("Settings/GameSettings", Asset<GameSettings>("GameSettings", "_puzzleCollection", _collection, "_puzzlesSetup", setup,
                "_windStrength", new WindStrength { Mobile = 0.5f, Desktop = 1f }));
            var entry = Nested(typeof(PuzzleTileIdToColorFlagMap), "Entry");
            // Only the first three colours get an entry, one bit each: indices 0, 1 and 2 give
            // flags 1, 2 and 4.
            EngineLoop.RegisterResource("Settings/PuzzleTileIdToColorFlagMap", Asset<PuzzleTileIdToColorFlagMap>("PuzzleTileIdToColorFlagMap",
                "_entries", Prefabs.Colours.Take(3).Select((c, i) => New(entry, "PuzzleTileId", c.Id, "Flag", (byte)(1 << i)))));
            foreach (var puzzle in _puzzles.Puzzles)
            {
                // Puzzles of the same area share one background setup through Background's cache.
                EngineLoop.RegisterAddressable(PuzzleLoader.AssetPath(puzzle), _puzzles.BuildPrefab(puzzle, _prefabs, Background(puzzle.Area)));
            }
            // The tutorials scene is not built here; only its builder is registered under the
            // Tutorials scene index.
            EngineLoop.RegisterScene((int)GameScenes.Tutorials, BuildTutorialsScene);
        }

        /// <summary>
        /// Cache keyed by area name, so each area gets exactly one BackgroundPatternSetup.
        /// </summary>
        private readonly Dictionary<string, BackgroundPatternSetup> _backgrounds = new Dictionary<string, BackgroundPatternSetup>();

        private BackgroundPatternSetup Background(string area)
        {
            // A null area counts as "Map", the same key that BuildSound and BuildMap use when
            // grouping puzzles without an area, and the one BuildBackground asks for.
            area ??= "Map";
            if (!_backgrounds.TryGetValue(area, out var setup))
            {
                // A blank 8 by 8 texture serves as the pattern.
                _backgrounds[area] = setup = Asset<BackgroundPatternSetup>("Background " + area, "_pattern", new Texture2D(8, 8));
            }
            return setup;
        }

        #endregion

        #region Main Scene

        public void BuildMainScene()
        {
            EngineLoop.SetMainScene((int)GameScenes.Game);
            // The holder must exist before the first Root call, because every root is parented
            // under it.
            _loading = Go("Loading");
            var camera = Root("Main Camera");
            camera.tag = "MainCamera";
            // With the camera at z = -10, content at z = 0 lies in front of it; an orthographic
            // size of 5 gives a view 10 units high.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Add<Camera>(camera).orthographicSize = 5f;
            var eventSystem = Add<EventSystem>(Root("EventSystem"));
            // Steam first (as its script execution order would): GeneralSetup's LocalizedSpriteTable.Init asks it for the language.
            Add<SteamHandler>(Root("SteamHandler"));
            Add<GeneralSetup>(Root("GeneralSetup"), "_localizedSpriteTable", Asset<LocalizedSpriteTable>("LocalizedSpriteTable",
                "_sprites", new[] { "sch", "tch", "en", "fr", "de", "jp", "kr", "br", "ru", "sp", "tr" }.Select(code => Named(BlankSpriteCopy(), "logo_" + code))));
            // One named pool that holds 4 sleep indicators.
            Add<PoolManager>(Root("PoolManager"), "_pools", new[] { New(Nested(typeof(PoolManager), "NamedPoolSetup"), "Name", "SleepIndicator", "Prefab", _prefabs.SleepIndicator, "Count", 4) });
            BuildSound();
            BuildBackground();
            var frame = Root("GameplayFrame");
            var ui = Root("UI");
            var mainMenuUi = Root("MainMenuUi", false);
            // The two tutorial puzzles are the map's start and the second node, so the map needs
            // at least two nodes here.
            Tutorials = Add<Tutorials>(Root("Tutorials"), "_puzzle1Id", _puzzles.Map.Start, "_puzzle2Id", _puzzles.Map.Nodes[1].Id, "_mapTutorialDelay", 1f);
            // The object that BuildMainMenu returns becomes the event system's first selection.
            eventSystem.firstSelectedGameObject = BuildMainMenu(mainMenuUi, ui.transform);
            // Must come before the CameraDirector line, which reads Frame.PuzzleMap.
            BuildGameplayFrame(frame);
            BuildGlobalController(camera.transform);
            Add<CameraDirector>(camera, "_minOrthographicSize", 4, "_puzzleMap", Frame.PuzzleMap, "_movementSpeed", 8f);
            BuildUi(ui);
            BuildEffects();
            // Only puzzles with at least one hint get a hints list.
            Add<HintsManager>(Root("HintsManager"), "_hintsDisplay", HintsDisplay, "_hintsLists", _puzzles.Puzzles.Where(p => p.Hints.Count > 0).Select(HintsList));
            var credits = Root("Credits");
            CreditsContent = Go("Content", credits.transform, false);
            Add<Credits>(credits, "_content", CreditsContent.transform, "_duration", 6f);
            BuildLoadingScreen();
            Add<DataUploader>(Root("DataUploader"));
            FpsLabel = Counter<FpsCounter>();
            LateUpdatesLabel = Counter<LateUpdateCounter>();
            FillPrefabs();
            FillTree(_loading);
            _loading.SetActive(true);
            // ToArray copies the children first, because SetParent removes each one from the
            // transform being enumerated; passing true keeps each root's world position.
            foreach (var root in _loading.transform.Cast<Transform>().ToArray())
            {
                root.SetParent(null, true);
            }
            // Unity's Destroy takes effect at the end of the frame, and by then the holder has no
            // children left.
            Object.Destroy(_loading);
        }

        /// <summary>
        /// A root of the scene: built under a holder that is activated at once, so that, as in Unity, every scene
        /// object can be found from any Awake.
        /// </summary>
        private GameObject Root(string name, bool active = true) => Go(name, _loading.transform, active);

        /// <summary>
        /// A counter on its own object, with the label it requires.
        /// </summary>
        private UintSpriteLabel Counter<T>() where T : MonoBehaviour
        {
            // The object is named after the counter type, for example FpsCounter.
            var go = Root(typeof(T).Name);
            var label = Add<UintSpriteLabel>(go, "_digits", _digits);
            Add<T>(go);
            return label;
        }

        /// <summary>
        /// A group of the mixer, whose volume the mixer's exposed parameter NAME + "Volume" sets.
        /// </summary>
        private AudioMixerGroup MixerGroup(string name) => new AudioMixerGroup { name = name, audioMixer = _mixer };

        /// <summary>
        /// Sound effects and music go to separate mixer groups, Sounds and Music, both on the same
        /// mixer.
        /// </summary>
        private void BuildSound()
        {
            var go = Root("SoundManager");
            Add<AudioSource>(go).outputAudioMixerGroup = MixerGroup("Sounds");
            Add<AudioListener>(go).enabled = false;
            // One AreaTheme for each area, with puzzles without an area grouped under "Map". An
            // area X gets the music themes "X map" and "X puzzle", and lists the ids and names of
            // its puzzles.
            var areaThemes = _puzzles.Puzzles.GroupBy(p => p.Area ?? "Map").Select(area => Asset<AreaTheme>(area.Key,
                "_onTheMap", Theme(area.Key + " map"), "_inGame", Theme(area.Key + " puzzle"),
                "_relatedPuzzleIds", area.Select(p => (object)p.Id), "_relatedPuzzleNames", area.Select(p => (object)p.Name)));
            Add<SoundManager>(go, "_soundEffectsPlayer", Add<SoundEffectsPlayer>(go), "_musicThemePlayer", Add<MusicThemePlayer>(go, "_outputAudioMixerGroup", MixerGroup("Music")),
                "_areaThemes", areaThemes, "_soundEffects", new[] { "Click", "Combined", "CombineFailed", "Laugh", "Undo" }.Select(_prefabs.Sfx));
        }

        /// <summary>
        /// Three clips derived from the theme name: the name itself, then the name followed by "
        /// ambience" and by " wind".
        /// </summary>
        private MusicTheme Theme(string name) => Asset<MusicTheme>(name, "_mainThemeLoop", Clip(name, 60f), "_ambientLoop0", Clip(name + " ambience", 30f), "_ambientLoop1", Clip(name + " wind", 20f));

        private void BuildBackground()
        {
            var material = new Material(Shader.Find("Sprites/Default")) { name = "Background" };
            // Background(null) returns the shared "Map" setup that the map view uses.
            Add<BackgroundPatternManager>(Root("BackgroundPatternManager"), "_backgroundMaterial", material, "_mapBackgroundPattern", Background(null));
        }

        /// <summary>
        /// The frame's managers, one child each, in the order of its fields.
        /// </summary>
        private void BuildGameplayFrame(GameObject root)
        {
            var t = root.transform;
            var beat = Nested(typeof(BeatBasedActionManager), "BeatDefinition");
            var pair = Nested(typeof(SpawnableManager), "SpawnablePair");
            // Both beats last 0.2; the world beat's delay is 0.05, against 0 for the puzzle tiles.
            Frame = Add<GameplayFrame>(root,
                "_beatBasedActionManager", Add<BeatBasedActionManager>("BeatBasedActionManager", t,
                    "_puzzleTilesBeatDefinition", New(beat, "Delay", 0f, "Duration", 0.2f), "_worldBeatDefinition", New(beat, "Delay", 0.05f, "Duration", 0.2f)),
                "_clusterManager", Add<ClusterManager>("ClusterManager", t),
                "_gameRules", Add<GameRules>("GameRules", t),
                "_puzzleTilesController", Add<PuzzleTilesController>("PuzzleTilesController", t),
                "_player", Add<Player>("Player", t, "_deleteProgressSoundEffect", _prefabs.Sfx("DeleteProgress")),
                "_playerInput", Add<PlayerInput>("PlayerInput", t),
                "_puzzleManager", Add<PuzzleManager>("PuzzleManager", t),
                "_puzzleMap", BuildMap(t),
                "_snapshotManager", Add<SnapshotManager>("SnapshotManager", t, "_snapshotRestoredSoundEffect", _prefabs.Sfx("Undo"), "_snapshotStackSize", 16, "_snapshotStackLimit", 16),
                "_spawnableManager", Add<SpawnableManager>("SpawnableManager", t, "_cherry", _prefabs.Cherry, "_jar", _prefabs.Jar,
                    "_pairs", _prefabs.Tiles.Keys.Select(c => New(pair, "Original", _prefabs.Tiles[c], "Duplicate", _prefabs.Duplicates[c]))));
            // A child of the frame that no GameplayFrame field refers to.
            Add<GravityManager>("GravityManager", t);
        }

        /// <summary>
        /// Builds the spot, link and edge prefabs and then the PuzzleMap, which holds one node
        /// entry for each map node.
        /// </summary>
        private PuzzleMap BuildMap(Transform parent)
        {
            var map = _puzzles.Map;
            var go = Go("PuzzleMap", parent);
            var spot = Prefab("MapSpot");
            Add<BoxCollider2D>(spot).size = new Vector2(0.8f, 0.8f);
            var link = Prefab("DependencyLink");
            Add<PuzzleDependencyLink>(link, "_particle", Sprite("Dot", link.transform).gameObject, "_distanceBetweenDots", 0.3f);
            // Both groups are created inactive.
            var ready = Go("Ready", spot.transform, false);
            var finished = Go("Finished", spot.transform, false);
            // The flower collection covers only the first three colours, with two blank sprites
            // each.
            Add<MapSpot>(spot, "_ready", ready, "_finished", finished, "_readyInnerSpot", Sprite("Inner", ready.transform), "_readyOuterSpot", Sprite("Outer", ready.transform),
                "_readySpecialStar", Sprite("Star", ready.transform, false), "_labels", new[] { Add<UintSpriteLabel>("Label", ready.transform, "_digits", _digits) },
                "_flowers", new[] { Sprite("Flower0", finished.transform), Sprite("Flower1", finished.transform), Sprite("Flower2", finished.transform) },
                "_groupOneToAnimate", new[] { finished.transform }, "_animationSpeed", 2f, "_windStrength", 5f, "_dependencyLinkPrefab", link.GetComponent<PuzzleDependencyLink>(),
                "_appearDuration", 0.3f, "_flowerCollection", Asset<FlowerCollection>("Flowers", "_entries",
                    Prefabs.Colours.Take(3).Select(c => new FlowerCollection.Entry { PuzzleTileId = c.Id, Flowers = new[] { BlankSprite, BlankSprite } })),
                "_unlockedSoundEffect", _prefabs.Sfx("SpotUnlocked"), "_finishedSoundEffect", _prefabs.Sfx("SpotFinished"));
            var edge = Prefab("MapEdge");
            Add<MapEdge>(edge, "_dot", Sprite("Dot", edge.transform).gameObject, "_distanceBetweenDots", 0.4f, "_soundEffect", _prefabs.Sfx("Dot"));
            var model = Go("Model", go.transform);
            // Bonus puzzles are left out of the areas, and the final puzzle's id is removed from
            // its area's list; the final area has its own sprite below.
            var areas = _puzzles.Puzzles.Where(p => !map.Bonus.Contains(p.Id)).GroupBy(p => p.Area ?? "Map").Select(area => new PuzzleMapModel.Area
            {
                PuzzleIds = area.Select(p => p.Id).Where(id => id != map.Final).ToArray(),
                Root = Sprite(area.Key, model.transform, false).gameObject,
            });
            var marker = Go("SelectionMarker", go.transform);
            var node = Nested(typeof(PuzzleMap), "MapNode");
            // Turns puzzle ids into node positions through map.IndexOf, so each node refers to its
            // neighbours by index.
            int[] Indices(List<long> ids) => ids.Select(map.IndexOf).ToArray();
            // The bounding box of the nodes, grown by 2 on every side: nodes spanning x 0 to 10
            // and y -3 to 5 give Rect(-2, -5, 14, 12). Min and Max need at least one node.
            float minX = map.Nodes.Min(n => n.X) - 2f, maxX = map.Nodes.Max(n => n.X) + 2f, minY = map.Nodes.Min(n => n.Y) - 2f, maxY = map.Nodes.Max(n => n.Y) + 2f;
            return Add<PuzzleMap>(go, "_collection", _collection, "_mapSpotPrefab", spot.GetComponent<MapSpot>(), "_mapEdgePrefab", edge.GetComponent<MapEdge>(),
                "_puzzleMapModel", Add<PuzzleMapModel>(model, "_areas", areas, "_finalArea", Sprite("Final area", model.transform, false).gameObject),
                "_selectedSpotMarker", Add<SpotSelectionMarker>(marker, "_circle", Sprite("Circle", marker.transform), "_circleShadow", Sprite("Shadow", marker.transform),
                    "_onMoveSoundEffect", _prefabs.Sfx("MarkerMoved")),
                "_finalPuzzleId", map.Final, "_bonusPuzzleIds", map.Bonus, "_tutorials", Tutorials, "_mainMenuDisplay", MainMenuDisplay,
                "_startNodeIdx", map.IndexOf(map.Start), "_area", new Rect(minX, minY, maxX - minX, maxY - minY),
                "_nodes", map.Nodes.Select(n => New(node, "PuzzleId", n.Id, "Order", n.Order, "Position", new Vector2(n.X, n.Y),
                    "RequiredPuzzleIndices", Indices(n.Required), "NextPuzzleIndices", Indices(n.Next), "DependencyPuzzleIndices", Indices(n.Dependency))));
        }

        private void BuildGlobalController(Transform camera)
        {
            // Each blend is a cloud pair parented to the camera so that it moves with the view; it
            // is created inactive.
            SceneBlend Blend(string name)
            {
                var go = Go(name, camera, false);
                // Each blend sweeps x from -20 to 20 with a duration of 0.5 and a speed of 90, and
                // has a sound delay of 0.1.
                return Add<SceneBlend>(go, "_duration", 0.5f, "_xStart", -20f, "_xEnd", 20f, "_speed", 90f, "_sprites", new[] { Sprite("Cloud0", go.transform), Sprite("Cloud1", go.transform) },
                    "_soundEffect", _prefabs.Sfx("Blend"), "_soundEffectDelay", 0.1f);
            }

            var blendIn = Blend("BlendIn");
            var blendOut = Blend("BlendOut");
            // Reads MainMenuDisplay and Tutorials, so both must be set before this runs.
            GlobalController = Add<GlobalController>(Root("GlobalController"), "_startWithFirstPuzzleWhenNotFinished", true, "_gatherGameStatistics", true,
                "_blendIn", blendIn, "_blendOut", blendOut, "_mainMenuDisplay", MainMenuDisplay, "_tutorials", Tutorials,
                "_puzzleResetSoundEffect", _prefabs.Sfx("Reset"), "_openingUnlockedHint", _prefabs.Sfx("Hint"), "_clickSoundEffect", _prefabs.Sfx("Click"));
        }

        #endregion
    }
}
