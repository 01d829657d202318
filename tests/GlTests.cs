/*
 * Runs the bloom and trail passes, shader compilation and the whole window on a real GL context.
 * One hidden 64-pixel window is shared by the "GL" collection, and each test makes its context
 * current before drawing. The pass tests draw a square into an HDR framebuffer, run a pass and
 * read single pixels back as floats.
 */
using NeonGeometry.Effects;
using NeonGeometry.Rendering;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using Xunit;

namespace NeonGeometry.Tests;

/// <summary>One hidden window whose GL context the tests of this collection share.</summary>
public sealed class GlWindow : IDisposable
{
    public const int Size = 64;
    public GameWindow Window { get; } = new(GameWindowSettings.Default,
        new NativeWindowSettings { ClientSize = new Vector2i(Size, Size), StartVisible = false });

    public void Dispose() => Window.Dispose();
}

[CollectionDefinition("GL")]
public class GlCollection : ICollectionFixture<GlWindow>;

[Collection("GL")]
public class GlPassTests
{
    private static readonly string Fullscreen = Shader("fullscreen.vert");

    /// <summary>
    /// xUnit builds a new instance for each test, so the shared context is made current on the
    /// thread that runs that test before any GL call.
    /// </summary>
    public GlPassTests(GlWindow gl) => gl.Window.MakeCurrent();

    /// <summary>Fills the framebuffer with a square of the given brightness in its middle, black around it.</summary>
    private static void DrawSquare(Framebuffer target, float brightness)
    {
        // A fragment is inside when both coordinates are within 6 of 32; with pixel centres at
        // half values, that covers pixels 26 to 37 on each axis.
        using var shader = new ShaderProgram(Fullscreen, @"#version 330 core
uniform float uBrightness;
out vec4 FragColor;
void main() {
    bool inside = all(lessThan(abs(gl_FragCoord.xy - 32.0), vec2(6.0)));
    FragColor = vec4(vec3(inside ? uBrightness : 0.0), 1.0);
}");
        // No vertex buffer is attached, so the three vertices get their positions from the vertex
        // shader alone. The empty array exists only because a core profile needs one bound to
        // draw.
        int vao = GL.GenVertexArray();
        target.Bind();
        GL.Viewport(0, 0, target.Width, target.Height);
        shader.Use();
        shader.SetFloat("uBrightness", brightness);
        GL.BindVertexArray(vao);
        GL.DrawArrays(PrimitiveType.Triangles, 0, 3);
        GL.DeleteVertexArray(vao);
    }

    /// <summary>The red channel of one pixel of what is bound.</summary>
    private static float Red(int x, int y)
    {
        var pixel = new float[4];
        // Reads from whatever framebuffer is bound at the time, so callers bind the target first
        // or read what the last pass left bound.
        GL.ReadPixels(x, y, 1, 1, PixelFormat.Rgba, PixelType.Float, pixel);
        return pixel[0];
    }

    private static BloomPass NewBloom() => new(Fullscreen, Shader("bloom_extract.frag"), Shader("blur.frag"),
                                               Shader("bloom_combine.frag"), GlWindow.Size, GlWindow.Size);

    private static string Shader(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Shaders", name));

    [Fact]
    public void Bloom_GlowsAroundPixelsOverTheThresholdOnly()
    {
        using var scene = new Framebuffer(GlWindow.Size, GlWindow.Size, hdr: true);
        using var bloom = NewBloom();
        DrawSquare(scene, 4f);
        bloom.Render(scene.ColorTexture, 1f, GlWindow.Size, GlWindow.Size);
        Assert.True(Red(32, 32) > 0.9f);
        // Pixel 41 is four columns past the square's last column, 37, so any light there comes
        // from the glow.
        Assert.True(Red(41, 32) > 0.05f, "just outside the square is lit by the glow");
        Assert.True(Red(2, 2) < 0.01f, "far from the square stays black");

        // Under the threshold the scene comes out as it went in, with no glow added.
        DrawSquare(scene, 0.5f);
        bloom.Render(scene.ColorTexture, 1f, GlWindow.Size, GlWindow.Size);
        Assert.Equal(0.5f, Red(32, 32), 2);
        Assert.Equal(0f, Red(41, 32), 3);
    }

    [Fact]
    public void Trail_FadesTheCapturedSceneByDecay_AndNotAtAllBelowTheCutoff()
    {
        using var scene = new Framebuffer(GlWindow.Size, GlWindow.Size, hdr: true);
        using var target = new Framebuffer(GlWindow.Size, GlWindow.Size, hdr: true);
        using var trail = new TrailPass(Fullscreen, GlWindow.Size, GlWindow.Size);
        DrawSquare(scene, 1f);
        trail.CaptureScene(scene.ColorTexture, GlWindow.Size, GlWindow.Size);

        target.Bind();
        GL.Clear(ClearBufferMask.ColorBufferBit);
        // The target is cleared first so only the trail shows. Decay 0.5 leaves the square dimmed
        // to between 0.05 and 0.9, and the black border stays 0.
        trail.ApplyTrail(target, 0.5f);
        float faded = Red(32, 32);
        Assert.InRange(faded, 0.05f, 0.9f);
        Assert.Equal(0f, Red(2, 2));

        target.Bind();
        GL.Clear(ClearBufferMask.ColorBufferBit);
        // At decay 0.01, under the cutoff, the captured square leaves no trace.
        trail.ApplyTrail(target, 0.01f);
        Assert.Equal(0f, Red(32, 32));
        // ApplyTrail left the depth test on for a scene; the full-screen draws of the other tests want it off.
        GL.Disable(EnableCap.DepthTest);
    }

    [Fact]
    public void ShaderProgram_ThrowsWithTheGlLogOnASyntaxError()
    {
        var error = Assert.Throws<InvalidOperationException>(() => new ShaderProgram(Fullscreen, "#version 330 core\nvoid main() { oops }"));
        // The exception message carries the GL compile log, which names the error.
        Assert.Contains("error", error.Message);
    }
}

[Collection("GL")]
public class StartTests
{
    /// <summary>
    /// Passes 120 bpm and a start of 0.5 s, then counts each frame after the base class has drawn
    /// it.
    /// </summary>
    private class CountingWindow(string song) : NeonWindow(song, 120f, 0.5f)
    {
        public int Frames;

        protected override void OnRenderFrame(FrameEventArgs args)
        {
            base.OnRenderFrame(args);
            Frames++;
        }
    }

    [Fact]
    public void Window_DrawsFromTheStartSecondsUntilTheSongsEndThenClosesItself()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        using var window = new CountingWindow(AudioPlayerTests.WriteWav(1.5f));
        window.Run();
        // Starting at 0.5 s leaves 1 s of the 1.5 s song, so the window stays open about that
        // long. The 20 s ceiling leaves room for slow startup.
        Assert.InRange(clock.Elapsed.TotalSeconds, 0.9, 20);
        Assert.True(window.Frames > 1);
    }

    [Fact]
    public void Main_WithNoSongOrAMissingOne_PrintsUsageAndFails()
    {
        Assert.Equal(1, Program.Main([]));
        Assert.Equal(1, Program.Main(["no-such-song.wav"]));
    }
}
