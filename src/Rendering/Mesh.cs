/*
 * Uploads one interleaved vertex array and one uint index array into GPU buffers recorded in a
 * vertex array object, then draws them with a single indexed call. The constructor binds the VAO
 * before the buffers and attribute pointers, so the VAO captures the index buffer and both
 * attribute layouts; Draw only has to rebind it.
 */
using OpenTK.Graphics.OpenGL4;

namespace NeonGeometry.Rendering;

/// <summary>
/// A ProceduralMeshes shape on the GPU: six floats a vertex, position at location 0 and normal at
/// location 1, drawn as triangles or, for the grid, as lines.
/// </summary>
public class Mesh : IDisposable
{
    /// <summary>
    /// Each vertex takes 24 bytes, so the normal at location 1 starts 12 bytes in.
    /// </summary>
    private const int Stride = 6 * sizeof(float);
    private readonly int _vao;
    private readonly int _vertexBuffer;
    private readonly int _indexBuffer;
    private readonly int _indexCount;
    private readonly PrimitiveType _primitive;

    public Mesh((float[] vertices, uint[] indices) mesh, PrimitiveType primitive = PrimitiveType.Triangles)
    {
        // DrawElements is given the index count, not the vertex count.
        _indexCount = mesh.indices.Length;
        _primitive = primitive;
        _vao = GL.GenVertexArray();
        GL.BindVertexArray(_vao);
        _vertexBuffer = GL.GenBuffer();
        GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexBuffer);
        GL.BufferData(BufferTarget.ArrayBuffer, mesh.vertices.Length * sizeof(float), mesh.vertices, BufferUsageHint.StaticDraw);
        _indexBuffer = GL.GenBuffer();
        GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexBuffer);
        GL.BufferData(BufferTarget.ElementArrayBuffer, mesh.indices.Length * sizeof(uint), mesh.indices, BufferUsageHint.StaticDraw);
        GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, Stride, 0);
        GL.EnableVertexAttribArray(0);
        GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, Stride, 3 * sizeof(float));
        GL.EnableVertexAttribArray(1);
        // Unbinding the VAO keeps later element-buffer binds from replacing this mesh's recorded
        // index buffer.
        GL.BindVertexArray(0);
    }

    public void Draw()
    {
        GL.BindVertexArray(_vao);
        GL.DrawElements(_primitive, _indexCount, DrawElementsType.UnsignedInt, 0);
        GL.BindVertexArray(0);
    }

    public void Dispose()
    {
        GL.DeleteBuffer(_vertexBuffer);
        GL.DeleteBuffer(_indexBuffer);
        GL.DeleteVertexArray(_vao);
        GC.SuppressFinalize(this);
    }
}
