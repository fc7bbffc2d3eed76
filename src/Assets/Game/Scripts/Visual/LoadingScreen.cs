using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// The boot screen: plays the splash image and stays until the game shows its first screen
    /// (and until the tutorial of the first puzzle is over), then fades out the loading theme.
    /// </summary>
    [DisallowMultipleComponent]
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private SplashImage _splashImage;
        [SerializeField] private Tutorials _tutorials;

        public static bool IsActive { get; private set; }

        private void Awake()
        {
            IsActive = true;
        }

        private void Start()
        {
            StartCoroutine(Execute());
        }

        private void OnDestroy()
        {
            IsActive = false;
        }

        private IEnumerator Execute()
        {
            var splashDone = _splashImage == null;
            if (!splashDone)
            {
                _splashImage.Play(() => splashDone = true);
            }

            var playerInput = GameplayFrame.Instance.PlayerInput;
            yield return new WaitUntil(() => splashDone &&
                                             playerInput.InputScheme != PlayerInput.InputSchemes.Undefined &&
                                             (_tutorials == null || !_tutorials.IsRunning));

            var loadingScreenTheme = FindObjectOfType<LoadingScreenTheme>();
            if (loadingScreenTheme != null)
            {
                loadingScreenTheme.FadeOut();
            }

            IsActive = false;
            gameObject.SetActive(false);
        }
    }
}
