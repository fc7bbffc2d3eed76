// Stand-in for Unity's LayerMask (UnityEngine engine stand-in): a bit mask of layers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int _mask;

        public int value
        {
            get => _mask;
            set => _mask = value;
        }
    }
}
