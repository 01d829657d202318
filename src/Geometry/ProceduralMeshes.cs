/*
 * Builds indexed meshes on the CPU as flat arrays of six floats per vertex, position then normal,
 * with uint indices. Most shapes are triangle lists, while the grid's indices pair up line
 * endpoints. Tori are a (majorSegs+1) by (minorSegs+1) vertex lattice whose last row and column
 * duplicate the first ones. The icosphere splits every edge of an icosahedron at a midpoint,
 * looked up in a cache shared by all faces of one subdivision level.
 */
namespace NeonGeometry.Geometry;

public static class ProceduralMeshes
{
    public static (float[] vertices, uint[] indices) CreateCube(float size = 1f)
    {
        // Half extents; each face has its own four vertices carrying the face normal, giving 24
        // vertices and hard edges.
        float s = size * 0.5f;
        var v = new float[] {
            -s,-s, s, 0f,0f, 1f,   s,-s, s, 0f,0f, 1f,   s, s, s, 0f,0f, 1f,  -s, s, s, 0f,0f, 1f,
             s,-s,-s, 0f,0f,-1f,  -s,-s,-s, 0f,0f,-1f,  -s, s,-s, 0f,0f,-1f,   s, s,-s, 0f,0f,-1f,
            -s, s, s, 0f,1f, 0f,   s, s, s, 0f,1f, 0f,   s, s,-s, 0f,1f, 0f,  -s, s,-s, 0f,1f, 0f,
            -s,-s,-s, 0f,-1f, 0f,  s,-s,-s, 0f,-1f,0f,   s,-s, s, 0f,-1f,0f,  -s,-s, s, 0f,-1f,0f,
             s,-s, s, 1f,0f, 0f,   s,-s,-s, 1f,0f, 0f,   s, s,-s, 1f,0f, 0f,   s, s, s, 1f,0f, 0f,
            -s,-s,-s, -1f,0f,0f,  -s,-s, s, -1f,0f,0f,  -s, s, s, -1f,0f,0f,  -s, s,-s, -1f,0f,0f,
        };
        // Two triangles per face, 0-1-2 and 2-3-0 within each block of four, 36 indices in all.
        var idx = new uint[] {
            0,1,2,2,3,0,  4,5,6,6,7,4,  8,9,10,10,11,8,
            12,13,14,14,15,12,16,17,18,18,19,16,20,21,22,22,23,20,
        };
        return (v, idx);
    }

    public static (float[] vertices, uint[] indices) CreateTorus(
        float majorRadius = 0.7f, float minorRadius = 0.2f,
        int majorSegs = 32, int minorSegs = 16)
    {
        var verts = new System.Collections.Generic.List<float>();
        var idx = new System.Collections.Generic.List<uint>();
        // Both loops include the end value, so the last ring and tube step repeat angle 2π at the
        // first positions; the defaults give 33 x 17 = 561 vertices.
        for (int i = 0; i <= majorSegs; i++)
        {
            float u = (float)i / majorSegs * MathF.PI * 2f;
            float cu = MathF.Cos(u), su = MathF.Sin(u);
            for (int j = 0; j <= minorSegs; j++)
            {
                float v = (float)j / minorSegs * MathF.PI * 2f;
                float cv = MathF.Cos(v), sv = MathF.Sin(v);
                // The tube circle of radius minorRadius is swept around the Y axis at majorRadius
                // in the XZ plane; the normal (cos v cos u, sin v, cos v sin u) is already unit
                // length whatever the radii.
                float x = (majorRadius + minorRadius * cv) * cu;
                float y = minorRadius * sv;
                float z = (majorRadius + minorRadius * cv) * su;
                float nx = cv * cu, ny = sv, nz = cv * su;
                verts.AddRange(new[] { x, y, z, nx, ny, nz });
            }
        }
        for (int i = 0; i < majorSegs; i++)
        for (int j = 0; j < minorSegs; j++)
        {
            // a and b are the same tube step j on neighbouring rings; the duplicated seam vertices
            // mean j+1 and i+1 need no wraparound, and the defaults give 32 x 16 x 2 = 1024
            // triangles.
            uint a = (uint)(i * (minorSegs + 1) + j);
            uint b = (uint)((i + 1) * (minorSegs + 1) + j);
            idx.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
        }
        return (verts.ToArray(), idx.ToArray());
    }

