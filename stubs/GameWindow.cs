// Stand-in for OpenTK 4's OpenTK.Windowing (not served by NuGet): a GLFW window with a 3.3 core
// context, through Debian's libglfw3, and the members and events this project uses of it.
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Common;
using OpenTK.Windowing.GraphicsLibraryFramework;

namespace OpenTK.Windowing.GraphicsLibraryFramework
{
    /// <summary>GLFW's key codes.</summary>
    public enum Keys { Space = 32, Escape = 256, Down = 264, Up = 265 }
}

namespace OpenTK.Windowing.Common
{
    public readonly struct FrameEventArgs;

    public readonly struct ResizeEventArgs(int width, int height)
    {
        public int Width { get; } = width;
        public int Height { get; } = height;
    }

    public readonly struct KeyboardKeyEventArgs(Keys key)
    {
        public Keys Key { get; } = key;
    }
}

namespace OpenTK.Windowing.Desktop
{
    public class GameWindowSettings
    {
        public static GameWindowSettings Default => new();
    }

    public class NativeWindowSettings
    {
        public Vector2i ClientSize { get; set; } = new(640, 360);
        public string Title { get; set; } = "";
        public bool StartVisible { get; set; } = true;
    }

    public class GameWindow : IDisposable
    {
        private const string Glfw = "libglfw.so.3";
        private const int GlfwPress = 1, GlfwRepeat = 2;
        private readonly nint _window;
        // The delegates are kept in fields so the collector leaves them alive while GLFW holds them.
        private readonly KeyCallback _onKey;
        private readonly SizeCallback _onSize;

        public Vector2i ClientSize { get; private set; }

        public GameWindow(GameWindowSettings gameWindowSettings, NativeWindowSettings nativeWindowSettings)
        {
            if (glfwInit() == 0) throw new InvalidOperationException("GLFW could not start: is there a display?");
            glfwDefaultWindowHints();
            glfwWindowHint(0x22002, 3); // context version 3.3
            glfwWindowHint(0x22003, 3);
            glfwWindowHint(0x22008, 0x32001); // core profile
            glfwWindowHint(0x20004, nativeWindowSettings.StartVisible ? 1 : 0);
            ClientSize = nativeWindowSettings.ClientSize;
            _window = glfwCreateWindow(ClientSize.X, ClientSize.Y, nativeWindowSettings.Title, 0, 0);
            if (_window == 0) throw new InvalidOperationException("GLFW could not make a window with an OpenGL 3.3 core context.");
            MakeCurrent();
            _onKey = (_, key, _, action, _) => { if (action is GlfwPress or GlfwRepeat) OnKeyDown(new KeyboardKeyEventArgs((Keys)key)); };
            _onSize = (_, width, height) => { ClientSize = new(width, height); OnResize(new ResizeEventArgs(width, height)); };
            glfwSetKeyCallback(_window, _onKey);
            glfwSetFramebufferSizeCallback(_window, _onSize);
        }

        /// <summary>Makes the window's context current on the calling thread and binds GL to it.</summary>
        public void MakeCurrent()
        {
            glfwMakeContextCurrent(_window);
            GL.LoadBindings(glfwGetProcAddress);
        }

        /// <summary>Loads, then renders frame after frame until Close, then unloads.</summary>
        public void Run()
        {
            OnLoad();
            while (glfwWindowShouldClose(_window) == 0)
            {
                glfwPollEvents();
                // Each frame gets an empty FrameEventArgs and no OnUpdateFrame call is made,
                // unlike OpenTK, whose Run also raises OnUpdateFrame and reports elapsed time in
                // FrameEventArgs.Time.
                OnRenderFrame(new FrameEventArgs());
            }
            OnUnload();
        }

        public void Close() => glfwSetWindowShouldClose(_window, 1);
        public void SwapBuffers() => glfwSwapBuffers(_window);

        protected virtual void OnLoad() { }
        protected virtual void OnRenderFrame(FrameEventArgs args) { }
        protected virtual void OnResize(ResizeEventArgs e) { }
        protected virtual void OnKeyDown(KeyboardKeyEventArgs e) { }
        protected virtual void OnUnload() { }

        public void Dispose()
        {
            glfwDestroyWindow(_window);
            GC.SuppressFinalize(this);
        }

        private delegate void KeyCallback(nint window, int key, int scancode, int action, int mods);
        private delegate void SizeCallback(nint window, int width, int height);

        [DllImport(Glfw)] private static extern int glfwInit();
        [DllImport(Glfw)] private static extern void glfwDefaultWindowHints();
        [DllImport(Glfw)] private static extern void glfwWindowHint(int hint, int value);
        [DllImport(Glfw)] private static extern nint glfwCreateWindow(int width, int height, string title, nint monitor, nint share);
        [DllImport(Glfw)] private static extern void glfwDestroyWindow(nint window);
        [DllImport(Glfw)] private static extern void glfwMakeContextCurrent(nint window);
        [DllImport(Glfw)] private static extern nint glfwGetProcAddress(string name);
        [DllImport(Glfw)] private static extern int glfwWindowShouldClose(nint window);
        [DllImport(Glfw)] private static extern void glfwSetWindowShouldClose(nint window, int value);
        [DllImport(Glfw)] private static extern void glfwPollEvents();
        [DllImport(Glfw)] private static extern void glfwSwapBuffers(nint window);
        [DllImport(Glfw)] private static extern nint glfwSetKeyCallback(nint window, KeyCallback callback);
        [DllImport(Glfw)] private static extern nint glfwSetFramebufferSizeCallback(nint window, SizeCallback callback);
    }
}
