/*
 * Builds scene parts of the builder: the effects collection, the loading screen, the tutorials
 * mentor and its speech bubble, and the hint assets of a puzzle. Most private fields are filled by
 * name through the Add, Set and Go helpers, which take name and value pairs. BuildEffects and
 * Effect use reflection instead. They walk a type's non-public instance fields and fill each one
 * by its type and name with blank sprites, short timings and sounds, so effects run without real
 * art. HintsList packs a puzzle's hint directions into bytes, two bits per hint.
 */
using System.Reflection;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Animation;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using UnityEngine;
using static Host.Loader;
using ModelSpeechBubble = Assets.Game.Scripts.Visual.Models.SpeechBubble;

namespace Host
{
    internal sealed partial class SceneBuilder
    {
        #region Effects

        /// <summary>
        /// The effects collection: its fields ending in "Instance" are scene objects (active when the collection does
        /// not activate them itself), the others pooled prefabs.
        /// </summary>
        private void BuildEffects()
        {
            var root = Root("EffectsCollection");
            var collection = Add<EffectsCollection>(root, "_puzzleFinishedGrassParticleColor", Color.green);
            // Only fields whose type derives from MonoBehaviour are filled; every other field
            // keeps its value.
            foreach (var field in typeof(EffectsCollection).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!typeof(MonoBehaviour).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                // The field name without leading underscores names the object, for example
                // "_lavaSmokeInstance" becomes "lavaSmokeInstance".
                var name = field.Name.TrimStart('_');
                var active = field.FieldType == typeof(WellDoneEffect) || field.FieldType == typeof(LavaSmokeParticles) || field.FieldType == typeof(LavaSparkleParticles);
                // Fields ending in "Instance" become scene objects under the root, active only for
                // the three types above; the rest become prefabs.
                var go = name.EndsWith("Instance") ? Go(name, root.transform, active) : Prefab(name);
                // WellDoneEffect gets its own hand and particle tree, and every other effect gets
                // blank defaults and does not play on enable.
                field.SetValue(collection, field.FieldType == typeof(WellDoneEffect) ? WellDoneEffect(go) : Effect(field.FieldType, go, false));
            }
        }

        private Component Effect<T>(GameObject go, bool playOnEnable) where T : Component => Effect(typeof(T), go, playOnEnable);

        /// <summary>
        /// An effect with blank art and short plausible timings (counts of 3, lifetimes and durations of 0.3 s).
        /// </summary>
        private Component Effect(System.Type type, GameObject go, bool playOnEnable)
        {
            var effect = Prefabs.Rig(go.AddComponent(type));
            // DeclaredOnly keeps fields inherited from base classes untouched.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var name = field.Name;
                // Only counts still at zero are set to 3, so a non-zero default is kept.
                if (field.FieldType == typeof(int) && (name.StartsWith("_numberOf") || name == "_particlesCount") && (int)field.GetValue(effect) == 0)
                {
                    field.SetValue(effect, 3);
                }
                else if (field.FieldType == typeof(float) && (name.Contains("LifeTime") || name.Contains("Duration") || name == "_duration") && (float)field.GetValue(effect) == 0f)
                {
                    field.SetValue(effect, 0.3f);
                }
                else if (field.FieldType == typeof(Sprite[]))
                {
                    // Every sprite array is replaced, whatever it held, by an array holding only
                    // the blank sprite.
                    field.SetValue(effect, new[] { BlankSprite });
                }
                else if (field.FieldType == typeof(SoundEffect))
                {
                    // The sound is looked up by the effect type's name, so every sound field of
                    // one effect gets the same sound.
                    field.SetValue(effect, _prefabs.Sfx(type.Name));
                }
                else if (name == "_playOnEnable")
                {
                    field.SetValue(effect, playOnEnable);
                }
            }
            return effect;
        }

        private WellDoneEffect WellDoneEffect(GameObject go)
        {
            // The hand is also kept in WellDone, and it starts inactive like the particle objects.
            var hand = WellDone = Go("Hand", go.transform, false);
            var particles = new[] { Go("ParticlesLeft", go.transform, false), Go("ParticlesRight", go.transform, false) };
            // The thumb_up clip fires TriggerParticles at 0.5 s and Finished at its end, 1.5 s.
            Animator(hand, "thumb_up", 1.5f, ("TriggerParticles", 0.5f), ("Finished", 1.5f));
            Add<ThumbUpEventHandler>(hand, "_particlesToEnable", particles);
            var outline = Go("FlowerOutline", go.transform, false);
            // The particle objects are passed as transforms, while the handler above gets the
            // objects themselves to enable.
            return Add<WellDoneEffect>(go, "_hand", hand.GetComponent<Animator>(), "_flowerOutline", Animator(outline, "outline", 1.5f),
                "_particlesLeft", particles[0].transform, "_particlesRight", particles[1].transform, "_startDelay", 0.25f, "_duration", 1.5f);
        }

        #endregion

