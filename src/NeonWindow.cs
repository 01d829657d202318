/*
 * Turns a song into a beat-driven animation. OnLoad opens and seeks the audio, lays four camera
 * keys across the song's length in beats, and builds the meshes, shader program and offscreen
 * passes before playback starts. Each frame reads the audio clock into Timing and closes the
 * window once playback reaches the duration. Otherwise it draws seven shapes into the HDR scene
 * target, sized and turned by kick, snare, sway and phase, then hands the scene's colour texture
 * to the trail capture and the bloom pass before swapping buffers. Resize and key events adjust
 * the targets and playback, and OnUnload releases everything.
 */
using NeonGeometry.Core;
using NeonGeometry.Effects;
using NeonGeometry.Geometry;
using NeonGeometry.Rendering;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.Desktop;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace NeonGeometry;

/// <summary>
/// Plays the song and draws the shapes each frame, moved by the song's beat, through the camera
/// path, the trails and the bloom; closes when the song ends.
/// </summary>
public class NeonWindow : GameWindow
{
    private const float TrailDecay = 0.85f;
    private readonly string _songPath;
    private readonly float _startSeconds;
    private readonly AudioPlayer _audio = new();
    private readonly Timing _timing;
    private readonly CameraPath _camera = new();
    /// <summary>
    /// These stay null until OnLoad assigns them, so rendering, resizing and unloading all rely on
    /// OnLoad having run first.
    /// </summary>
    private Mesh _cube = null!, _torus = null!, _pyramid = null!, _ring = null!, _torusFacingZ = null!, _grid = null!, _icosphere = null!;
    private ShaderProgram _sceneShader = null!;
    private Framebuffer _scene = null!;
    private TrailPass _trail = null!;
    private BloomPass _bloom = null!;

    public NeonWindow(string songPath, float bpm, float startSeconds)
        : base(GameWindowSettings.Default, new NativeWindowSettings { ClientSize = new Vector2i(1280, 720), Title = "Neon Geometry" })
    {
        _songPath = songPath;
        _startSeconds = startSeconds;
        _timing = new Timing(bpm);
    }

    protected override void OnLoad()
    {
        base.OnLoad();
        _audio.Load(_songPath);
        _audio.SeekTo(_startSeconds);
        // This is the song's length in beats, used as the last camera key so the path spans the
        // whole song; if Duration is 180 and BeatsPerSecond is 2, the keys fall at beats 0, 120,
        // 240 and 360.
        float beats = _audio.Duration * _timing.BeatsPerSecond;
        // The middle two keys pass a fourth value, 70 and 55, which the first and last keys leave
        // to CameraPath.
        _camera.Add(0f, new Vector3(0f, 2f, 9f), Vector3.Zero)
               .Add(beats / 3f, new Vector3(7f, 3f, 4f), Vector3.Zero, 70f)
               .Add(beats * 2f / 3f, new Vector3(-6f, 1f, 5f), new Vector3(0f, 0.5f, 0f), 55f)
               .Add(beats, new Vector3(0f, 7f, 7f), Vector3.Zero);

        _cube = new Mesh(ProceduralMeshes.CreateCube());
        _torus = new Mesh(ProceduralMeshes.CreateTorus());
        _pyramid = new Mesh(ProceduralMeshes.CreatePyramid());
        _ring = new Mesh(ProceduralMeshes.CreateRing());
        _torusFacingZ = new Mesh(ProceduralMeshes.CreateTorusFacingZ());
        // The grid's indices are read in pairs as line segments, not as triangles.
        _grid = new Mesh(ProceduralMeshes.CreateGrid(), PrimitiveType.Lines);
        _icosphere = new Mesh(ProceduralMeshes.CreateIcosphere());

        // The trail and bloom passes share one full-screen vertex shader source.
        string fullscreen = Shader("fullscreen.vert");
        _sceneShader = new ShaderProgram(Shader("scene.vert"), Shader("scene.frag"));
        // The target is created at the window's size at load; OnResize keeps it and both passes
        // matched to later sizes.
        _scene = new Framebuffer(ClientSize.X, ClientSize.Y, hdr: true);
        _trail = new TrailPass(fullscreen, ClientSize.X, ClientSize.Y);
        _bloom = new BloomPass(fullscreen, Shader("bloom_extract.frag"), Shader("blur.frag"),
                               Shader("bloom_combine.frag"), ClientSize.X, ClientSize.Y);
        // Playback starts last, so loading doesn't eat into the song.
        _audio.Play();
    }

