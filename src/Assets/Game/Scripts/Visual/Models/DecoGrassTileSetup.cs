/*
 * Shared asset of look settings for grass-style tiles. It provides ambient tint, wind strength per
 * platform, shadow material and offsets, sorting range, and colour gradients for grass, surface,
 * stones and ground. GetColorValue picks a sample position for a cell, and the Get*Color methods
 * read that position from a gradient and blend the result toward the ambient colour.
 */
using UnityEngine;
using UnityEngine.Rendering;

using System;

using Rand = UnityEngine.Random;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.Visual.Models
{
    [CreateAssetMenu(fileName = "New Grass Tile Setup", menuName = "Deco/Grass Tile Setup")]
    public class DecoGrassTileSetup : ScriptableObject
    {
        /// <summary>
        /// The alpha channel is the blend weight toward the ambient colour, not opacity; the
        /// default alpha of 0 applies no tint.
        /// </summary>
        [SerializeField]
        Color _ambientColor = new Color(1, 1, 1, 0);
        [SerializeField]
        float _distanceMultiplier;
        [SerializeField]
        int _sortingOrderRange;

        [SerializeField]
        float _windStrength;
        [SerializeField]
        float _windStrengthMobile;
        [SerializeField]
        Gradient _grassColor;
        [SerializeField]
        Gradient _surfaceColor;
        [SerializeField]
        Gradient _stonesColor;
        [SerializeField]
        Gradient _groundColor;

        [SerializeField]
        Material _shadowMaterial;
        [SerializeField]
        Vector2 _shadowOffset;
        [SerializeField]
        float _leafShadowXOffset;

        [SerializeField]
        long _timeStamp;

        public int SortingOrderRange { get { return _sortingOrderRange; } }
        public Material ShadowMaterial { get { return _shadowMaterial; } }
        public long TimeStamp { get { return _timeStamp; } }
        /// <summary>
        /// The stored Vector2 is widened to a Vector3 with z = 0.
        /// </summary>
        public Vector3 ShadowOffset { get { return _shadowOffset; } }
        public float LeafShadowXOffset { get { return _leafShadowXOffset; } }
        /// <summary>
        /// Mobile platforms use their own wind strength value.
        /// </summary>
        public float WindStrength { get { return Application.isMobilePlatform ? _windStrengthMobile : _windStrength; } }
        public Color AmbientColor { get { return _ambientColor; } }

        public float GetColorValue(Cell cell)
        {
            // Cells fall into two bands by (I + J) × multiplier truncated to an int: even gives a
            // value in [0, 0.5], odd a value in [0.5, 1]. For example, I = 2, J = 3 and multiplier
            // 0.5 give 2.5 → 2, which is even, so the value is 0 plus a random amount up to 0.5.
            return ((int)((cell.I + cell.J) * _distanceMultiplier) % 2 == 0 ? 0f : 0.5f) + Rand.Range(0f, 0.5f);
        }

        public Color GetGrassColor(float value)
        {
            Color ambientColor = _ambientColor;
            // Color.Lerp blends alpha too. Forcing the ambient alpha to 1 means alpha moves from
            // the gradient's alpha toward 1 by the weight, never toward the weight itself.
            ambientColor.a = 1;
            return Color.Lerp(_grassColor.Evaluate(value), ambientColor, _ambientColor.a);
        }

        public Color GetSurfaceColor(float value)
        {
            Color ambientColor = _ambientColor;
            ambientColor.a = 1;
            return Color.Lerp(_surfaceColor.Evaluate(value), ambientColor, _ambientColor.a);
        }

        public Color GetStoneColor(float value)
        {
            Color ambientColor = _ambientColor;
            ambientColor.a = 1;
            return Color.Lerp(_stonesColor.Evaluate(value), ambientColor, _ambientColor.a);
        }

        public Color GetGroundColor(float value)
        {
            Color ambientColor = _ambientColor;
            ambientColor.a = 1;
            return Color.Lerp(_groundColor.Evaluate(value), ambientColor, _ambientColor.a);
        }
    }
}