        #region Loading Screen, Tutorials Scene, Assets

        private void BuildLoadingScreen()
        {
            var theme = Root("LoadingScreenTheme");
            // The theme plays a 30-second clip.
            Add<AudioSource>(theme).clip = Clip("Loading theme", 30f);
            Add<LoadingScreenTheme>(theme, "_volumeParameterName", "MusicVolume");
            var root = Root("LoadingScreen");
            var splash = Go("SplashImage", root.transform);
            // The three logo variants are separate copies of the blank sprite that differ only by
            // name.
            Add<LoadingScreen>(root, "_tutorials", Tutorials, "_splashImage", Add<SplashImage>(splash, "_blendShape", Sprite("BlendShape", splash.transform),
                "_logo", Sprite("Logo", splash.transform), "_defaultLogo", Named(BlankSpriteCopy(), "Logo"),
                "_sChineseLogo", Named(BlankSpriteCopy(), "Logo sch"), "_tChineseLogo", Named(BlankSpriteCopy(), "Logo tch"),
                "_logoBlendInDelay", 0.3f, "_logoBlendDuration", 0.3f, "_showDuration", 1f));
        }

        /// <summary>
        /// The tutorials scene (loaded additively): the mentor and its speech bubble.
        /// </summary>
        private void BuildTutorialsScene()
        {
            var mentor = Go("Mentor");
            mentor.transform.position = new Vector3(-5f, -2.5f, -2f);
            var target = Go("BubbleTarget", mentor.transform, new Vector3(1.5f, 1.5f, 0f));
            Add<MentorModel>(mentor, "_moveDuration", 0.8f);
            // The bubble sits at the same offset from the mentor as BubbleTarget, (1.5, 1.5).
            var bubble = Go("SpeechBubble", mentor.transform, new Vector3(1.5f, 1.5f, 0f));
            var animator = Add<Animator>(bubble);
            // The hidden state is a zero-length clip.
            EngineLoop.AddAnimatorClip(animator, "speech_bubble_hidden", 0f, false);
            foreach (var size in new[] { "big", "small" })
            {
                // For each size, the appear clip fires its event at its end (0.3 s) and the hide
                // clip fires its event at its start.
                EngineLoop.AddAnimatorClip(animator, "speech_bubble_appear_" + size, 0.3f, false, ("AppearAnimationFinished", 0.3f, null));
                EngineLoop.AddAnimatorClip(animator, "speech_bubble_hide_" + size, 0.3f, false, ("HideAnimationStarted", 0f, null));
            }
            // The list alternates field name and value, and the whole list is passed to Add as
            // pairs.
            var fields = new System.Collections.Generic.List<object> { "_targetPosition", target.transform };
            foreach (var device in new[] { "GamePad", "Keyboard" })
            {
                var go = Go(device, bubble.transform);
                // Lowercases the first letter: "GamePad" gives "_gamePad" and "Keyboard" gives
                // "_keyboard".
                var field = "_" + char.ToLowerInvariant(device[0]) + device.Substring(1);
                fields.Add(field);
                fields.Add(go);
                foreach (var content in new[] { "Movement", "Undo", "MoveRight", "Confirm" })
                {
                    // For example "_gamePadMovementInput" or "_keyboardUndoInput", each bound to
                    // an inactive sprite.
                    fields.Add(field + content + "Input");
                    fields.Add(Sprite(content, go.transform, false).gameObject);
                }
            }
            Add<ModelSpeechBubble>(bubble, fields.ToArray());
            FillTree(mentor);
            mentor.SetActive(true);
        }

        private HintsList HintsList(PuzzleData puzzle)
        {
            // Two bits per hint, four hints per byte, rounded up: 5 hints need (5+3)/4 = 2 bytes.
            var bytes = new byte[(puzzle.Hints.Count + 3) / 4];
            for (var i = 0; i < puzzle.Hints.Count; i++)
            {
                // Hint i is shifted into bits 2*(i%4) of byte i/4, so the fifth hint (index 4)
                // lands in the low two bits of byte 1.
                bytes[i / 4] |= (byte)((int)puzzle.Hints[i] << (2 * (i % 4)));
            }
            // The count is stored as a byte, so more than 255 hints would wrap.
            return Asset<HintsList>("Hints " + puzzle.Name, "_puzzleId", puzzle.Id, "_inputs", bytes, "_inputsCount", (byte)puzzle.Hints.Count);
        }

        /// <summary>
        /// A new sprite over the blank sprite's texture and rect with a centred pivot, so it can
        /// carry its own name.
        /// </summary>
        private static Sprite BlankSpriteCopy() => UnityEngine.Sprite.Create(BlankSprite.texture, BlankSprite.rect, new Vector2(0.5f, 0.5f));

        /// <summary>
        /// Sets the name and returns the same asset, so it can be used inside an argument list.
        /// </summary>
        private static T Named<T>(T asset, string name) where T : Object
        {
            asset.name = name;
            return asset;
        }

        #endregion
    }
}
