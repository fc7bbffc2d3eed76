/*
 * Shows the credits content and slides it from the start height to the end height over the
 * duration. Then it hides the content and calls done.
 */
using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// The credits rolling up the screen after the final puzzle.
    /// </summary>
    [DisallowMultipleComponent]
    public class Credits : MonoBehaviour
    {
        [SerializeField] private Transform _content;
        [SerializeField] private float _startY = -6f;
        [SerializeField] private float _endY = 6f;
        [SerializeField] private float _duration = 20f;

        private static Credits _instance;

        public static Credits Instance => _instance != null ? _instance : (_instance = FindObjectOfType<Credits>());

        public void Play(Action done)
        {
            _content.gameObject.SetActive(true);
            this.ExecuteOverTime(f =>
            {
                var position = _content.localPosition;
                // Only y changes. Lerp clamps the factor, so y stays between start and end. For
                // example, a factor of 0.5 gives 0 for the default heights of -6 and 6.
                position.y = Mathf.Lerp(_startY, _endY, f);
                _content.localPosition = position;
            }, () =>
            {
                _content.gameObject.SetActive(false);
                done?.Invoke();
            }, _duration);
        }
    }
}
