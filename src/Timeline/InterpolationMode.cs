/*
 * Declares three interpolation modes for the timeline namespace: Step, Linear and Smoothstep.
 */
namespace NeonGeometry.Timeline
{
    public enum InterpolationMode { Step, Linear, Smoothstep }
}
