/*
 * Moves the mentor between the tutorial position the scene gives it and a hidden offset from
 * there, easing over the move duration. Awake records that position and hides the mentor at once.
 * Appear and Disappear start a move only when visibility changes, and they replace any running
 * move. The mentor also appears on its own while a tutorial runs with the map tutorial finished,
 * unless Appear was already called.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    /// <summary>
    /// The mentor of the tutorials scene: it stands where the scene places it and comes in from aside for a tutorial.
    /// It comes in by itself for the tutorial of a puzzle nobody called it for (the first puzzle's).
    /// </summary>
    [DisallowMultipleComponent]
    public class MentorModel : MonoBehaviour
    {
        public enum AppearType
        {
            Tutorial
        }

        [SerializeField] private Vector3 _hiddenOffset = new Vector3(-8f, 0f, 0f);
        [SerializeField] private float _moveDuration = 1f;

        /// <summary>
        /// The most recently enabled mentor. It is cleared on disable only while it still points
        /// here, so another mentor's registration survives.
        /// </summary>
        public static MentorModel ActiveMentorModel;

        private Vector3 _tutorialPosition;
        private Tutorials _tutorials;
        private Coroutine _coroutine;
        private bool _visible;
        private bool _called;

        public bool AtTheTutorialPosition { get; private set; }
        public bool AppearAnimationFinished => AtTheTutorialPosition;
        public bool DisappearAnimationFinished { get; private set; } = true;

        public void Appear(AppearType appearType)
        {
            // The mark stops Update from calling Appear again. The appear type is not read.
            _called = true;
            MoveTo(true);
        }

        public void Disappear()
        {
            MoveTo(false);
        }

        private void Awake()
        {
            _tutorialPosition = transform.position;
            transform.position = _tutorialPosition + _hiddenOffset;
        }

        private void OnEnable()
        {
            ActiveMentorModel = this;
        }

        private void OnDisable()
        {
            if (ActiveMentorModel == this)
            {
                ActiveMentorModel = null;
            }
        }

        private void Start()
        {
            _tutorials = FindObjectOfType<Tutorials>();
        }

        private void Update()
        {
            if (!_called && _tutorials != null && _tutorials.IsRunning &&
                _tutorials.CurrentMapTutorialState == Tutorials.MapTutorialState.Finished)
            {
                Appear(AppearType.Tutorial);
            }
        }

        private void MoveTo(bool visible)
        {
            if (_visible == visible)
            {
                return;
            }

            _visible = visible;
            // Both flags stay false during the move and only its completion sets one, so callers
            // polling them wait until it ends.
            AtTheTutorialPosition = false;
            DisappearAnimationFinished = false;
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            // The move starts from the current position, so an interrupted move turns back from
            // where it stopped.
            var from = transform.position;
            var to = visible ? _tutorialPosition : _tutorialPosition + _hiddenOffset;
            // Smoothstep easing, slow at both ends. For example, f = 0.25 gives 0.15625 and f =
            // 0.5 gives 0.5.
            _coroutine = this.ExecuteOverTime(f => transform.position = Vector3.Lerp(from, to, f * f * (3f - 2f * f)), () =>
            {
                _coroutine = null;
                AtTheTutorialPosition = visible;
                DisappearAnimationFinished = !visible;
            }, _moveDuration);
        }
    }
}