    public static (float[] vertices, uint[] indices) CreatePyramid(float size = 1f, float height = 1.2f)
    {
        float s = size * 0.5f;
        var verts = new System.Collections.Generic.List<float>();
        var idx = new System.Collections.Generic.List<uint>();
        float[][] basePts = {
            new[]{-s, 0f, -s}, new[]{s, 0f, -s}, new[]{s, 0f, s}, new[]{-s, 0f, s}
        };
        float[] apex = { 0f, height, 0f };

        // Each side face gets its own three vertices with a flat normal from the cross product ab
        // x ac; b comes before a around the base so that a, b, apex wind counter-clockwise seen
        // from outside.
        for (int i = 0; i < 4; i++)
        {
            var a = basePts[(i + 1) % 4];
            var b = basePts[i];
            var c = apex;
            var ab = new[] { b[0]-a[0], b[1]-a[1], b[2]-a[2] };
            var ac = new[] { c[0]-a[0], c[1]-a[1], c[2]-a[2] };
            float nx = ab[1]*ac[2]-ab[2]*ac[1], ny = ab[2]*ac[0]-ab[0]*ac[2], nz = ab[0]*ac[1]-ab[1]*ac[0];
            float len = MathF.Sqrt(nx*nx+ny*ny+nz*nz);
            nx/=len; ny/=len; nz/=len;

            // Six floats per vertex, so the float count divided by 6 is the next vertex index:
            // side faces take 0-2, 3-5, 6-8 and 9-11.
            uint baseVi = (uint)verts.Count / 6;
            verts.AddRange(new[] { a[0],a[1],a[2], nx,ny,nz });
            verts.AddRange(new[] { b[0],b[1],b[2], nx,ny,nz });
            verts.AddRange(new[] { c[0],c[1],c[2], nx,ny,nz });
            idx.AddRange(new[] { baseVi, baseVi+1, baseVi+2 });
        }
        // The base reuses the four corners with a downward normal as two triangles, giving 16
        // vertices and 18 indices in all.
        uint base0 = (uint)verts.Count / 6;
        foreach (var p in basePts)
            verts.AddRange(new[] { p[0],p[1],p[2], 0f,-1f,0f });
        idx.AddRange(new[] { base0,base0+1,base0+2, base0,base0+2,base0+3 });

        return (verts.ToArray(), idx.ToArray());
    }

    public static (float[] vertices, uint[] indices) CreateRing(
        float radius = 0.8f, float thickness = 0.03f, int segments = 48)
    {
        // A ring is a thin torus with a fixed eight-step tube cross-section.
        return CreateTorus(radius, thickness, segments, 8);
    }

    // facing-Z torus: Z matches torus axis, XY radius — for use with -scaleX
    public static (float[] vertices, uint[] indices) CreateTorusFacingZ(
        float majorRadius = 0.7f, float minorRadius = 0.2f,
        int majorSegs = 32, int minorSegs = 16)
    {
        var verts = new System.Collections.Generic.List<float>();
        var idx = new System.Collections.Generic.List<uint>();
        for (int i = 0; i <= majorSegs; i++)
        {
            float u = (float)i / majorSegs * MathF.PI * 2f;
            float cu = MathF.Cos(u), su = MathF.Sin(u);
            for (int j = 0; j <= minorSegs; j++)
            {
                float v = (float)j / minorSegs * MathF.PI * 2f;
                float cv = MathF.Cos(v), sv = MathF.Sin(v);
                // XY plane spans full torus, Z is tiny ring
                float x = (majorRadius + minorRadius * cv) * cu;
                // Same lattice as CreateTorus, but swept around the Z axis in the XY plane.
                float y = (majorRadius + minorRadius * cv) * su;
                float z = minorRadius * sv;
                float nx = cv * cu, ny = cv * su, nz = sv;
                verts.AddRange(new[] { x, y, z, nx, ny, nz });
            }
        }
        for (int i = 0; i < majorSegs; i++)
        for (int j = 0; j < minorSegs; j++)
        {
            uint a = (uint)(i * (minorSegs + 1) + j);
            uint b = (uint)((i + 1) * (minorSegs + 1) + j);
            // Within each triangle the vertex order is a, b, a+1 instead of a, a+1, b, the reverse
            // of CreateTorus.
            idx.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
        }
        return (verts.ToArray(), idx.ToArray());
    }

    public static (float[] vertices, uint[] indices) CreateGrid(int gridSize = 10, float spacing = 1f)
    {
        var verts = new System.Collections.Generic.List<float>();
        var idx = new System.Collections.Generic.List<uint>();
        uint vi = 0;
        // Lines span -half to +half with gridSize+1 of them along each axis; e.g. 10 gives 22
        // lines and 44 vertices, all with normal +Y.
        float half = gridSize * spacing * 0.5f;
        for (int i = 0; i <= gridSize; i++)
        {
            float t = -half + i * spacing;
            verts.AddRange(new[] { -half, 0f, t, 0f, 1f, 0f });
            verts.AddRange(new[] { half, 0f, t, 0f, 1f, 0f });
            // vi counts vertices added so far, two per line.
            idx.AddRange(new[] { vi, vi + 1 }); vi += 2;
            verts.AddRange(new[] { t, 0f, -half, 0f, 1f, 0f });
            verts.AddRange(new[] { t, 0f, half, 0f, 1f, 0f });
            idx.AddRange(new[] { vi, vi + 1 }); vi += 2;
        }
        return (verts.ToArray(), idx.ToArray());
    }

