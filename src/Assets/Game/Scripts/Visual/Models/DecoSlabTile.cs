/*
 * Slab tile component that only holds a reference to its DecoSlabTileTemplate and has no behaviour
 * of its own.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Rendering;

using Rand = UnityEngine.Random;
using Object = UnityEngine.Object;
using Assets.Utilities.Types.Extensions;
using System;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class DecoSlabTile : MonoBehaviour
    {
        [SerializeField]
        DecoSlabTileTemplate _template = null;
    }
}
