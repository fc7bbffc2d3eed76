/*
 * Makes sprites pulse toward a glow colour in step. The first enabled instance lazily creates one
 * hidden updater object, stored statically and shared by all instances. Every enabled sprite adds
 * itself to the updater's list and leaves it on disable. Glow colour, strength and speed are
 * copied only from the setup of the instance that creates the updater, so setups on later
 * instances are not read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DecoLavaGlowEffect : MonoBehaviour
    {
        static DecoLavaGlowEffectUpdater _updater;

        [SerializeField]
        DecoLavaGlowEffectSetup _setup = null;

        SpriteRenderer _renderer;
        Color _baseColor;

        void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            // The base colour is captured once; the updater overwrites renderer.color every frame,
            // so later edits to it do not persist.
            _baseColor = _renderer.color;
        }

        void OnDisable()
        {
            _updater.Instances.Remove(this);
        }

        void OnEnable()
        {
            if(_updater == null)
            {
                _updater = new GameObject("DecoLavaGlowEffectUpdater").AddComponent<DecoLavaGlowEffectUpdater>();
                _updater.GlowColor = _setup.GlowColor;
                _updater.Strength = _setup.Strength;
                _updater.Speed = _setup.Speed;
            }

            // The check keeps repeated enables from adding the same instance twice.
            if(!_updater.Instances.Contains(this))
            {
                _updater.Instances.Add(this);
            }
        }

        class DecoLavaGlowEffectUpdater : MonoBehaviour
        {
            public List<DecoLavaGlowEffect> Instances = new List<DecoLavaGlowEffect>(24);
            public Color GlowColor;
            public float Strength;
            public float Speed;

            void Awake()
            {
                // Keeps the generated updater out of the Hierarchy and Inspector.
                gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            }

            void LateUpdate()
            {
                if(Instances.Count == 0)
                {
                    return;
                }

                // t swings between 0 and Strength at Speed cycles per second. For example, with
                // Speed 0.5 and Strength 0.8, a full pulse takes 2 s, and t is 0.4 whenever the
                // sine is 0, such as at time 0.
                float t = (Mathf.Sin(Time.time * Speed * Mathf.PI * 2) + 1) / 2 * Strength;

                for(int i = 0; i < Instances.Count; i++)
                {
                    DecoLavaGlowEffect decoLavaGlowEffect = Instances[i];
                    decoLavaGlowEffect._renderer.color = Color.Lerp(decoLavaGlowEffect._baseColor, GlowColor, t);
                }
            }
        }
    }
}