    public static (float[] vertices, uint[] indices) CreateIcosphere(float radius = 0.5f, int subdivisions = 1)
    {
        // t is the golden ratio; the twelve corners (±1, ±t, 0) and their cyclic permutations are
        // pushed onto a sphere of the given radius by Norm.
        float t = (1f + MathF.Sqrt(5f)) / 2f;
        var positions = new System.Collections.Generic.List<float[]>
        {
            Norm( [-1,t,0], radius), Norm([1,t,0], radius), Norm([-1,-t,0],radius),
            Norm([1,-t,0], radius),  Norm([0,-1,t],radius), Norm([0,1,t],  radius),
            Norm([0,-1,-t],radius),  Norm([0,1,-t],radius), Norm([t,0,-1], radius),
            Norm([t,0,1],  radius),  Norm([-t,0,-1],radius),Norm([-t,0,1], radius),
        };
        var faces = new System.Collections.Generic.List<int[]>
        {
            new[]{0,11,5},new[]{0,5,1},new[]{0,1,7},new[]{0,7,10},new[]{0,10,11},
            new[]{1,5,9},new[]{5,11,4},new[]{11,10,2},new[]{10,7,6},new[]{7,1,8},
            new[]{3,9,4},new[]{3,4,2},new[]{3,2,6},new[]{3,6,8},new[]{3,8,9},
            new[]{4,9,5},new[]{2,4,11},new[]{6,2,10},new[]{8,6,7},new[]{9,8,1},
        };
        // Each level replaces every triangle with four, so faces go 20, 80, 320; a fresh cache per
        // level lets neighbouring faces share each new midpoint within that level.
        for (int d = 0; d < subdivisions; d++)
        {
            var next = new System.Collections.Generic.List<int[]>();
            var cache = new System.Collections.Generic.Dictionary<long, int>();
            foreach (var f in faces)
            {
                int m01 = GetMidpoint(positions, cache, f[0], f[1], radius);
                int m12 = GetMidpoint(positions, cache, f[1], f[2], radius);
                int m20 = GetMidpoint(positions, cache, f[2], f[0], radius);
                // The three corner triangles and the centre triangle keep the winding of the
                // parent face.
                next.Add(new[]{f[0],m01,m20});
                next.Add(new[]{f[1],m12,m01});
                next.Add(new[]{f[2],m20,m12});
                next.Add(new[]{m01,m12,m20});
            }
            faces = next;
        }
        var verts = new float[positions.Count * 6];
        for (int i = 0; i < positions.Count; i++)
        {
            var p = positions[i];
            // Every position lies on the sphere around the origin, so the normal is the position
            // divided by its length.
            float len = MathF.Sqrt(p[0]*p[0]+p[1]*p[1]+p[2]*p[2]);
            verts[i*6]   = p[0]; verts[i*6+1] = p[1]; verts[i*6+2] = p[2];
            verts[i*6+3] = p[0]/len; verts[i*6+4] = p[1]/len; verts[i*6+5] = p[2]/len;
        }
        var idxArr = new uint[faces.Count * 3];
        for (int i = 0; i < faces.Count; i++)
        {
            idxArr[i*3]   = (uint)faces[i][0];
            idxArr[i*3+1] = (uint)faces[i][1];
            idxArr[i*3+2] = (uint)faces[i][2];
        }
        return (verts, idxArr);
    }

    private static float[] Norm(int[] v, float radius)
    {
        float len = MathF.Sqrt(v[0]*v[0]+v[1]*v[1]+v[2]*v[2]);
        return new[]{ v[0]/len*radius, v[1]/len*radius, v[2]/len*radius };
    }
    private static float[] Norm(float[] v, float radius)
    {
        float len = MathF.Sqrt(v[0]*v[0]+v[1]*v[1]+v[2]*v[2]);
        return new[]{ v[0]/len*radius, v[1]/len*radius, v[2]/len*radius };
    }
    private static int GetMidpoint(
        System.Collections.Generic.List<float[]> positions,
        System.Collections.Generic.Dictionary<long, int> cache,
        int i1, int i2, float radius)
    {
        // The smaller index goes in the high 32 bits and the larger in the low bits, so edges
        // (5,9) and (9,5) share the key 5<<32 + 9.
        long key = ((long)Math.Min(i1,i2) << 32) + Math.Max(i1,i2);
        if (cache.TryGetValue(key, out int found)) return found;
        var a = positions[i1]; var b = positions[i2];
        // The chord midpoint is pushed out to the sphere so new vertices keep the radius.
        var mid = Norm(new[]{ (a[0]+b[0])*0.5f, (a[1]+b[1])*0.5f, (a[2]+b[2])*0.5f }, radius);
        int midIndex = positions.Count;
        positions.Add(mid);
        cache[key] = midIndex;
        return midIndex;
    }
}
