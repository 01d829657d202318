/*
 * Produces motion trails by keeping the previous frame's scene in its own HDR framebuffer.
 * ApplyTrail blends that stored image into the scene framebuffer with its colour scaled by decay.
 * CaptureScene copies a finished scene texture back into the store unchanged, so earlier frames
 * fade a little more on each cycle. Both draws share one embedded fragment shader and a fullscreen
 * triangle drawn from an empty vertex array.
 */
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using NeonGeometry.Rendering;

namespace NeonGeometry.Effects;

public class TrailPass : IDisposable
{
    private Framebuffer _trailFbo;
    private readonly ShaderProgram _copyShader;
    private readonly int _dummyVao;
    private static readonly string CopyFrag = @"#version 330 core
in vec2 vTexCoord;
uniform sampler2D uTexture;
uniform float uDecay;
out vec4 FragColor;
void main() {
    FragColor = texture(uTexture, vTexCoord) * vec4(vec3(uDecay), 1.0);
}";

    public TrailPass(string fullscreenVert, int width, int height)
    {
        _trailFbo = new Framebuffer(width, height, hdr: true);
        _copyShader = new ShaderProgram(fullscreenVert, CopyFrag);
        _dummyVao = GL.GenVertexArray();
        // Init to black
        _trailFbo.Bind();
        GL.Clear(ClearBufferMask.ColorBufferBit);
        Framebuffer.BindDefault();
    }

    public void Resize(int width, int height) => _trailFbo.Resize(width, height);

    /// <summary>Bind trail + decay into sceneFbo (call at start of scene render).</summary>
    public void ApplyTrail(Framebuffer sceneFbo, float decay)
    {
        // Decay at or below 0.01 skips the overlay, leaving the scene framebuffer as it was.
        if (decay <= 0.01f) return;

        // Copy trail into scene fbo with decay
        sceneFbo.Bind();
        // No depth test for trail overlay
        GL.DepthMask(false);
        // With depth off, the fullscreen triangle is neither rejected nor leaves depth that would
        // hide geometry drawn after it; depth test and writes are switched back on at the end
        // whatever their earlier state.
        GL.Disable(EnableCap.DepthTest);
        GL.Enable(EnableCap.Blend);
        // The shader scales only RGB, so stored alpha sets the blend weight; e.g. decay 0.9 with
        // alpha 1 replaces the scene pixel with 0.9 times the trail.
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);

        _copyShader.Use();
        _copyShader.SetInt("uTexture", 0);
        _copyShader.SetFloat("uDecay", decay);
        GL.ActiveTexture(TextureUnit.Texture0);
        GL.BindTexture(TextureTarget.Texture2D, _trailFbo.ColorTexture);
        GL.BindVertexArray(_dummyVao);
        GL.DrawArrays(PrimitiveType.Triangles, 0, 3);
        GL.BindVertexArray(0);

        GL.Disable(EnableCap.Blend);
        GL.DepthMask(true);
        GL.Enable(EnableCap.DepthTest);
    }

    /// <summary>Capture current scene into trail fbo.</summary>
    public void CaptureScene(int sceneTexture, int viewportWidth, int viewportHeight)
    {
        _trailFbo.Bind();
        GL.Viewport(0, 0, _trailFbo.Width, _trailFbo.Height);
        GL.Clear(ClearBufferMask.ColorBufferBit);
        _copyShader.Use();
        _copyShader.SetInt("uTexture", 0);
        // Decay 1 copies the scene unchanged, so darkening happens once per frame, in ApplyTrail.
        _copyShader.SetFloat("uDecay", 1f);
        GL.ActiveTexture(TextureUnit.Texture0);
        GL.BindTexture(TextureTarget.Texture2D, sceneTexture);
        GL.BindVertexArray(_dummyVao);
        GL.DrawArrays(PrimitiveType.Triangles, 0, 3);
        GL.BindVertexArray(0);
        Framebuffer.BindDefault();
    }

    public void Dispose()
    {
        _trailFbo.Dispose();
        _copyShader.Dispose();
        GL.DeleteVertexArray(_dummyVao);
        GC.SuppressFinalize(this);
    }
}
