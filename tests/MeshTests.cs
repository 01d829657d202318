/*
 * Checks the procedural meshes through their raw arrays: each vertex is six floats, a position
 * then a unit normal, and the indices list triangles, or line pairs for the grid. For each shape
 * the test compares counts, requires each normal to point away from a centre, and requires each
 * triangle to wind counter-clockwise as seen from its first vertex's normal.
 */
using NeonGeometry.Geometry;
using Xunit;

namespace NeonGeometry.Tests;

public class MeshTests
{
    /// <summary>
    /// The torus counts fit a 33 × 17 vertex grid of 32 × 16 quads, two triangles each: 32 × 16 × 6
    /// = 3072. The ring's counts fit 49 × 9 vertices over 48 × 8 quads.
    /// </summary>
    public static TheoryData<string, int, int> Shapes => new()
    {
        { "cube", 24, 36 }, { "torus", 33 * 17, 3072 }, { "pyramid", 16, 18 }, { "ring", 49 * 9, 48 * 8 * 6 },
        { "torusFacingZ", 33 * 17, 3072 }, { "icosphere", 42, 80 * 3 },
    };

    [Theory, MemberData(nameof(Shapes))]
    public void Shape_HasItsCountsAndUnitNormalsAndWindingPointingOut(string shape, int vertexCount, int indexCount)
    {
        var (vertices, indices) = shape switch
        {
            "cube" => ProceduralMeshes.CreateCube(),
            "torus" => ProceduralMeshes.CreateTorus(),
            "pyramid" => ProceduralMeshes.CreatePyramid(),
            "ring" => ProceduralMeshes.CreateRing(),
            "torusFacingZ" => ProceduralMeshes.CreateTorusFacingZ(),
            _ => ProceduralMeshes.CreateIcosphere(),
        };
        Assert.Equal(vertexCount * 6, vertices.Length);
        Assert.Equal(indexCount, indices.Length);
        Assert.All(indices, i => Assert.InRange(i, 0u, (uint)vertexCount - 1));

        for (int v = 0; v < vertexCount; v++)
        {
            float[] p = vertices[(v * 6)..(v * 6 + 3)], n = vertices[(v * 6 + 3)..(v * 6 + 6)];
            Assert.Equal(1f, MathF.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]), 4);
            // The centre is the shape's middle, or for a torus the nearest point of its tube's centre circle.
            float[] centre = shape switch
            {
                "torus" or "ring" => Scale([p[0], 0f, p[2]], shape == "ring" ? 0.8f : 0.7f),
                "torusFacingZ" => Scale([p[0], p[1], 0f], 0.7f),
                "pyramid" => [0f, 0.6f, 0f],
                _ => [0f, 0f, 0f],
            };
            Assert.True(n[0] * (p[0] - centre[0]) + n[1] * (p[1] - centre[1]) + n[2] * (p[2] - centre[2]) > 0f,
                        $"{shape} vertex {v} has a normal pointing in");
        }
        // Each triangle winds counter-clockwise seen from the side its normals face, as culling expects.
        for (int t = 0; t < indices.Length; t += 3)
        {
            int a = (int)indices[t] * 6, b = (int)indices[t + 1] * 6, c = (int)indices[t + 2] * 6;
            float ux = vertices[b] - vertices[a], uy = vertices[b + 1] - vertices[a + 1], uz = vertices[b + 2] - vertices[a + 2];
            float vx = vertices[c] - vertices[a], vy = vertices[c + 1] - vertices[a + 1], vz = vertices[c + 2] - vertices[a + 2];
            // This is the cross product of edges a→b and a→c, dotted with vertex a's normal. A
            // positive value means the triangle winds counter-clockwise seen from the normal's
            // side.
            float facing = (uy * vz - uz * vy) * vertices[a + 3] + (uz * vx - ux * vz) * vertices[a + 4] + (ux * vy - uy * vx) * vertices[a + 5];
            Assert.True(facing > 0f, $"{shape} triangle {t / 3} winds clockwise seen from outside");
        }
    }

    /// <summary>
    /// Divides each part by the vector's length over the target length. For example, (3, 0, 4)
    /// scaled to 0.7 gives (0.42, 0, 0.56).
    /// </summary>
    private static float[] Scale(float[] v, float length)
    {
        float l = MathF.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]) / length;
        return [v[0] / l, v[1] / l, v[2] / l];
    }

    [Fact]
    public void Grid_IsLinePairsAlongEachAxis()
    {
        var (vertices, indices) = ProceduralMeshes.CreateGrid();
        // The 44 indices make 22 line segments, checked two indices at a time.
        Assert.Equal(44, vertices.Length / 6);
        Assert.Equal(44, indices.Length);
        for (int i = 0; i < indices.Length; i += 2)
        {
            int a = (int)indices[i] * 6, b = (int)indices[i + 1] * 6;
            // Each line runs from -5 to 5 along one axis, at a fixed place on the other.
            bool alongX = vertices[a + 2] == vertices[b + 2] && vertices[a] == -5f && vertices[b] == 5f;
            bool alongZ = vertices[a] == vertices[b] && vertices[a + 2] == -5f && vertices[b + 2] == 5f;
            Assert.True(alongX || alongZ, $"line {i / 2}");
        }
    }
}
