// Stand-in-only (not Unity API): the host feeds the mouse, and gives Animators their clips.
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        public static void SetMousePosition(Vector2 position) => Input.mousePosition = position;

        public static void SetMouseButton(int button, bool down) => Input.SetMouseButton(button, down);

        // Adds a state to the animator's controller (shared by its clones, as a Unity controller asset is). Events are sent with
        // gameObject.SendMessage(function[, argument]) when the clip's time passes theirs; a looping clip sends them each loop.
        // The first state given is the entry state, played each time the Animator is enabled.
        public static void AddAnimatorClip(Animator animator, string stateName, float length, bool loop, params (string function, float time, object argument)[] events)
        {
            if (animator.runtimeAnimatorController == null)
            {
                animator.runtimeAnimatorController = new RuntimeAnimatorController { name = animator.name };
            }
            animator.runtimeAnimatorController.Clips[stateName] = new AnimatorClip(length, loop, events);
            animator.runtimeAnimatorController.DefaultState ??= stateName;
        }

        static partial void ResetMediaPart()
        {
            Input.Reset();
            Screen.Reset();
            RenderTexture.active = null;
        }
    }
}
