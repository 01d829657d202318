/*
 * Compiles vertex and fragment GLSL into shader objects, links them into one program and keeps
 * only the program handle. A compile or link failure throws InvalidOperationException carrying the
 * driver's info log. The setters look up each uniform's location by name on every call and write
 * to whichever program is current, so Use must come first.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;

namespace NeonGeometry.Rendering;

/// <summary>
/// A vertex and fragment shader compiled from GLSL text and linked into one program.
/// </summary>
public class ShaderProgram : IDisposable
{
    private readonly int _handle;

    public ShaderProgram(string vertexSource, string fragmentSource)
    {
        int vertex = Compile(ShaderType.VertexShader, vertexSource);
        int fragment = Compile(ShaderType.FragmentShader, fragmentSource);
        _handle = GL.CreateProgram();
        GL.AttachShader(_handle, vertex);
        GL.AttachShader(_handle, fragment);
        GL.LinkProgram(_handle);
        // The linked program keeps its own copy, so the shader objects can go.
        GL.DeleteShader(vertex);
        GL.DeleteShader(fragment);
        GL.GetProgram(_handle, GetProgramParameterName.LinkStatus, out int linked);
        if (linked == 0)
            throw new InvalidOperationException($"Shader program did not link: {GL.GetProgramInfoLog(_handle)}");
    }

    private static int Compile(ShaderType type, string source)
    {
        int shader = GL.CreateShader(type);
        GL.ShaderSource(shader, source);
        GL.CompileShader(shader);
        GL.GetShader(shader, ShaderParameter.CompileStatus, out int compiled);
        if (compiled == 0)
            throw new InvalidOperationException($"{type} did not compile: {GL.GetShaderInfoLog(shader)}");
        return shader;
    }

    public void Use() => GL.UseProgram(_handle);

    /// <summary>
    /// A name the program lacks, or one the compiler dropped as unused, gets location -1, and GL
    /// ignores uniform writes there, so a misspelt name fails silently.
    /// </summary>
    public void SetInt(string name, int value) => GL.Uniform1(GL.GetUniformLocation(_handle, name), value);
    public void SetFloat(string name, float value) => GL.Uniform1(GL.GetUniformLocation(_handle, name), value);
    public void SetVector2(string name, Vector2 value) => GL.Uniform2(GL.GetUniformLocation(_handle, name), value);
    public void SetVector3(string name, Vector3 value) => GL.Uniform3(GL.GetUniformLocation(_handle, name), value);
    /// <summary>
    /// Matrix4 is stored row-major and sent untransposed, so GLSL, which reads matrices by columns,
    /// sees its transpose.
    /// </summary>
    public void SetMatrix4(string name, Matrix4 value) => GL.UniformMatrix4(GL.GetUniformLocation(_handle, name), false, ref value);

    public void Dispose()
    {
        GL.DeleteProgram(_handle);
        GC.SuppressFinalize(this);
    }
}
