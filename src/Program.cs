/*
 * Checks that a song path was given and exists, then reads an optional bpm (default 120) and start
 * offset (default 0) in invariant culture. It runs the window until it closes and returns 0, or
 * returns 1 at once on a missing argument or file.
 */
using System.Globalization;

namespace NeonGeometry;

public static class Program
{
    /// <summary>Starts the window on a song: NeonGeometry &lt;song.wav&gt; [bpm] [startSeconds].</summary>
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: NeonGeometry <song.wav> [bpm] [startSeconds]");
            return 1;
        }
        float bpm = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 120f;
        float startSeconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 0f;
        using var window = new NeonWindow(args[0], bpm, startSeconds);
        window.Run();
        return 0;
    }
}
