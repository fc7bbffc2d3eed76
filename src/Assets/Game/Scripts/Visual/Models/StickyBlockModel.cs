/*
 * Animates a sticky block's look. While the block stays still it bounces with a squash and
 * stretch, and its face bobs; after Laugh the face switches to a shaking mischievous one for a
 * short time. Two slime drops slide down its sides. OnEnable subscribes to beat and snapshot
 * events and OnDisable removes those subscriptions; the events refresh which drops are shown,
 * based on whether the left or right neighbouring cell is empty. LateUpdate drives all motion from
 * Time.time, with a random drop phase for each block.
 */
using System;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Game.Scripts.Visual.Models
{
    public class StickyBlockModel : MonoBehaviour
    {
        [SerializeField] private DecoGrassTileSetup _setup;

        [Space]
        [SerializeField] private Transform _bodyRoot;
        [SerializeField] private Transform _body;
        [Space]
        [SerializeField] private float _speed = 1f;
        [SerializeField] private Vector2 _offsetScale = Vector2.one;
        [SerializeField] private Vector2 _strength = new Vector2(0.05f, 0.05f);

        [Space]
        [SerializeField] private Transform _normalFace;
        [SerializeField] private Transform _mischievousFace;
        [SerializeField] private float _laughingShakeSpeed = 10f;
        [SerializeField] private float _laughDuration = 0.5f;
        [SerializeField] private float _faceTimeOffset;

        [Space]
        [SerializeField] private Transform _topCornerHighlight;
        [SerializeField] private Transform _bottomCornerHighlight;
        [SerializeField] private float _relHighlightScale = 0.05f;

        [Space]
        [SerializeField] private Transform _leftDrop;
        [SerializeField] private Transform _rightDrop;
        [SerializeField] private float _rotationAngle = 15f;
        [SerializeField] private Vector3 _dropStart;
        [SerializeField] private Vector3 _dropEnd;
        [SerializeField] private float _dropStartToEndMoveDuration;

        [SerializeField] private SoundEffect _laughingSoundEffect;

        private Vector3 _lastPosition;
        private bool _isMoving;
        private IClusterable _clusterable;
        private int _moveState;

        private float _remainingLaughingTime;

        private float _slimeDropsTimeOffset;

        /// <summary>
        /// Skipped while a snapshot is being restored, so replaying state plays no face change or
        /// sound. Calling it again during a laugh restarts the full duration.
        /// </summary>
        public void Laugh()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;

            if (gameplayFrame != null &&
                gameplayFrame.SnapshotManager.State == SnapshotManager.SnapshotManagerState.Restoring)
            {
                return;
            }

            _remainingLaughingTime = _laughDuration;
            _normalFace.gameObject.SetActive(false);
            _mischievousFace.gameObject.SetActive(true);

            if (_laughingSoundEffect != null)
            {
                _laughingSoundEffect.Play();
            }
        }

        private void Awake()
        {
            _clusterable = GetComponentInParent<IClusterable>();
            // A random start within one drop cycle keeps the drops of neighbouring blocks from
            // falling in step.
            _slimeDropsTimeOffset = UnityEngine.Random.Range(0f, _dropStartToEndMoveDuration);
        }

        /// <summary>
        /// The faces are reset before the early return, so a block disabled mid-laugh comes back
        /// with its normal face.
        /// </summary>
        private void OnDisable()
        {
            _remainingLaughingTime = 0f;
            _normalFace.gameObject.SetActive(true);
            _mischievousFace.gameObject.SetActive(false);

            GameplayFrame gameplayFrame = GameplayFrame.Instance;

            if (gameplayFrame == null || _clusterable == null)
            {
                return;
            }

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress -= BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates -= UpdateDropsVisibility;
            gameplayFrame.SnapshotManager.Restored -= UpdateDropsVisibility;
        }

        private void OnEnable()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;

            // _clusterable is looked up in Awake, which runs before OnEnable. Without it there is
            // no cell whose neighbours can be checked, so nothing is subscribed.
            if (gameplayFrame == null || _clusterable == null)
            {
                return;
            }

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress += BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates += UpdateDropsVisibility;
            gameplayFrame.SnapshotManager.Restored += UpdateDropsVisibility;
            // Sets drop visibility at once instead of waiting for the first event.
            UpdateDropsVisibility();
        }

        private void LateUpdate()
        {
            float laughingSpeedMultiplier = 1f;

            if (_remainingLaughingTime > 0f)
            {
                laughingSpeedMultiplier = _laughingShakeSpeed;
            }

            // Moving means the position changed since the previous LateUpdate. The bounce pauses
            // while moving, and the body keeps the last scale it was given.
            if (_lastPosition != transform.position)
            {
                if (_isMoving == false)
                {
                    _isMoving = true;
                }
            }
            else if (_isMoving)
            {
                _isMoving = false;
            }

            _lastPosition = transform.position;

            if (_isMoving == false)
            {
                // With _speed 1 the cosine completes one cycle every 2 seconds. Laughing
                // multiplies time by _laughingShakeSpeed, so the block quivers faster.
                float scalePhase = Mathf.Cos(Mathf.PI * _speed * Time.time * laughingSpeedMultiplier);

                // Maps a phase of 1..-1 to 0..1.5, so the bottom highlight grows while the top one
                // shrinks. For example, phase 1 with the default strengths gives a body scale of
                // offset.x+0.05 by offset.y-0.05, a top highlight of 1.05 and a bottom highlight
                // of 1.0.
                float negativeScalePhase = (1f - scalePhase) * 0.75f;

                _bodyRoot.localScale = new Vector3(_offsetScale.x + scalePhase * _strength.x, _offsetScale.y - scalePhase * _strength.y, 1f);

                _topCornerHighlight.localScale = new Vector3(1f + scalePhase * _relHighlightScale, 1f + scalePhase * _relHighlightScale, 1f);
                _bottomCornerHighlight.localScale = new Vector3(1f + negativeScalePhase * _relHighlightScale, 1f + negativeScalePhase * _relHighlightScale, 1f);
            }

            // The offset is used only for the normal face, shifting its bob relative to the body
            // bounce.
            float phaseOffset = 0f;

            if (_remainingLaughingTime <= 0f)
            {
                phaseOffset = _faceTimeOffset;
            }

            float movePhase = Mathf.Cos(Mathf.PI * _speed * (Time.time * laughingSpeedMultiplier + phaseOffset));

            if (_remainingLaughingTime > 0f)
            {
                // The mischievous face is held at the body's position minus its local offset, with
                // no bob.
                _mischievousFace.position = _body.position - _body.localPosition;
            }
            else
            {
                _normalFace.position = _body.position - _body.localPosition + new Vector3(0f, movePhase * _strength.y, 0f);
            }

            if (_leftDrop.gameObject.activeInHierarchy)
            {
                // t runs from 0 to 1 once per _dropStartToEndMoveDuration. off = sin(t·π) peaks at
                // t 0.5, so the drop bulges 0.1 outward mid-slide. Its scale, clamp01(off·2), is
                // full between about t 1/6 and t 5/6; for example, t 0.1 gives a scale of about
                // 0.62.
                float t = ((Time.time + _slimeDropsTimeOffset) % _dropStartToEndMoveDuration) / _dropStartToEndMoveDuration;
                float off = Mathf.Sin(t * Mathf.PI);
                Vector3 pos = Vector3.Lerp(_dropStart, _dropEnd, t);
                // Negating x mirrors the left drop to the opposite side.
                pos.x = -(pos.x + off * 0.1f);
                _leftDrop.localPosition = pos;
                // The angle goes from -_rotationAngle at t 0 to 0 at t 1; the right drop uses the
                // opposite sign.
                _leftDrop.localRotation = Quaternion.AngleAxis((t - 1f) * _rotationAngle, Vector3.forward);
                _leftDrop.localScale = Vector3.one * Mathf.Clamp01(off * 2f);
            }

            if (_rightDrop.gameObject.activeInHierarchy)
            {
                // Shifted half a cycle from the left drop, so the two alternate.
                float t = ((Time.time + _slimeDropsTimeOffset + _dropStartToEndMoveDuration / 2f) % _dropStartToEndMoveDuration) / _dropStartToEndMoveDuration;
                float off = Mathf.Sin(t * Mathf.PI);
                Vector3 pos = Vector3.Lerp(_dropStart, _dropEnd, t);
                pos.x = pos.x + off * 0.1f;
                _rightDrop.localPosition = pos;
                _rightDrop.localRotation = Quaternion.AngleAxis(-(t - 1f) * _rotationAngle, Vector3.forward);
                _rightDrop.localScale = Vector3.one * Mathf.Clamp01(off * 2f);
            }

            // The countdown runs after the animation, so the first laughing frame uses the full
            // duration. Reaching zero swaps the faces back.
            if (_remainingLaughingTime > 0f)
            {
                _remainingLaughingTime -= Time.deltaTime;

                if (_remainingLaughingTime <= 0f)
                {
                    _normalFace.gameObject.SetActive(true);
                    _mischievousFace.gameObject.SetActive(false);
                }
            }
        }

        private void BeatBasedActionManagerOnPuzzleTilesUpdateProgress(float progress)
        {
            // Progress below 0.85 sets state 1 and anything higher sets state 2; for example, 0.5
            // gives 1 and 0.9 gives 2.
            _moveState = progress < 0.85f ? 1 : 2;
        }

        /// <summary>
        /// A drop is shown only while the cell on that side is missing or empty, and is hidden once
        /// something occupies that cell. SetActive is called only when the state has to change.
        /// </summary>
        private void UpdateDropsVisibility()
        {
            if (_leftDrop.gameObject.activeInHierarchy)
            {
                if (_clusterable.Cell.Left?.Occupant != null)
                {
                    _leftDrop.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_clusterable.Cell.Left?.Occupant == null)
                {
                    _leftDrop.gameObject.SetActive(true);
                }
            }

            if (_rightDrop.gameObject.activeInHierarchy)
            {
                if (_clusterable.Cell.Right?.Occupant != null)
                {
                    _rightDrop.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_clusterable.Cell.Right?.Occupant == null)
                {
                    _rightDrop.gameObject.SetActive(true);
                }
            }
        }
    }
}
