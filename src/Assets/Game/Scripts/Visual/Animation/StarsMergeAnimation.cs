/*
 * Animates star sprites that stream out from an origin point and spiral inward around this object.
 * Awake makes puzzle-count-minus-one stars from the template, with the template reused as element
 * 0, and gives each an orbit angle and radius. OnEnable resets their timers and puts them all at
 * _origin. LateUpdate then moves each star once its staggered delay has run out, so the animation
 * replays on each enable.
 */
using Assets.Game.Scripts.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Animation
{
    public class StarsMergeAnimation : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        [Range(1, 20)]
        private int _groupElementsCount = 5;
        [SerializeField]
        private float _durationPerStar = 1f;
        [SerializeField]
        private float _delayPerStar = 1f / 64;
        [SerializeField]
        private float _offScreenDistance = 15f;
        [SerializeField]
        private float _startDistance = 5f;
        [SerializeField]
        private float _rotationSpeed = 1f;
        [SerializeField]
        private float _attractionSpeed = 1f;
        [SerializeField]
        private GameObject _star;
        [SerializeField]
        private Transform _origin;

        private Star[] _stars;
        private float _angle;

        #endregion


        #region Unity

        private void Awake()
        {
            Create();
        }

        private void OnEnable()
        {
            Init();
        }

        private void LateUpdate()
        {
            var origin = _origin.position;
            origin.z = transform.position.z;
            // A fixed offset from the origin; the off-screen point slides toward it as a star's
            // progress grows.
            var endPoint = origin + new Vector3(5, -10, 0);

            var localVector = new Vector3(0, 0, 0);
            _angle += _rotationSpeed * Time.deltaTime;

            for (var i = 0; i < _stars.Length; i++)
            {
                var star = _stars[i];

                // A star stays in place until its delay counts down to zero.
                if (star.Delay > 0)
                {
                    star.Delay -= Time.deltaTime;
                    continue;
                }

                star.Time += Time.deltaTime;

                var t = star.Time / _durationPerStar;
                if (t > 1)
                {
                    t = 1;
                }
                // Equals 3t³ − 2t⁴, so t 0.5 gives 0.25 and t 1 gives 1; the orbit radius shrinks
                // from Distance to zero.
                var easedT = -t * t * (2 * t - 3) * t;

                var rotation = Quaternion.AngleAxis(_angle + star.Angle, Vector3.forward);
                localVector.y = star.Distance * (1 - easedT);

                var orbitPoint = rotation * localVector;
                var offScreenPoint = Vector3.Lerp(origin, endPoint, t);
                // Moves a fraction t·_attractionSpeed·Time.deltaTime of the way from the star's
                // current local position toward its orbit point, relative to this object.
                var dest = transform.position + Vector3.Lerp(star.Target.localPosition, orbitPoint, t * _attractionSpeed * Time.deltaTime);
                // The weight 1-(t-1)² is 0 at t 0, placing the star at the origin, and 1 at t 1,
                // placing it fully on its orbit destination.
                star.Target.position = Vector3.Lerp(offScreenPoint, dest, 1 - (t - 1) * (t - 1));
                star.Target.rotation = rotation;
            }
        }

        #endregion


        #region Methods

        private void Create()
        {
            var spriteRenderer = _star.GetComponent<SpriteRenderer>();
            Color.RGBToHSV(spriteRenderer.color, out var h, out var s, out var v);
            // Hue is jittered by ±0.02, value is raised by up to 0.02, and alpha is drawn from 0.5
            // to 1. The template and each clone get their own tint.
            var color = Color.HSVToRGB(h + Random.Range(-0.02f, 0.02f), s, v + Random.Range(0f, 0.02f));
            color.a = Random.Range(0.5f, 1.0f);
            spriteRenderer.color = color;

            var starsCount = GameSettings.PuzzleCollection.PuzzlesCount - 1;
            _stars = new Star[starsCount];

            for (var i = 1; i < starsCount; i++)
            {
                var newStar = Instantiate(_star, transform);

                // Angles are spread evenly; with 10 stars, each is 36 degrees from the next.
                var angle = (float)i / starsCount * 360;
                var deviation = Random.Range(0.5f, 1.0f);
                // Radii repeat in groups of _groupElementsCount. For example, with group 5, i 7,
                // deviation 0.8 and _startDistance 5, the radius is 0.8·3/5·5 = 2.4.
                var moveToPosition = deviation * (i % _groupElementsCount + 1) / _groupElementsCount * _startDistance;

                _stars[i] = new Star(newStar.transform, angle, moveToPosition);

                spriteRenderer = newStar.GetComponent<SpriteRenderer>();
                color = Color.HSVToRGB(h + Random.Range(-0.02f, 0.02f), s, v + Random.Range(0f, 0.02f));
                color.a = Random.Range(0.5f, 1.0f);
                spriteRenderer.color = color;
            }

            // The template takes angle 0 and the full start distance.
            _stars[0] = new Star(_star.transform, 0, _startDistance);
        }

        private void Init()
        {
            for (var i = 0; i < _stars.Length; i++)
            {
                // Start times are staggered by index; with the default 1/64 s, star 64 starts one
                // second after star 0.
                _stars[i].Delay = _delayPerStar * i;
                _stars[i].Time = 0;
                _stars[i].Target.position = _origin.position;
                _stars[i].Target.rotation = Quaternion.identity;
            }
            _angle = 0f;
        }

        #endregion


        #region Nested

        /// <summary>
        /// Holds per-star state. The orbit angle and radius are fixed at creation, while Delay and
        /// Time are reset by Init and advanced by LateUpdate.
        /// </summary>
        private class Star
        {
            public readonly Transform Target;
            public readonly float Angle;
            public readonly float Distance;

            public float Delay;
            public float Time;

            public Star(Transform target, float angle, float distance)
            {
                Target = target;
                Angle = angle;
                Distance = distance;
            }
        }

        #endregion
    }
}
