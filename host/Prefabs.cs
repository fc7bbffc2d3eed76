/*
 * Creates the prefab objects and shared assets gameplay needs: one tile and one duplicate per
 * colour, the obstacles, the cell effects and a sleep indicator. Every piece is built through
 * Loader, so each prefab sits under the inactive holder and gets its fields as name and value
 * pairs. Rig adds blank child objects for any serialized art reference still empty. Handles adds
 * four side anchors to each obstacle and tile. The sound effects are cached by name, so Sfx gives
 * one asset per name to every caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem.PuzzleTiles;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using UnityEngine;
using static Host.Loader;

namespace Host
{
    /// <summary>
    /// The game's prefabs and shared assets, as the project's asset folders hold them: tiles by colour with their
    /// duplicates, the obstacles and cell properties, each with its model; the sound effects by name.
    /// </summary>
    internal sealed class Prefabs
    {
        /// <summary>
        /// Side field names paired with half-unit offsets from the cell centre. StickyBlock and
        /// Handles both use them, and the names match fields on the components they set.
        /// </summary>
        private static readonly (string Name, Vector3 Position)[] Sides =
        {
            ("_up", new Vector3(0f, 0.5f, 0f)), ("_down", new Vector3(0f, -0.5f, 0f)), ("_left", new Vector3(-0.5f, 0f, 0f)), ("_right", new Vector3(0.5f, 0f, 0f)),
        };

        /// <summary>
        /// The letter is the key in Tiles and Duplicates. The id goes into each tile's _id field,
        /// and the tag is used both as the Unity tag and in the prefab name. White is the blank
        /// colour.
        /// </summary>
        public static readonly (char Letter, long Id, string Tag, Color Color)[] Colours =
        {
            ('y', 1, "yellow", new Color(1f, 0.85f, 0.2f, 1f)),
            ('b', 2, "blue", new Color(0.3f, 0.55f, 1f, 1f)),
            ('r', 3, "red", new Color(1f, 0.35f, 0.35f, 1f)),
            ('w', 4, "white", Color.white),
        };

        public readonly Dictionary<char, PuzzleTile> Tiles = new Dictionary<char, PuzzleTile>();
        public readonly Dictionary<char, SpawnablePuzzleTile> Duplicates = new Dictionary<char, SpawnablePuzzleTile>();
        /// <summary>
        /// Filled only through Sfx.
        /// </summary>
        public readonly Dictionary<string, SoundEffect> SoundEffects = new Dictionary<string, SoundEffect>();
        public readonly DecoGrassTileSetup DecoSetup;
        public readonly IceBlockModelSetup IceSetup;
        public readonly GameObject Cherry, Seed, Sticky, Ice, Lava, Gravity, Trigger, Goal, Jar, SleepIndicator;

        public Prefabs()
        {
            // One setup asset of each kind, shared by every model that takes one.
            DecoSetup = Asset<DecoGrassTileSetup>("DecoGrassTileSetup");
            IceSetup = Asset<IceBlockModelSetup>("IceBlockModelSetup");
            // Each colour gets two prefabs: a PuzzleTile and a SpawnablePuzzleTile.
            foreach (var colour in Colours)
            {
                Tiles[colour.Letter] = Tile<PuzzleTile>(colour);
                Duplicates[colour.Letter] = Tile<SpawnablePuzzleTile>(colour);
            }
            // Colours[2] is the red entry.
            Cherry = Obstacle<Cherry>("Cherry", "_mainColor", Colours[2].Color);
            Clusterable(Cherry);
            Seed = Obstacle<BabySeed>("BabySeed", "_combinedSoundEffect", Sfx("SeedCombined"));
            Clusterable(Seed);
            Sticky = StickyBlock();
            Ice = Obstacle<IceBlock>("IceBlock");
            // The model is built on an Ice child, and Rig fills any art fields still unset after
            // the given fields.
            Rig(Add<IceBlockModel>("Model", Ice.transform, "_decoGrassTileSetup", DecoSetup, "_blockModelSetup", IceSetup, "_shakeSoundEffect", Sfx("IceShake")));
            Jar = Obstacle<Jar>("Jar");
            // Lava, Gravity, Trigger and Goal are built with Prefab rather than Obstacle, so they
            // get no MoveToCellAction and no handles.
            Lava = Prefab("Lava");
            Add<LavaTile>(Lava);
            Rig(Add<DecoLavaTile>("Model", Lava.transform));
            Gravity = Prefab("Gravity");
            Add<GravityEffect>(Gravity);
            Trigger = Prefab("Trigger");
            Add<CellEventTrigger>(Trigger, "_onEnter", true, "_onExit", true);
            Goal = Prefab("Goal");
            Add<Goal>(Goal);
            SleepIndicator = Prefab("SleepIndicator");
            // Both particle objects start inactive. _particles receives the GameObject array, and
            // Convert turns it into the particle component array by calling GetComponent on each.
            var zs = new[] { Go("Z0", SleepIndicator.transform, false), Go("Z1", SleepIndicator.transform, false) };
            Array.ForEach(zs, z => Add<SleepIndicatorParticle>(z, "_duration", 1.5f, "_area", new Vector2(0.3f, 0.6f)));
            Add<SleepIndicatorParticleManager>(SleepIndicator, "_particles", zs, "_spawnDelay", 0.7f, "_spawnPosition", SleepIndicator.transform);
        }

        /// <summary>
        /// A named sound effect with one blank clip (the same asset for the same name).
        /// </summary>
        public SoundEffect Sfx(string name)
        {
            if (!SoundEffects.TryGetValue(name, out var soundEffect))
            {
                // Each clip is 0.5 seconds of silence, 22050 samples.
                SoundEffects[name] = soundEffect = Asset<SoundEffect>(name, "_audioClips", new[] { Clip(name, 0.5f) });
            }
            return soundEffect;
        }

        /// <summary>
        /// Gives the model's missing art (child transforms, sprites and objects) a blank placeholder.
        /// </summary>
        public static T Rig<T>(T component) where T : Component
        {
            // The walk goes from the runtime type up to MonoBehaviour, reading only the private
            // fields each class declares itself.
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields without SerializeField, and fields already holding a live Unity
                    // object, are left alone; Unity's comparison counts a destroyed object as
                    // null.
                    if (!field.IsDefined(typeof(SerializeField), false) || field.GetValue(component) is UnityEngine.Object value && value != null)
                    {
                        continue;
                    }
                    // The child is named after the field without its underscore; for example, a
                    // field named _up gets a child named up.
                    var name = field.Name.TrimStart('_');
                    if (field.FieldType == typeof(Transform))
                    {
                        // Only Transform, SpriteRenderer and GameObject fields get a placeholder;
                        // other field types are left null.
                        field.SetValue(component, Go(name, component.transform).transform);
                    }
                    else if (field.FieldType == typeof(SpriteRenderer))
                    {
                        field.SetValue(component, Sprite(name, component.transform));
                    }
                    else if (field.FieldType == typeof(GameObject))
                    {
                        // A GameObject field gets the GameObject of a blank sprite, so it shows
                        // something.
                        field.SetValue(component, Sprite(name, component.transform).gameObject);
                    }
                }
            }
            return component;
        }

        /// <summary>
        /// Adds the gameplay component with the given fields, then movement, then the four handles.
        /// </summary>
        private GameObject Obstacle<T>(string name, params object[] fields) where T : GameplayObject
        {
            var go = Prefab(name);
            Add<T>(go, fields);
            Add<MoveToCellAction>(go);
            Handles(go);
            return go;
        }

        private T Tile<T>((char Letter, long Id, string Tag, Color Color) colour) where T : PuzzleTile
        {
            // The name combines the kind with the tag, for example "Tile yellow" or "Duplicate
            // yellow".
            var go = Prefab((typeof(T) == typeof(PuzzleTile) ? "Tile " : "Duplicate ") + colour.Tag);
            go.tag = colour.Tag;
            // White is blank: _isBlank is true and _isCombinable false. Every other colour has the
            // reverse.
            var blank = colour.Letter == 'w';
            var tile = Add<T>(go, "_id", colour.Id, "_isBlank", blank, "_isCombinable", !blank, "_mainColor", colour.Color,
                "_combinedSoundEffect", Sfx("Combined"), "_combineFailedSoundEffect", Sfx("CombineFailed"));
            Add<MoveToCellAction>(go);
            Rig(Add<PuzzleTileModel>("Model", go.transform, "_setup", DecoSetup));
            var character = Go("Character", go.transform);
            var eye = Rig(Add<Eye>("Eye", character.transform));
            // AnimatedState is looked up by name as a nested type; three fresh instances fill
            // _states.
            var state = Loader.Nested(typeof(CharacterModel), "AnimatedState");
            // _eye is given an Eye component directly, so Convert passes it unchanged.
            Rig(Add<CharacterModel>(character, "_eye", eye, "_states", new[] { New(state), New(state), New(state) }));
            Handles(go);
            return tile;
        }

        private GameObject StickyBlock()
        {
            var go = Obstacle<StickyBlock>("StickyBlock");
            var model = Rig(Add<StickyBlockModel>("Model", go.transform, "_setup", DecoSetup, "_laughingSoundEffect", Sfx("Laugh"), "_dropStartToEndMoveDuration", 1f));
            Clusterable(go);
            // The list starts with the sound effect pair. Each loop pass then appends a field name
            // and its contacts model, and the whole list becomes the manager's field pairs.
            var contacts = new List<object> { "_soundEffect", Sfx("StickyContact") };
            foreach (var name in new[] { "_default", "_cherry", "_yellowBaby", "_blueBaby", "_redBaby" })
            {
                // The child is named without the underscore, for example "cherry".
                var contactsModel = Add<StickyBlockContactsModel>(name.TrimStart('_'), model.transform);
                foreach (var side in Sides)
                {
                    // Each side gets an inactive blank sprite at its half-unit offset.
                    var target = Sprite(side.Name.TrimStart('_'), contactsModel.transform, false);
                    target.transform.localPosition = side.Position;
                    // Each side field gets its own Contact, whose _target is that side's sprite.
                    Set(contactsModel, side.Name, New(typeof(StickyBlockContactsModel.Contact), "_target", target));
                }
                contacts.Add(name);
                contacts.Add(contactsModel);
            }
            // The manager goes on the model's GameObject rather than on the block's root.
            Add<StickyBlockContactsModelManager>(model.gameObject, contacts.ToArray());
            return go;
        }

        /// <summary>
        /// The model that shows whether the block is in a cluster (grabbed) or not.
        /// </summary>
        private static void Clusterable(GameObject go) => Add<ClusterableModel>(go, "_grabbed", Go("Grabbed", go.transform, false), "_normal", Go("Normal", go.transform));

        /// <summary>
        /// The anchors a sticky block's strands reach for, on the four sides.
        /// </summary>
        private static void Handles(GameObject go)
        {
            var handles = Go("Handles", go.transform);
            var fields = new List<object>();
            foreach (var side in Sides)
            {
                fields.Add(side.Name);
                // The localPosition overload puts each anchor at its side's half-unit offset under
                // the Handles child.
                fields.Add(Go(side.Name.TrimStart('_'), handles.transform, side.Position).transform);
            }
            // The pairs read "_up" followed by its transform, and so on for each side.
            Add<StickyBlockContactHandles>(handles, fields.ToArray());
        }
    }
}
