/*
 * Animates a camera against beat time from keyframes that stay sorted after every Add. Before the
 * first key or after the last one, Evaluate holds that key. Between keys it finds the surrounding
 * pair and eases the local fraction with smoothstep. Position is then blended by Catmull-Rom,
 * while target and field of view are blended linearly.
 */
using OpenTK.Mathematics;

namespace NeonGeometry.Core;

public struct CameraKeyframe
{
    public float   Beat;
    public Vector3 Position;
    public Vector3 Target;
    public float   Fov;

    public CameraKeyframe(float beat, Vector3 pos, Vector3 target, float fov = 60f)
    { Beat = beat; Position = pos; Target = target; Fov = fov; }
}

public class CameraPath
{
    private readonly List<CameraKeyframe> _keyframes = new();

    public CameraPath Add(float beat, Vector3 pos, Vector3 target, float fov = 60f)
    {
        _keyframes.Add(new CameraKeyframe(beat, pos, target, fov));
        _keyframes.Sort((a, b) => a.Beat.CompareTo(b.Beat));
        return this;
    }

    // Catmull-Rom interpolation between keyframes
    public (Vector3 position, Vector3 target, float fov) Evaluate(float beat)
    {
        if (_keyframes.Count == 0)
            return (new Vector3(0f, 2f, 5f), Vector3.Zero, 60f);
        if (beat <= _keyframes[0].Beat)
            return (_keyframes[0].Position, _keyframes[0].Target, _keyframes[0].Fov);
        if (beat >= _keyframes[^1].Beat)
            return (_keyframes[^1].Position, _keyframes[^1].Target, _keyframes[^1].Fov);

        // The clamps above put beat strictly inside the key range, so a segment with a.Beat <=
        // beat < b.Beat always exists, and t below never divides by zero, even when beats are
        // duplicated.
        int i = 0;
        for (; i < _keyframes.Count - 1; i++)
            if (beat >= _keyframes[i].Beat && beat < _keyframes[i+1].Beat) break;

        var a = _keyframes[i];
        var b = _keyframes[i + 1];
        // E.g. beat 3 between keys at 2 and 6 gives t = 0.25, which smoothstep turns into 0.15625.
        float t = (beat - a.Beat) / (b.Beat - a.Beat);
        t = t * t * (3f - 2f * t); // smooth step

        // Catmull-Rom for position
        Vector3 pos = CatmullRomPos(i, t);
        Vector3 aim = Vector3.Lerp(a.Target, b.Target, t);
        float   fov = MathHelper.Lerp(a.Fov, b.Fov, t);

        return (pos, aim, fov);
    }

    private Vector3 CatmullRomPos(int i, float t)
    {
        // Neighbour indices are clamped, so the first and last segments reuse an end key as the
        // missing control point.
        var p0 = _keyframes[Math.Max(0, i-1)].Position;
        var p1 = _keyframes[i].Position;
        var p2 = _keyframes[Math.Min(_keyframes.Count-1, i+1)].Position;
        var p3 = _keyframes[Math.Min(_keyframes.Count-1, i+2)].Position;
        float t2 = t*t, t3 = t2*t;
        return 0.5f * ((2*p1) + (-p0+p2)*t + (2*p0-5*p1+4*p2-p3)*t2 + (-p0+3*p1-3*p2+p3)*t3);
    }
}
