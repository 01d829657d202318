// Stand-in for OpenTK 4's OpenTK.Graphics.OpenGL4, which NuGet doesn't serve: the GL calls and enum
// members this project uses, each handing on to Silk.NET.OpenGL, bound to the current context.
using Silk.NET.OpenGL;
using OpenTK.Mathematics;

namespace OpenTK.Graphics.OpenGL4;

public enum ClearBufferMask { DepthBufferBit = 0x100, ColorBufferBit = 0x4000 }
public enum EnableCap { DepthTest = 0x0B71, Blend = 0x0BE2 }
public enum BlendingFactor { SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303 }
public enum PrimitiveType { Lines = 0x0001, Triangles = 0x0004 }
public enum TextureUnit { Texture0 = 0x84C0, Texture1 = 0x84C1 }
public enum TextureTarget { Texture2D = 0x0DE1 }
public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
public enum TextureMinFilter { Linear = 0x2601 }
public enum TextureMagFilter { Linear = 0x2601 }
public enum TextureWrapMode { ClampToEdge = 0x812F }
public enum PixelInternalFormat { Rgba8 = 0x8058, Rgba16f = 0x881A }
public enum PixelFormat { Rgba = 0x1908 }
public enum PixelType { UnsignedByte = 0x1401, Float = 0x1406 }
public enum FramebufferTarget { Framebuffer = 0x8D40 }
public enum FramebufferAttachment { ColorAttachment0 = 0x8CE0, DepthAttachment = 0x8D00 }
public enum RenderbufferTarget { Renderbuffer = 0x8D41 }
public enum RenderbufferStorage { DepthComponent24 = 0x81A6 }
public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }
public enum ShaderParameter { CompileStatus = 0x8B81 }
public enum GetProgramParameterName { LinkStatus = 0x8B82 }
public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
public enum BufferUsageHint { StaticDraw = 0x88E4 }
public enum VertexAttribPointerType { Float = 0x1406 }
public enum DrawElementsType { UnsignedInt = 0x1405 }

public static unsafe class GL
{
    /// <summary>
    /// OpenTK's GL is loaded by its window through an IBindingsContext. Here MakeCurrent passes
    /// GLFW's glfwGetProcAddress to LoadBindings, and the resulting Silk.NET object in this one
    /// static field serves every call until the next MakeCurrent replaces it.
    /// </summary>
    private static Silk.NET.OpenGL.GL _api = null!;

    /// <summary>Binds the calls to the context that is current, from its GetProcAddress.</summary>
    internal static void LoadBindings(Func<string, nint> getProcAddress) => _api = Silk.NET.OpenGL.GL.GetApi(getProcAddress);

    public static void Viewport(int x, int y, int width, int height) => _api.Viewport(x, y, (uint)width, (uint)height);
    public static void Clear(ClearBufferMask mask) => _api.Clear((uint)mask);
    public static void Enable(EnableCap cap) => _api.Enable((GLEnum)cap);
    public static void Disable(EnableCap cap) => _api.Disable((GLEnum)cap);
    public static void DepthMask(bool flag) => _api.DepthMask(flag);
    public static void BlendFunc(BlendingFactor src, BlendingFactor dst) => _api.BlendFunc((GLEnum)src, (GLEnum)dst);
    public static void ReadPixels(int x, int y, int width, int height, PixelFormat format, PixelType type, float[] pixels)
        => _api.ReadPixels<float>(x, y, (uint)width, (uint)height, (GLEnum)format, (GLEnum)type, pixels.AsSpan());

