using System;
using Assets.Utilities.Runtime;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Assets.Game.Scripts.Utilities {
    /// <summary>
    /// Defines a set of properties used during sprite paint tasks.
    /// </summary>
    [CreateAssetMenu(fileName="New Sprite Paint Preset", menuName = "Content/Sprite Paint Preset")]
    public class SpritePaintPreset:ScriptableObject {
        #region Serializable fields

        [SerializeField]
        private Sprite[] _sprites;
        [SerializeField]
        private SortingOrderFlow _sortingOrderFlow;
        [SerializeField]
        private string _sortingLayerName;
        [SerializeField]
        private float _spritesPerSec = 5f;
        [SerializeField]
        private PaintOption _paintOption;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(1f, 1f);
        [SerializeField]
        private Vector2 _cellOffset = new Vector2(0f, 0f);
        [SerializeField]
        private bool _randomizeCellPosition;
        [SerializeField]
        private bool _invertCellColor;
        [SerializeField]
        private float _brushSize = 1f;
        [SerializeField]
        private float _minSpriteSize = 1f;
        [SerializeField]
        private float _maxSpriteSize = 1f;
        [SerializeField]
        private float _minSpriteAngle;
        [SerializeField]
        private float _maxSpriteAngle;
        [SerializeField]
        private Gradient _spriteColorRange = new Gradient();
        [SerializeField]
        private Material _material;

        [SerializeField]
        private bool _flipXRandomly;

        #endregion

        #region Unity event functions

        #endregion

        #region Unity utilities functions

        #endregion

        /// <summary>
        /// The sprites to use during paint tasks.
        /// </summary>
        public Sprite[] Sprites { 
            get { return _sprites; } 
            set { _sprites = value; }
        }

        /// <summary>
        /// The flow of sorting order when paint is complete.
        /// </summary>
        public SortingOrderFlow SortingOrderFlow {
            get { return _sortingOrderFlow; } 
            set { _sortingOrderFlow = value; }
        }

        /// <summary>
        /// Name of the sorting layer to be used during paint.
        /// </summary>
        public string SortingLayerName {
            get { return _sortingLayerName; } 
            set { _sortingLayerName = value; }
        }

        /// <summary>
        /// Defines the number of sprites that can be painted in a sec.
        /// </summary>
        public float SpritesPerSec {
            get { return _spritesPerSec; } 
            set { _spritesPerSec = value; }
        }

        /// <summary>
        /// Specifies the logic used to select the sprite position on a row. 
        /// </summary>
        public PaintOption PaintOption {
            get { return _paintOption; } 
            set { _paintOption = value; }
        }

        /// <summary>
        /// Defines the size of one cell of sprites.
        /// </summary>
        public Vector2 CellSize {
            get { return _cellSize; } 
            set { _cellSize = value; }
        }

        /// <summary>
        /// Defines the distance between the center of the sprite and the center of the cell.
        /// </summary>
        public Vector2 CellOffset {
            get { return _cellOffset; } 
            set { _cellOffset = value; }
        }

        /// <summary>
        /// Randomize the cell used to put the sprite inside the row, when using 'PaintOption.LandOnSameSpot'
        /// or 'PaintOption.LandOnSameSpotYWorldPerspective'.
        /// </summary>
        public bool RandomizeCellPosition {
            get { return _randomizeCellPosition; } 
            set { _randomizeCellPosition = value; }
        }

        /// <summary>
        /// Indicates if the pixels defining the painted sprite have to be inverted.
        /// </summary>
        public bool InvertCellColor {
            get { return _invertCellColor; } 
            set { _invertCellColor = value; }
        }

        /// <summary>
        /// Defines the maximum number or consecutive sprites to be paint when <see cref="PaintOption"/>
        /// os set to 'PaintOption.LandOnSameSpot' or 'PaintOption.LandOnSameSpotYWorldPerspective. 
        /// </summary>
        public float BrushSize {
            get { return _brushSize; } 
            set { _brushSize = value; }
        }

        /// <summary>
        /// Mininimum size of a painted sprite.
        /// </summary>
        public float MinSpriteSize {
            get { return _minSpriteSize; } 
            set { _minSpriteSize = value; }
        }

        /// <summary>
        /// Maximum size of a painted sprite.
        /// </summary>
        public float MaxSpriteSize {
            get { return _maxSpriteSize; } 
            set { _maxSpriteSize = value; }
        }

        /// <summary>
        /// Min angle of a painted sprite.
        /// </summary>
        public float MinSpriteAngle {
            get { return _minSpriteAngle; } 
            set { _minSpriteAngle = value; }
        }

        /// <summary>
        /// Max angle of a painted sprite.
        /// </summary>
        public float MaxSpriteAngle {
            get { return _maxSpriteAngle; } 
            set { _maxSpriteAngle = value; }
        }

        /// <summary>
        /// Defines the range of colors of a painted sprite.
        /// </summary>
        public Gradient SpriteColorRange {
            get { return _spriteColorRange; } 
            set { _spriteColorRange = value; }
        }

        /// <summary>
        /// The material used in the sprite renderer.
        /// </summary>
        public Material Material {
            get { return _material; } 
            set { _material = value; }
        }

        /// <summary>
        /// Indicates if sprites are flipped in x-axis randomly. 
        /// </summary>
        public bool FlipXRandomly {
            get { return _flipXRandomly; } 
            set { _flipXRandomly = value; }
        }
    }
}
