/*
 * Loops an animation over the child SpriteRenderers of each spawn position: each renderer moves
 * between an offset start point and its resting place and fades in along an ease-out curve, with
 * renderers spread evenly in phase. Awake caches the renderers, the per-spawn start vectors and
 * the resting positions. OnEnable sets the first pose and starts Play, and OnDisable stops it.
 * When a renderer nearly arrives it swaps its outline for a shape or blocked sprite, depending on
 * the puzzle cell under its spawn, and swaps back once it has faded below half.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class CherryTargetPositionAnimation : MonoBehaviour
    {
        [System.Serializable]
        class SpritesPerPosition
        {
            public string Label;
            public Sprite SingleCherryShape;
            public Sprite DuplicationBlocked;
            public Sprite SingleCherryOutline;
            public Transform StartPosition;
        }

        [SerializeField]
        SpritesPerPosition[] _spritesPerPosition = null;
        [SerializeField]
        Transform[] _spawnPositions = null;
        [SerializeField]
        float _movementDuration;
        [SerializeField]
        float _blinkDuration;

        SpriteRenderer[][] _renderer;
        Vector3[] _startPositions;
        Vector3[] _offsets;

        void Awake()
        {
            _renderer = new SpriteRenderer[_spawnPositions.Length][];
            for(int i = 0; i < _spawnPositions.Length; i++)
            {
                _renderer[i] = _spawnPositions[i].GetComponentsInChildren<SpriteRenderer>();
            }

            _startPositions = new Vector3[_renderer.Length];
            _offsets = new Vector3[_renderer.Length];
            for(int i = 0; i < _renderer.Length; i++)
            {
                // Sprite sets are reused cyclically, so with 3 spawns and 2 sets, spawn 2 uses set
                // 0; the value is the vector from the spawn to that set's StartPosition.
                _startPositions[i] = _spritesPerPosition[i % _spritesPerPosition.Length].StartPosition.position - _spawnPositions[i].position;
                // All renderers of one spawn rest at its first child's local position, so each
                // spawn needs at least one SpriteRenderer below it.
                _offsets[i] = _renderer[i][0].transform.localPosition;
            }
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        void OnEnable()
        {
            Color color = new Color(1, 1, 1, 0);
            for(int i = 0; i < _renderer.Length; i++)
                for(int j = 0; j < _renderer[i].Length; j++)
                {
                    // Same phase spread as Play at time zero, so the first frame does not jump;
                    // e.g. with 4 renderers, j = 2 gives t = 0.5 and a = 0.75.
                    float t = (float)j / _renderer[i].Length;
                    float a = 1 - (t - 1) * (t - 1);
                    color.a = a;
                    // a = 0 places the renderer at the full start vector and a = 1 at rest; a =
                    // 0.75 leaves it a quarter of the way out.
                    _renderer[i][j].transform.localPosition = _startPositions[i] * (1 - a) + _offsets[i];
                    _renderer[i][j].color = color;
                }

            StartCoroutine(Play());
        }

        IEnumerator Play()
        {
            Color color = Color.white;
            float t0 = 0;
            while(true)
            {
                t0 += Time.deltaTime;
                // Normalised cycle time in [0, 1), wrapping every _movementDuration seconds.
                float t = (t0 % _movementDuration) / _movementDuration;

                for(int i = 0; i < _renderer.Length; i++)
                {
                    int count = _renderer[i].Length;
                    for(int j = 0; j < count; j++)
                    {
                        // Each renderer is shifted by j / count of a cycle, so they arrive one
                        // after another.
                        float t1 = (t + (float)j / count) % 1; // 0 ... 1
                        float a = 1 - (t1 - 1) * (t1 - 1); // 0 ... 1

                        color.a = a;

                        SpritesPerPosition sprites = _spritesPerPosition[i % _spritesPerPosition.Length];

                        // The gap between 0.95 and 0.5 keeps the sprite from flickering, and the
                        // sprite comparisons make each swap happen once per cycle.
                        if(a > 0.95f)
                        {
                            if(_renderer[i][j].sprite == sprites.SingleCherryOutline)
                            {
                                Game.Scripts.PuzzleSystem.Cell cell = Game.Scripts.GameLogic.GameplayFrame.Instance.PuzzleManager.GridAccessor.ToCell(_spawnPositions[i].position);
                                // A blocked cell, or one held by anything other than a Cherry,
                                // shows the blocked sprite.
                                if(cell.IsBlocked || (cell.Occupant != null && !(cell.Occupant is Game.Scripts.GameLogic.Cherry)))
                                {
                                    _renderer[i][j].sprite = sprites.DuplicationBlocked;
                                }
                                else
                                {
                                    _renderer[i][j].sprite = sprites.SingleCherryShape;
                                }

                                // The arrived sprite draws above the others and is enlarged by
                                // 10%.
                                _renderer[i][j].sortingOrder = 1;
                                _renderer[i][j].transform.localScale = new Vector3(1.1f, 1.1f, 1);
                            }
                        }
                        else if(a < 0.5f && _renderer[i][j].sprite != sprites.SingleCherryOutline)
                        {
                            _renderer[i][j].sprite = sprites.SingleCherryOutline;
                            _renderer[i][j].sortingOrder = 0;
                            _renderer[i][j].transform.localScale = Vector3.one;
                        }

                        _renderer[i][j].transform.localPosition = _startPositions[i] * (1 - a) + _offsets[i];
                        _renderer[i][j].color = color;
                    }
                }

                // Advances one frame at a time; t0 accumulates deltaTime across frames.
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