    /// <summary>
    /// Shader files are looked up in a Shaders folder beside the program's binaries, not in the
    /// working directory; a missing one makes File.ReadAllText throw during OnLoad.
    /// </summary>
    private static string Shader(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Shaders", name));

    protected override void OnRenderFrame(FrameEventArgs args)
    {
        base.OnRenderFrame(args);
        // The song's clock, never wall time, keeps the picture locked to the audio.
        _timing.Update(_audio.ElapsedSeconds);
        // This is checked after Timing is updated; once the end is reached the frame is neither
        // drawn nor swapped.
        if (_audio.ElapsedSeconds >= _audio.Duration)
        {
            Close();
            return;
        }
        int width = ClientSize.X, height = ClientSize.Y;
        var (eye, target, fov) = _camera.Evaluate(_timing.BeatPosition);

        // The clear comes before ApplyTrail, which is handed the bound scene target, and both come
        // before any shape, so the shapes are drawn over whatever ApplyTrail leaves.
        _scene.Bind();
        GL.Viewport(0, 0, width, height);
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        // Also turns the depth test on for the shapes.
        _trail.ApplyTrail(_scene, TrailDecay);

        // The scene program must be in use before the uniform setters below and in Draw, because
        // GL writes uniforms to the current program.
        _sceneShader.Use();
        _sceneShader.SetMatrix4("uView", Matrix4.LookAt(eye, target, Vector3.UnitY));
        // The field of view arrives in degrees, and the aspect ratio is recomputed from the
        // current size every frame, with depth kept between 0.1 and 100.
        _sceneShader.SetMatrix4("uProjection", Matrix4.CreatePerspectiveFieldOfView(
            MathHelper.DegreesToRadians(fov), width / (float)height, 0.1f, 100f));
        _sceneShader.SetVector3("uEye", eye);
        float kick = _timing.Kick(), snare = _timing.Snare(), sway = _timing.Sway(0.25f);
        // One unit of phase is a full turn: a phase of 0.25 gives π/2, a quarter turn.
        float spin = _timing.Phase() * MathF.PI * 2f;
        // The grid brightens with the kick: at a kick of 0.5 its colour becomes (0.15, 0.45,
        // 0.75).
        Draw(_grid, Matrix4.CreateTranslation(0f, -1.5f, 0f), new Vector3(0.1f, 0.3f, 0.5f) * (1f + kick));
        Draw(_icosphere, Matrix4.CreateScale(1.5f + 0.5f * kick), new Vector3(1f, 0.2f, 0.8f));
        Draw(_ring, Matrix4.CreateScale(1.6f + 0.4f * kick) * Matrix4.CreateRotationX(spin), new Vector3(1f, 0.6f, 0.1f));
        Draw(_torus, Matrix4.CreateRotationX(sway) * Matrix4.CreateTranslation(0f, 2f, 0f), new Vector3(0.2f, 1f, 0.4f));
        Draw(_torusFacingZ, Matrix4.CreateScale(3f + snare) * Matrix4.CreateTranslation(0f, 0f, -3f), new Vector3(0.2f, 0.5f, 1f));
        // Matrices compose in row-vector order, so the leftmost applies first: the cube is scaled,
        // turned about the Y axis while still at the origin, then moved to x = -3. Putting the
        // translation first would swing it in a circle around the origin instead.
        Draw(_cube, Matrix4.CreateScale(0.8f + 0.4f * snare) * Matrix4.CreateRotationY(spin) * Matrix4.CreateTranslation(-3f, 0f, 0f),
             new Vector3(0.1f, 0.9f, 1f));
        // The pyramid spins opposite to the cube and rides up and down with sway, sitting 0.5
        // below centre when sway is zero.
        Draw(_pyramid, Matrix4.CreateRotationY(-spin) * Matrix4.CreateTranslation(3f, sway - 0.5f, 0f), new Vector3(1f, 0.9f, 0.1f));
        // The passes draw full-screen triangles, which the scene's depth buffer must not clip.
        GL.Disable(EnableCap.DepthTest);

        // The finished scene texture goes to the trail capture before the bloom pass reads the
        // same texture; the bloom's second argument rises with the kick, giving 1.3 at a kick of
        // 0.5.
        _trail.CaptureScene(_scene.ColorTexture, width, height);
        _bloom.Render(_scene.ColorTexture, 0.8f + kick, width, height);
        SwapBuffers();
    }

    /// <summary>
    /// This sets only this shape's model matrix and colour; view, projection and eye stay as set
    /// for the frame.
    /// </summary>
    private void Draw(Mesh mesh, Matrix4 model, Vector3 color)
    {
        _sceneShader.SetMatrix4("uModel", model);
        _sceneShader.SetVector3("uColor", color);
        mesh.Draw();
    }

    protected override void OnResize(ResizeEventArgs e)
    {
        base.OnResize(e);
        // The viewport is also reset every frame, but the offscreen targets change size only here,
        // and resizing the scene target drops its contents.
        GL.Viewport(0, 0, e.Width, e.Height);
        _scene.Resize(e.Width, e.Height);
        _trail.Resize(e.Width, e.Height);
        _bloom.Resize(e.Width, e.Height);
    }

    protected override void OnKeyDown(KeyboardKeyEventArgs e)
    {
        base.OnKeyDown(e);
        switch (e.Key)
        {
            case Keys.Escape: Close(); break;
            case Keys.Space: if (_audio.IsPlaying) _audio.Stop(); else _audio.Play(); break;
            case Keys.Up: _audio.Volume += 0.1f; break;
            case Keys.Down: _audio.Volume -= 0.1f; break;
        }
    }

    protected override void OnUnload()
    {
        // GL objects are deleted here while the context is still current; the window itself is
        // destroyed afterwards, when Program's using statement disposes it.
        _audio.Dispose();
        foreach (var mesh in new[] { _cube, _torus, _pyramid, _ring, _torusFacingZ, _grid, _icosphere })
            mesh.Dispose();
        _sceneShader.Dispose();
        _scene.Dispose();
        _trail.Dispose();
        _bloom.Dispose();
        base.OnUnload();
    }
}
