/*
 * Mutable value type holding one particle's position, velocity, color, size and life values.
 */
using OpenTK.Mathematics;

namespace NeonGeometry.Scenes
{
    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector4 Color;
        public float Size;
        public float Life;
        public float MaxLife;
    }
}
