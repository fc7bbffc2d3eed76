using System;
using System.Collections;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Attributes;
using Assets.Utilities.Runtime;
using Assets.Utilities.Types.Extensions;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Camera controller that allow to move and drag camera preview over the play area.
    /// It should be placed on camera object.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraDirector : MonoBehaviour, IManagedLateUpdate, IMonoBehaviourExtension
    {
        /// <summary>Event send on camera position updated.</summary>
        public static event Action<Vector3> PositionUpdated;

        public event Action<float, float> OrthographicSizeChanged = (activeSize, defaultSize) => { };

        /// <summary>
        /// Returns scene main CameraDirector reference.
        /// Tries to load main Camera with CameraDirector component.
        /// Then loads scene CameraDirector component if first failed.
        /// </summary>
        public static CameraDirector Instance
        {
            get
            {
                if (_cameraDirector != null)
                {
                    return _cameraDirector;
                }

                _cameraDirector = Camera.main.GetComponent<CameraDirector>();

                if (_cameraDirector == null)
                {
                    _cameraDirector = FindObjectOfType<CameraDirector>();
                }

                return _cameraDirector;
            }
        }

        private const string PatternScale = "_PatternScale";
        private static CameraDirector _cameraDirector;

        /// <summary>
        /// Minimal orthographic camera size to prevent zooming on small puzzles.
        /// </summary>
        [SerializeField] private int _minOrthographicSize;
        /// <summary>Materials that has to be scale with window size.</summary>
        [SerializeField] private Material[] _materialsToScale;
        /// <summary>Reference to game map UI</summary>
        [SerializeField] private UI.PuzzleMap _puzzleMap;
        /// <summary>Movement speed while animation camera movement.</summary>
        [SerializeField] private float _movementSpeed;

        /// <summary>Camera component reference</summary>
        private Camera _camera;
        /// <summary>Puzzle setup reference</summary>
        private PuzzlesSetup _setup;
        /// <summary>Default camera orthographic size</summary>
        private float _defaultOrthographicSize;
        /// <summary>Last saved position to be restored on puzzle unload</summary>
        private Vector3 _lastPosition;
        /// <summary>Shader pattern scale value property ID</summary>
        private int _patternScaleId;
        private Rect _area;
        private Vector2 _viewSize;
        private Vector2 _dragRange;
        private Vector3 _dragDirection;
        private Vector3 _targetPosition;
        private float _dragSpeed;
        private Vector3 _startDragMousePosition;
        private bool _dragging;
        private bool _moveToSelectedSpotPosition;
        private MapSpot _lastSelectedMapSpot;

        public void ManagedLateUpdate()
        {
            if (_dragging)
            {
                //world is moving in opossite direction of mouse movements so substraction is inversed to that
                //current position of pointer
                var mousePositionInWorld = _camera.ScreenToWorldPoint(Input.mousePosition);
                //calculate vector that defines pointer movement since last frame in this frame
                var pointerMoveDirection = mousePositionInWorld - _startDragMousePosition;
                //calculate direction of dragging from last frame
                _dragDirection = pointerMoveDirection.normalized;
                //calculate drag speed as movement scale divided by time
                _dragSpeed = pointerMoveDirection.magnitude / Time.deltaTime;
                //smooth shift of pointer start position to add new movement data
                _startDragMousePosition = mousePositionInWorld - pointerMoveDirection;
                //shift camera position, clamp it so it will stay inside boundaries and send event
                _targetPosition = transform.position = ClampPosition(transform.position - pointerMoveDirection);
                PositionUpdated?.Invoke(transform.position);
            }
            else if (_dragSpeed > 0.1f)
            {
                //while camera is dragged smoothly slow down
                _dragSpeed *= 0.8f;
                //shift its position in proper direction by speed amount
                var position = transform.position - _dragDirection * _dragSpeed * Time.deltaTime;
                //clamp it and set as target position
                _targetPosition = transform.position = ClampPosition(position);
                PositionUpdated?.Invoke(transform.position);
            }
            else if (_moveToSelectedSpotPosition)
            {
                //smoothly move to target position
                transform.position = Vector3.Lerp(transform.position, _targetPosition, Time.deltaTime * 10);
                //turn off stopping and send event is camera is not on target position
                _moveToSelectedSpotPosition = Vector3.Distance(transform.position, _targetPosition) > 0.01f;
                PositionUpdated?.Invoke(transform.position);
            }
        }

        /// <summary>
        /// Returns behaviour reference.
        /// </summary>
        public MonoBehaviour Behaviour => this;

        /// <summary>
        /// Default camera orthographic size.
        /// </summary>
        public float DefaultOrthographicSize => _defaultOrthographicSize;

        /// <summary>
        /// Smoothly move camera to target position over time.
        /// </summary>
        public void MoveTo(Vector3 position)
        {
            _dragSpeed = 0;
            _dragging = false;
            _moveToSelectedSpotPosition = false;

            var fromPosition = transform.position;
            var toPosition = position;
            toPosition.z = fromPosition.z;

            var time = Vector3.Distance(fromPosition, toPosition) / _movementSpeed;

            this.ExecuteOverTime(f =>
            {
                var value = -f * f * (2f * f - 3f);
                transform.position = Vector3.Lerp(fromPosition, toPosition, value);
                PositionUpdated?.Invoke(transform.position);
            }, time);
        }

        /// <summary>
        /// Creates routine that smoothly moves camera to target position over time.
        /// </summary>
        public IEnumerator CreateMoveTo(Vector3 position)
        {
            _dragSpeed = 0;
            _dragging = false;
            _moveToSelectedSpotPosition = false;

            var fromPosition = transform.position;
            var toPosition = position;
            toPosition.z = fromPosition.z;

            var time = Vector3.Distance(fromPosition, toPosition) / _movementSpeed;

            return ExecuteOverTime(f =>
            {
                var value = -f * f * (2f * f - 3f);
                transform.position = Vector3.Lerp(fromPosition, toPosition, value);
                PositionUpdated?.Invoke(transform.position);
            }, null, time);
        }

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            _setup = GameSettings.PuzzlesSetup;
            _defaultOrthographicSize = _camera.orthographicSize;
            _patternScaleId = Shader.PropertyToID(PatternScale);
            _targetPosition = transform.position;

            _area = _puzzleMap.Area;
            _area.center += (Vector2) _puzzleMap.transform.position;
            _viewSize = new Vector2(Screen.width / (float) Screen.height * _camera.orthographicSize, _camera.orthographicSize);
            _dragRange = new Vector2(_area.size.x / 2 - _viewSize.x, _area.size.y / 2 - _viewSize.y);

            _puzzleMap.CancelDragging += PuzzleMapOnCancelDragging;
            _puzzleMap.SpotSelected += PuzzleMapOnSpotSelected;
            _puzzleMap.StartDragging += PuzzleMapOnStartDragging;
            _puzzleMap.StopDragging += PuzzleMapOnStopDragging;
        }

        private void Start()
        {
            if (_setup == null) return;

            var puzzleManager = GameplayFrame.Instance.PuzzleManager;
            puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            puzzleManager.PuzzleUnloaded += PuzzleManagerOnPuzzleUnloaded;

            transform.position = ClampPosition(transform.position);

            OrthographicSizeChanged(_defaultOrthographicSize, _defaultOrthographicSize);
        }

        private void PuzzleManagerOnPuzzleUnloaded()
        {
            if (_setup == null) return;

            //restore initial settings
            _camera.orthographicSize = _defaultOrthographicSize;
            transform.position = _lastPosition;
            PositionUpdated?.Invoke(transform.position);

            for (int i = 0; i < _materialsToScale.Length; i++)
            {
                _materialsToScale[i].SetFloat(_patternScaleId, 1f);
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).transform.localScale = Vector3.one;
            }

            OrthographicSizeChanged(_defaultOrthographicSize, _defaultOrthographicSize);
        }

        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            if (_setup == null) return;

            //calculate camera orthographic size with by puzzle size plus additional
            var height = puzzle.NumberVertical * _setup.CellHeight / 2f;
            var width = (puzzle.NumberHorizontal + 2) * _setup.CellWidth / 2f;
            var orthographicSize = height;

            //choose greater orthographic size
            if (height / Screen.height * Screen.width < width)
            {
                orthographicSize = width / Screen.width * Screen.height;
            }

            if (orthographicSize < _minOrthographicSize)
            {
                orthographicSize = _minOrthographicSize;
            }

            _camera.orthographicSize = orthographicSize;

            //move camera on the center point and save last position to be restored
            var position = (Vector3) puzzle.Center;
            position.z = transform.position.z;
            _lastPosition = transform.position;
            transform.position = position;

            PositionUpdated?.Invoke(transform.position);

            //rescale bordered materials
            var changedOrthographicSize = orthographicSize / _minOrthographicSize;

            for (int i = 0; i < _materialsToScale.Length; i++)
            {
                _materialsToScale[i].SetFloat(_patternScaleId, changedOrthographicSize);
            }

            if (puzzle.ShadowsMaterial != null)
            {
                puzzle.ShadowsMaterial.SetFloat(_patternScaleId, changedOrthographicSize);
            }

            var puzzleScale = _camera.orthographicSize / _defaultOrthographicSize;

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).transform.localScale = new Vector3(puzzleScale, puzzleScale, 1);
            }

            OrthographicSizeChanged(orthographicSize, _defaultOrthographicSize);

            _dragSpeed = 0;
            _dragging = false;
            _moveToSelectedSpotPosition = false;
        }

        private void PuzzleMapOnSpotSelected(MapSpot selectedMapSpot)
        {
            if (selectedMapSpot == _lastSelectedMapSpot) return;

            var cameraToSpotPosition = (Vector2) (transform.position - selectedMapSpot.transform.position);
            var distance = cameraToSpotPosition.magnitude;

            if (distance > 1.25f)
            {
                _targetPosition = ClampPosition(transform.position -
                                                (Vector3) (cameraToSpotPosition.normalized * (distance - 1.25f)));
                _moveToSelectedSpotPosition = true;
            }
        }

        private Vector3 ClampPosition(Vector3 position)
        {
            var toCenter = _area.center - (Vector2) position;

            if (_dragRange.x > 0 && Mathf.Abs(toCenter.x) > _dragRange.x)
            {
                position.x = _area.center.x - Mathf.Sign(toCenter.x) * _dragRange.x;
            }

            if (_dragRange.y > 0 && Mathf.Abs(toCenter.y) > _dragRange.y)
            {
                position.y = _area.center.y - Mathf.Sign(toCenter.y) * _dragRange.y;
            }

            return position;
        }

        private void PuzzleMapOnStopDragging()
        {
            _dragging = false;
            _moveToSelectedSpotPosition = false;
        }

        private void PuzzleMapOnStartDragging()
        {
            _startDragMousePosition = _camera.ScreenToWorldPoint(Input.mousePosition);
            _dragging = true;
            _moveToSelectedSpotPosition = false;
        }

        private void PuzzleMapOnCancelDragging()
        {
            _dragSpeed = 0;
            _dragging = false;
            _moveToSelectedSpotPosition = false;
        }

        /// <summary>
        /// Execute anonymous action but smoothly with interpolation [0;1].
        /// </summary>
        /// <param name="action"> Action to execute</param>
        /// <param name="done"> Action after the end of execution</param>
        /// <param name="duration"> Time in seconds of duration</param>
        private IEnumerator ExecuteOverTime(Action<float> action, Action done, float duration)
        {
            if (duration < 0.001f) duration = 0.001f;

            float t = 0;
            while (t < duration)
            {
                t += Time.deltaTime;
                var amount = t / duration;
                if (amount > 1f) amount = 1f;

                action(amount);
                yield return null;
            }

            done?.Invoke();
        }
    }
}
