// Stand-in for Unity's ParticleSystem.ShapeModule (UnityEngine engine stand-in): a view on its system's shape settings.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system)
            {
                _system = system;
            }

            public float radius
            {
                get => _system._shapeRadius;
                set => _system._shapeRadius = value;
            }
        }
    }
}
