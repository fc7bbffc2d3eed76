// Stand-in for Unity's Keyframe (UnityEngine engine stand-in): one key of an AnimationCurve.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unlike Unity's Keyframe, there are no weights or weighted mode, so every key is
        /// unweighted.
        /// </summary>
        private float _time;
        private float _value;
        private float _inTangent;
        private float _outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            _time = time;
            _value = value;
            _inTangent = inTangent;
            _outTangent = outTangent;
        }

        public float time
        {
            get => _time;
            set => _time = value;
        }

        public float value
        {
            get => _value;
            set => _value = value;
        }

        public float inTangent
        {
            get => _inTangent;
            set => _inTangent = value;
        }

        public float outTangent
        {
            get => _outTangent;
            set => _outTangent = value;
        }
    }
}
