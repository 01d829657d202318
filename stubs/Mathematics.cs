// Stand-in for OpenTK 4's OpenTK.Mathematics, which NuGet doesn't serve: the members this project
// calls, with OpenTK's row-vector convention (the same as System.Numerics, which Matrix4 hands on to).
using N = System.Numerics;

namespace OpenTK.Mathematics;

public struct Vector2(float x, float y)
{
    public float X = x, Y = y;
}

public struct Vector2i(int x, int y)
{
    public int X = x, Y = y;
}

public struct Vector3(float x, float y, float z)
{
    public float X = x, Y = y, Z = z;

    public static readonly Vector3 Zero = new(0f, 0f, 0f);
    public static readonly Vector3 UnitY = new(0f, 1f, 0f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 v) => new(-v.X, -v.Y, -v.Z);
    public static Vector3 operator *(Vector3 v, float s) => new(v.X * s, v.Y * s, v.Z * s);
    public static Vector3 operator *(float s, Vector3 v) => v * s;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

    internal readonly N.Vector3 ToNumerics() => new(X, Y, Z);
}

public struct Vector4
{
    public float X, Y, Z, W;
}

public static class MathHelper
{
    public static float Lerp(float start, float end, float t) => start + (end - start) * t;
    public static float DegreesToRadians(float degrees) => degrees * MathF.PI / 180f;
}

/// <summary>A 4x4 matrix stored row-major; its only field is the System.Numerics matrix, which GL uploads as is.</summary>
public struct Matrix4
{
    private N.Matrix4x4 _m;

    private Matrix4(N.Matrix4x4 m) => _m = m;

    public static Matrix4 CreateTranslation(float x, float y, float z) => new(N.Matrix4x4.CreateTranslation(x, y, z));
    public static Matrix4 CreateScale(float scale) => new(N.Matrix4x4.CreateScale(scale));
    public static Matrix4 CreateRotationX(float angle) => new(N.Matrix4x4.CreateRotationX(angle));
    public static Matrix4 CreateRotationY(float angle) => new(N.Matrix4x4.CreateRotationY(angle));
    public static Matrix4 CreatePerspectiveFieldOfView(float fovy, float aspect, float near, float far)
        => new(N.Matrix4x4.CreatePerspectiveFieldOfView(fovy, aspect, near, far));
    public static Matrix4 LookAt(Vector3 eye, Vector3 target, Vector3 up)
        => new(N.Matrix4x4.CreateLookAt(eye.ToNumerics(), target.ToNumerics(), up.ToNumerics()));
    public static Matrix4 operator *(Matrix4 a, Matrix4 b) => new(a._m * b._m);
}
