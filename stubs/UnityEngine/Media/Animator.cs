// Stand-in for Unity's Animator (UnityEngine engine stand-in): plays no pictures, but sends the played state's clip events at their times.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's, this has no parameters or transitions: the state changes only through Play,
    /// or to the entry state replayed on enable.
    /// </summary>
    public class Animator : Behaviour
    {
        private RuntimeAnimatorController _controller;
        private AnimatorClip _clip;
        private float _time;
        private int _nextEvent;
        private int _playCount;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set => _controller = value;
        }

        public void Play(string stateName)
        {
            _playCount++;
            _time = 0f;
            _nextEvent = 0;
            _clip = null;
            if (_controller == null || !_controller.Clips.TryGetValue(stateName, out _clip))
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found: {stateName}");
            }
        }

        private void OnEnable()
        {
            if (_controller?.DefaultState != null)
            {
                Play(_controller.DefaultState);
            }
        }

        private void Update()
        {
            if (_clip == null) return;
            int playCount = _playCount;
            _time += Time.deltaTime;
            while (true)
            {
                float until = System.Math.Min(_time, _clip.Length);
                while (_nextEvent < _clip.Events.Count && _clip.Events[_nextEvent].Time <= until)
                {
                    var e = _clip.Events[_nextEvent++];
                    gameObject.SendMessage(e.Function, e.Argument);
                    if (playCount != _playCount || _clip == null) return;
                }
                if (_time < _clip.Length || !_clip.Loop || _clip.Length <= 0f) break;
                _time -= _clip.Length;
                _nextEvent = 0;
            }
            if (!_clip.Loop && _time >= _clip.Length) _clip = null;
        }
    }
}