    public static int GenVertexArray() => (int)_api.GenVertexArray();
    public static void BindVertexArray(int array) => _api.BindVertexArray((uint)array);
    public static void DeleteVertexArray(int array) => _api.DeleteVertexArray((uint)array);
    public static void DrawArrays(PrimitiveType mode, int first, int count) => _api.DrawArrays((GLEnum)mode, first, (uint)count);
    public static void DrawElements(PrimitiveType mode, int count, DrawElementsType type, int offset)
        => _api.DrawElements((GLEnum)mode, (uint)count, (GLEnum)type, (void*)offset);
    public static int GenBuffer() => (int)_api.GenBuffer();
    public static void BindBuffer(BufferTarget target, int buffer) => _api.BindBuffer((GLEnum)target, (uint)buffer);
    public static void BufferData<T>(BufferTarget target, int size, T[] data, BufferUsageHint usage) where T : unmanaged
    {
        fixed (T* p = data) _api.BufferData((GLEnum)target, (nuint)size, p, (GLEnum)usage);
    }
    public static void DeleteBuffer(int buffer) => _api.DeleteBuffer((uint)buffer);
    public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, int offset)
        => _api.VertexAttribPointer((uint)index, size, (GLEnum)type, normalized, (uint)stride, (void*)offset);
    public static void EnableVertexAttribArray(int index) => _api.EnableVertexAttribArray((uint)index);

    public static void ActiveTexture(TextureUnit unit) => _api.ActiveTexture((GLEnum)unit);
    public static int GenTexture() => (int)_api.GenTexture();
    public static void BindTexture(TextureTarget target, int texture) => _api.BindTexture((GLEnum)target, (uint)texture);
    public static void DeleteTexture(int texture) => _api.DeleteTexture((uint)texture);
    public static void TexParameter(TextureTarget target, TextureParameterName name, int value)
        => _api.TexParameter((GLEnum)target, (GLEnum)name, value);
    public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height,
                                  int border, PixelFormat format, PixelType type, IntPtr pixels)
        => _api.TexImage2D((GLEnum)target, level, (int)internalFormat, (uint)width, (uint)height, border, (GLEnum)format, (GLEnum)type, (void*)pixels);

    public static int GenFramebuffer() => (int)_api.GenFramebuffer();
    public static void BindFramebuffer(FramebufferTarget target, int framebuffer) => _api.BindFramebuffer((GLEnum)target, (uint)framebuffer);
    public static void DeleteFramebuffer(int framebuffer) => _api.DeleteFramebuffer((uint)framebuffer);
    public static void FramebufferTexture2D(FramebufferTarget target, FramebufferAttachment attachment, TextureTarget texTarget, int texture, int level)
        => _api.FramebufferTexture2D((GLEnum)target, (GLEnum)attachment, (GLEnum)texTarget, (uint)texture, level);
    public static int GenRenderbuffer() => (int)_api.GenRenderbuffer();
    public static void BindRenderbuffer(RenderbufferTarget target, int renderbuffer) => _api.BindRenderbuffer((GLEnum)target, (uint)renderbuffer);
    public static void DeleteRenderbuffer(int renderbuffer) => _api.DeleteRenderbuffer((uint)renderbuffer);
    public static void RenderbufferStorage(RenderbufferTarget target, RenderbufferStorage format, int width, int height)
        => _api.RenderbufferStorage((GLEnum)target, (GLEnum)format, (uint)width, (uint)height);
    public static void FramebufferRenderbuffer(FramebufferTarget target, FramebufferAttachment attachment, RenderbufferTarget rbTarget, int renderbuffer)
        => _api.FramebufferRenderbuffer((GLEnum)target, (GLEnum)attachment, (GLEnum)rbTarget, (uint)renderbuffer);

    public static int CreateShader(ShaderType type) => (int)_api.CreateShader((GLEnum)type);
    public static void ShaderSource(int shader, string source) => _api.ShaderSource((uint)shader, source);
    public static void CompileShader(int shader) => _api.CompileShader((uint)shader);
    public static void GetShader(int shader, ShaderParameter name, out int value) => _api.GetShader((uint)shader, (GLEnum)name, out value);
    public static string GetShaderInfoLog(int shader) => _api.GetShaderInfoLog((uint)shader);
    public static void DeleteShader(int shader) => _api.DeleteShader((uint)shader);
    public static int CreateProgram() => (int)_api.CreateProgram();
    public static void AttachShader(int program, int shader) => _api.AttachShader((uint)program, (uint)shader);
    public static void LinkProgram(int program) => _api.LinkProgram((uint)program);
    public static void GetProgram(int program, GetProgramParameterName name, out int value) => _api.GetProgram((uint)program, (GLEnum)name, out value);
    public static string GetProgramInfoLog(int program) => _api.GetProgramInfoLog((uint)program);
    public static void UseProgram(int program) => _api.UseProgram((uint)program);
    public static void DeleteProgram(int program) => _api.DeleteProgram((uint)program);
    public static int GetUniformLocation(int program, string name) => _api.GetUniformLocation((uint)program, name);
    public static void Uniform1(int location, int value) => _api.Uniform1(location, value);
    public static void Uniform1(int location, float value) => _api.Uniform1(location, value);
    public static void Uniform2(int location, Vector2 value) => _api.Uniform2(location, value.X, value.Y);
    public static void Uniform3(int location, Vector3 value) => _api.Uniform3(location, value.X, value.Y, value.Z);
    public static void UniformMatrix4(int location, bool transpose, ref Matrix4 matrix)
    {
        fixed (Matrix4* p = &matrix) _api.UniformMatrix4(location, 1, transpose, (float*)p);
    }
}
