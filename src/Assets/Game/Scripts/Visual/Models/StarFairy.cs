/*
 * Animates a hovering character in edit mode as well as in play. Awake optionally applies initial
 * transform values, collects the orientation helpers and caches the z depths of the root, face and
 * glasses, and OnEnable resets the speed and the animation clock. Each Update measures how far the
 * object moved since the last frame and keeps a decaying peak of that speed. The peak damps the
 * noise-driven hover and the body rocking and widens the body elements. Update then shifts and
 * scales the face parts toward a look target and can ease the whole transform toward a control
 * handle.
 */
using Assets.Game.Scripts.GameLogic.GameInstaller;
using Assets.Utilities.Attributes;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [ExecuteInEditMode]
    public class StarFairy : MonoBehaviour
    {
        [SerializeField]
        private Transform _root;
        [SerializeField]
        private float _animationSpeed = 1f;
        [SerializeField]
        private float _hoverRange = 1f;

        [Header("Body")]
        [SerializeField]
        private Transform _body;
        [SerializeField]
        private float _maxRotationSpeed = 1f;
        [SerializeField]
        private float _maxRotationAngle;
        [SerializeField]
        private Transform[] _bodyElements;
        [SerializeField]
        private float _idleWidth;
        /// <summary>
        /// Speed in units per second at which the movement effect is full; measured speed is
        /// divided by it and capped at 1.
        /// </summary>
        [SerializeField]
        [Range(1f, 1000f)]
        private float _speedEffectThreshold;
        [SerializeField]
        [Assets.Utilities.Attributes.Min(0.0001f)]
        private float _elementsLatitude = 10f;
        
        [Header("Face")]
        [SerializeField]
        private Transform _faceShape;
        [SerializeField]
        private float _faceDistance;
        [SerializeField]
        private float _faceScale;

        [SerializeField]
        private Transform _faceElements;
        [SerializeField]
        private float _faceElementsDistance;
        [SerializeField]
        private float _faceElementsScale;

        [SerializeField]
        private Transform _glasses;
        [SerializeField]
        private float _glassesDistance;
        [SerializeField]
        private float _glassesScale;

        /// <summary>
        /// Distance at which the look effect peaks; a target farther away is treated as exactly
        /// this far.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        private float _maxRange = 0.001f;
        [SerializeField]
        private Transform _lookTarget;

        [Header("Control")]
        [SerializeField]
        [Assets.Utilities.Attributes.Min(0.001f)]
        private float _transformAdaptationSpeed = 1f;
        [SerializeField]
        private Transform _transformHandle;
        [SerializeField]
        private bool _followControlHandle;

        [Header("Init Values")]
        [SerializeField]
        private bool _useInitialValues;
        [SerializeField]
        private Vector3 _initPosition = Vector3.zero;
        [SerializeField]
        private Vector3 _initScale = Vector3.one;
        [SerializeField]
        private float _initRotation;

        private CompensateOrientationOverTime[] _orientationHelper;

        /// <summary>
        /// The hover and look offsets overwrite x and y each frame and restore these cached z
        /// values, so the layering stays as authored.
        /// </summary>
        private float _rootLocalZ;
        private float _faceShapeLocalZ;
        private float _faceElementsLocalZ;
        private float _glassesLocalZ;
        private float _animationTime = 0;

        private Vector3 _lastPosition;
        /// <summary>
        /// Movement factor from 0 to 1 that holds the highest recent speed and then decays.
        /// </summary>
        private float _fSpeed;
        /// <summary>
        /// Last value sent to the orientation helpers; Update compares it with _elementsLatitude to
        /// catch changes.
        /// </summary>
        private float _currentElementsLatitude;

        private void Awake()
        {
            if (_useInitialValues)
            {
                transform.position = _initPosition;
                transform.localScale = _initScale;
                transform.rotation = Quaternion.AngleAxis(_initRotation, Vector3.forward);
            }

            _orientationHelper = GetComponentsInChildren<CompensateOrientationOverTime>(true);

            _rootLocalZ = _root != null ? _root.localPosition.z : 0f;
            _faceShapeLocalZ = _faceShape != null ? _faceShape.localPosition.z : 0f;
            _faceElementsLocalZ = _faceElements != null ? _faceElements.localPosition.z : 0f;
            _glassesLocalZ = _glasses != null ? _glasses.localPosition.z : 0f;
        }

        private void OnEnable()
        {
            _animationTime = 0;
            _lastPosition = transform.position;
            _fSpeed = 0f;

            // _fSpeed was just reset to 0, so this sets every body element to the idle width.
            Vector3 vScale = new Vector3(Mathf.Lerp(_idleWidth, 1f, _fSpeed), 1f, 1f);
            for (int i = 0; i < _bodyElements.Length; i++)
            {
                _bodyElements[i].localScale = vScale;
            }

            for (int i = 0; i < _orientationHelper.Length; i++)
            {
                _orientationHelper[i].MaxDistanceToTheStartPoint = _elementsLatitude;
            }

            _currentElementsLatitude = _elementsLatitude;
        }

        private void Update()
        {
            if (System.Math.Abs(_currentElementsLatitude - _elementsLatitude) > 0.0001f)
            {
                for (int i = 0; i < _orientationHelper.Length; i++)
                {
                    _orientationHelper[i].MaxDistanceToTheStartPoint = _elementsLatitude;
                }

                _currentElementsLatitude = _elementsLatitude;
            }

            if (_root == null)
            {
                return;
            }

            // For example, a move of 0.5 units in 0.02 seconds is 25 units per second, and with a
            // threshold of 50 the factor is 0.5.
            float fCurSpeed = Vector3.Distance(_lastPosition, transform.position) / Time.deltaTime / _speedEffectThreshold;
            if (fCurSpeed > 1f) fCurSpeed = 1f;
            // The factor only rises here and falls through the decay at the end of Update, giving
            // a quick attack and a gradual release.
            if (fCurSpeed > _fSpeed) _fSpeed = fCurSpeed;

            // At full movement this is 0, which stops both the rocking and the hover.
            var fReducedSpeed = 1f - _fSpeed;

            if (_body != null)
            {
                _animationTime += _animationSpeed * Time.deltaTime;

                var angle = Mathf.Sin(_animationTime * _maxRotationSpeed) * _maxRotationAngle * fReducedSpeed;
                _body.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

                // Perlin noise of roughly 0 to 1 is recentred and doubled to about -1 to 1, then
                // scaled by the hover range, with separate noise axes for x and y.
                _root.localPosition = new Vector3((Mathf.PerlinNoise(_animationTime, 0f) - 0.5f) * 2f * _hoverRange * fReducedSpeed, (Mathf.PerlinNoise(0f, _animationTime) - 0.5f) * 2f * _hoverRange * fReducedSpeed, _rootLocalZ);

                if (_fSpeed > 0f)
                {
                    // Width runs from _idleWidth at rest to 1 at full speed; e.g. an idle width of
                    // 0.6 at factor 0.5 gives 0.8.
                    Vector3 vScale = new Vector3(Mathf.Lerp(_idleWidth, 1f, _fSpeed), 1f, 1f);
                    for (int i = 0; i < _bodyElements.Length; i++)
                    {
                        _bodyElements[i].localScale = vScale;
                    }
                }
            }

            if (_lookTarget != null)
            {
                // A child target is read in local space and is itself clamped; any other target is
                // measured in world space from this object.
                if (_lookTarget.parent == transform)
                {
                    LookAtLocalTarget();
                }
                else
                {
                    LookAtWorldTarget();
                }
            }

            if (_followControlHandle && _transformHandle != null)
            {
                transform.position = Vector3.Lerp(transform.position, _transformHandle.position, _transformAdaptationSpeed * Time.deltaTime);
                transform.rotation = Quaternion.Lerp(transform.rotation, _transformHandle.rotation, _transformAdaptationSpeed * Time.deltaTime);
                transform.localScale = Vector3.Lerp(transform.localScale, _transformHandle.localScale, _transformAdaptationSpeed * Time.deltaTime);
            }

            // Recorded after the handle follow, so movement caused by the handle counts toward the
            // next frame's speed.
            _lastPosition = transform.position;
            // With a factor of 10 times the frame time, about a sixth of the remaining speed is
            // removed each frame at 60 frames per second.
            _fSpeed = Mathf.Lerp(_fSpeed, 0f, 10f * Time.deltaTime);
        }

        private void LookAtLocalTarget()
        {
            float sqrLength = _lookTarget.localPosition.sqrMagnitude;
            float sqrMaxRange = _maxRange * _maxRange;
            Vector3 nLook = _lookTarget.localPosition.normalized;
            if (sqrLength > sqrMaxRange)
            {
                // The child target itself is moved back onto the range limit, so it cannot stay
                // beyond it.
                _lookTarget.localPosition = nLook * _maxRange;
                sqrLength = sqrMaxRange;
            }
            // f is the squared share of the range from 0 to 1, and fX and fY are per-axis shares;
            // e.g. with range 2 and the target at (1, 0, 0), f is 0.25, fX is 0.5 and fY is 0.
            float f = sqrLength / sqrMaxRange;
            float fX = Mathf.Abs(_lookTarget.localPosition.x / _maxRange);
            float fY = Mathf.Abs(_lookTarget.localPosition.y / _maxRange);

            SetLookDirection(nLook, f, fX, fY);
        }

        private void LookAtWorldTarget()
        {
            Vector3 look = _lookTarget.position - transform.position;
            float sqrLength = look.sqrMagnitude;
            float sqrMaxRange = _maxRange * _maxRange;
            Vector3 nLook = look.normalized;
            if (sqrLength > sqrMaxRange)
            {
                // Only the local copy is clamped, and the world target stays where it is.
                look = nLook * _maxRange;
                sqrLength = sqrMaxRange;
            }
            float f = sqrLength / sqrMaxRange;
            float fX = Mathf.Abs(look.x / _maxRange);
            float fY = Mathf.Abs(look.y / _maxRange);

            SetLookDirection(nLook, f, fX, fY);
        }

        private void SetLookDirection(Vector3 nLook, float f, float fX, float fY)
        {
            if (_faceShape != null)
            {
                Vector3 vFace = nLook * (_faceDistance * f);
                vFace.z = _faceShapeLocalZ;
                _faceShape.localPosition = vFace;
                // Face width blends from 1 at the centre to _faceScale at full range.
                _faceShape.localScale = new Vector3(Mathf.Lerp(1f, _faceScale, f), 1f, 1f);

                if (nLook != Vector3.zero)
                {
                    // Vector3.Angle returns 0 to 180, so directions below the root's right axis
                    // are mirrored into 180 to 360; e.g. straight down gives 90, which becomes
                    // 270.
                    float fAngle = Vector3.Angle(_root.right, nLook);
                    if (Vector3.Dot(_root.up, nLook) < 0)
                    {
                        fAngle = 360 - fAngle;
                    }

                    _faceShape.localRotation = Quaternion.AngleAxis(fAngle, Vector3.forward);
                }
            }

            if (_faceElements != null)
            {
                Vector3 vFaceElements = nLook * (_faceElementsDistance * f);
                vFaceElements.z = _faceElementsLocalZ;
                _faceElements.localPosition = vFaceElements;
                // Each axis changes by the square of its own share, so a target at half range
                // along x applies a quarter of the x scale change and none in y.
                _faceElements.localScale = new Vector3(Mathf.Lerp(1f, _faceElementsScale, fX * fX), Mathf.Lerp(1f, _faceElementsScale, fY * fY), 1f);
            }

            if (_glasses != null)
            {
                Vector3 vGlasses = nLook * (_glassesDistance * f);
                vGlasses.z = _glassesLocalZ;
                _glasses.localPosition = vGlasses;
                _glasses.localScale = new Vector3(Mathf.Lerp(1f, _glassesScale, fX * fX), Mathf.Lerp(1f, _glassesScale, fY * fY), 1f);
            }
        }
    }
}
