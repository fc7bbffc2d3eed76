// Stand-in for Unity's ParticleSystem.Particle (UnityEngine engine stand-in): one kept particle.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct Particle
        {
            public float remainingLifetime { get; set; }

            public Color32 startColor { get; set; }

            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
        }
    }
}
