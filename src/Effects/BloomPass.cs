/*
 * Adds a bloom glow to a scene texture in three stages. Bright parts are drawn into an HDR
 * framebuffer at three quarters of the viewport size. They are then blurred by alternating
 * horizontal and vertical passes between two more framebuffers of that size. Finally they are
 * combined with the original scene into the target framebuffer. Every stage draws a three-vertex
 * fullscreen triangle from an empty vertex array, so the vertex shader passed in must produce its
 * positions without vertex attributes. Resize keeps the working buffers at that ratio when the
 * viewport changes.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using NeonGeometry.Rendering;

namespace NeonGeometry.Effects;

public class BloomPass : IDisposable
{
    private readonly ShaderProgram _extractShader;
    private readonly ShaderProgram _blurShader;
    private readonly ShaderProgram _combineShader;
    private Framebuffer _extractFbo;
    private Framebuffer _blurPingFbo;
    private Framebuffer _blurPongFbo;
    private readonly int _dummyVao;

    public BloomPass(string fullscreenVert, string extractFrag,
                     string blurFrag, string combineFrag,
                     int width, int height)
    {
        _extractShader = new ShaderProgram(fullscreenVert, extractFrag);
        _blurShader    = new ShaderProgram(fullscreenVert, blurFrag);
        _combineShader = new ShaderProgram(fullscreenVert, combineFrag);
        // Integer maths: 1920x1080 gives 1440x810.
        int w = width * 3 / 4, h = height * 3 / 4;
        _extractFbo  = new Framebuffer(w, h, hdr: true);
        _blurPingFbo = new Framebuffer(w, h, hdr: true);
        _blurPongFbo = new Framebuffer(w, h, hdr: true);
        // Need a VAO bound for draw calls even with no vertex data (fullscreen triangle)
        _dummyVao = GL.GenVertexArray();
    }

    public void Resize(int width, int height)
    {
        int w = width * 3/4, h = height * 3/4;
        _extractFbo.Resize(w, h);
        _blurPingFbo.Resize(w, h);
        _blurPongFbo.Resize(w, h);
    }

    public void Render(int sceneTexture, float bloomIntensity,
                        int viewportW, int viewportH,
                        float threshold = 0.6f,
                        int blurPasses = 3,
                        int targetFbo = 0)
    {
        // Extract bright pixels
        _extractFbo.Bind();
        GL.Viewport(0, 0, _extractFbo.Width, _extractFbo.Height);
        GL.Clear(ClearBufferMask.ColorBufferBit);
        _extractShader.Use();
        _extractShader.SetInt("uScene", 0);
        _extractShader.SetFloat("uThreshold", threshold);
        GL.ActiveTexture(TextureUnit.Texture0);
        GL.BindTexture(TextureTarget.Texture2D, sceneTexture);
        DrawFullscreenTriangle();

        // Ping-pong blur
        bool horizontal = true;
        // One texel size serves every blur pass because all three working framebuffers are created
        // and resized with the same size.
        Vector2 texelSize = new(1f / _extractFbo.Width, 1f / _extractFbo.Height);

        _blurShader.Use();
        _blurShader.SetInt("uImage", 0);
        _blurShader.SetVector2("uTexelSize", texelSize);

        int currentTexture = _extractFbo.ColorTexture;
        // Each requested pass makes two draws, horizontal into ping and then vertical into pong,
        // each reading the previous output, so the loop ends on pong; with blurPasses 0 the
        // unblurred extract is combined directly.
        for (int i = 0; i < blurPasses * 2; i++)
        {
            Framebuffer target = horizontal ? _blurPingFbo : _blurPongFbo;
            target.Bind();
            GL.Viewport(0, 0, target.Width, target.Height);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            _blurShader.SetInt("uHorizontal", horizontal ? 1 : 0);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, currentTexture);
            DrawFullscreenTriangle();
            currentTexture = target.ColorTexture;
            horizontal = !horizontal;
        }

        // Combine scene + bloom to the target
        GL.BindFramebuffer(FramebufferTarget.Framebuffer, targetFbo);
        GL.Viewport(0, 0, viewportW, viewportH);
        GL.Clear(ClearBufferMask.ColorBufferBit);
        _combineShader.Use();
        _combineShader.SetInt("uScene", 0);
        _combineShader.SetInt("uBloom", 1);
        _combineShader.SetFloat("uBloomIntensity", bloomIntensity);
        GL.ActiveTexture(TextureUnit.Texture0);
        GL.BindTexture(TextureTarget.Texture2D, sceneTexture);
        GL.ActiveTexture(TextureUnit.Texture1);
        // currentTexture now holds the last blur output, sampled as uBloom on unit 1.
        GL.BindTexture(TextureTarget.Texture2D, currentTexture);
        DrawFullscreenTriangle();
    }

    private void DrawFullscreenTriangle()
    {
        GL.BindVertexArray(_dummyVao);
        GL.DrawArrays(PrimitiveType.Triangles, 0, 3);
        GL.BindVertexArray(0);
    }

    public void Dispose()
    {
        _extractShader.Dispose();
        _blurShader.Dispose();
        _combineShader.Dispose();
        _extractFbo.Dispose();
        _blurPingFbo.Dispose();
        _blurPongFbo.Dispose();
        GL.DeleteVertexArray(_dummyVao);
        GC.SuppressFinalize(this);
    }
}
