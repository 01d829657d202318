using OpenTK.Graphics.OpenGL4;

namespace NeonGeometry.Rendering;

/// <summary>
/// An offscreen target: a colour texture (16-bit float when hdr, so bright values survive for
/// bloom) and a depth buffer for the scene.
/// </summary>
public class Framebuffer : IDisposable
{
    private readonly int _handle;
    private readonly int _depthBuffer;
    private readonly bool _hdr;

    public int Width { get; private set; }
    public int Height { get; private set; }
    public int ColorTexture { get; }

    public Framebuffer(int width, int height, bool hdr)
    {
        _hdr = hdr;
        _handle = GL.GenFramebuffer();
        ColorTexture = GL.GenTexture();
        _depthBuffer = GL.GenRenderbuffer();
        // Resize allocates the storage and leaves the texture and renderbuffer bound.
        Resize(width, height);
        // Linear filtering lets the reduced bloom buffers be sampled smoothly at full size.
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, _handle);
        GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                                TextureTarget.Texture2D, ColorTexture, 0);
        GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment,
                                   RenderbufferTarget.Renderbuffer, _depthBuffer);
        BindDefault();
    }

    public void Bind() => GL.BindFramebuffer(FramebufferTarget.Framebuffer, _handle);

    public static void BindDefault() => GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

    /// <summary>Re-allocates the colour texture and depth buffer at the new size; contents are lost.</summary>
    public void Resize(int width, int height)
    {
        Width = width;
        Height = height;
        GL.BindTexture(TextureTarget.Texture2D, ColorTexture);
        GL.TexImage2D(TextureTarget.Texture2D, 0, _hdr ? PixelInternalFormat.Rgba16f : PixelInternalFormat.Rgba8,
                      width, height, 0, PixelFormat.Rgba, _hdr ? PixelType.Float : PixelType.UnsignedByte, IntPtr.Zero);
        GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _depthBuffer);
        GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent24, width, height);
    }

    public void Dispose()
    {
        GL.DeleteFramebuffer(_handle);
        GL.DeleteTexture(ColorTexture);
        GL.DeleteRenderbuffer(_depthBuffer);
        GC.SuppressFinalize(this);
    }
}
