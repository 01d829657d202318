using NAudio.Wave;
using NeonGeometry.Core;
using Xunit;

namespace NeonGeometry.Tests;

public class AudioPlayerTests
{
    /// <summary>Writes a 16-bit stereo WAV of silence, as long as asked.</summary>
    internal static string WriteWav(float seconds)
    {
        string path = Path.Combine(Path.GetTempPath(), $"neon-{Guid.NewGuid():N}.wav");
        using var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 2));
        writer.Write(new byte[(int)(seconds * 44100) * 4], 0, (int)(seconds * 44100) * 4);
        return path;
    }

    [Fact]
    public void Load_SeekTo_Play_RunsTheClockFromTheSeekToTheSongsEnd()
    {
        using var audio = new AudioPlayer();
        audio.Load(WriteWav(1.5f));
        Assert.Equal(1.5f, audio.Duration, 3);
        audio.SeekTo(1.2f);
        Assert.Equal(1.2f, audio.ElapsedSeconds, 3);
        audio.Play();
        Assert.True(audio.IsPlaying);
        // The device reads from the seek, so it runs out after the 0.3 s that are left.
        Thread.Sleep(1000);
        Assert.False(audio.IsPlaying);
        Assert.True(audio.ElapsedSeconds > audio.Duration);
    }

    [Fact]
    public void Stop_FreezesTheClockAndPlayResumesIt()
    {
        using var audio = new AudioPlayer();
        audio.Load(WriteWav(5f));
        audio.Play();
        Thread.Sleep(100);
        audio.Stop();
        Assert.False(audio.IsPlaying);
        float paused = audio.ElapsedSeconds;
        Thread.Sleep(150);
        Assert.Equal(paused, audio.ElapsedSeconds);
        audio.Play();
        Thread.Sleep(100);
        Assert.True(audio.IsPlaying);
        Assert.True(audio.ElapsedSeconds > paused + 0.05f);

        // A seek while stopped runs the clock from the seek, not from the time played before it.
        audio.Stop();
        audio.SeekTo(1f);
        Assert.Equal(1f, audio.ElapsedSeconds, 3);
    }

    [Fact]
    public void Volume_IsClampedToZeroToOne_AndCallsBeforeLoadDoNothing()
    {
        using var audio = new AudioPlayer();
        audio.SeekTo(2f);
        audio.Volume = 0.3f;
        Assert.Equal(0f, audio.ElapsedSeconds);
        Assert.Equal(1f, audio.Volume);
        Assert.False(audio.IsPlaying);

        audio.Load(WriteWav(0.5f));
        audio.Volume = 2f;
        Assert.Equal(1f, audio.Volume);
        audio.Volume = -1f;
        Assert.Equal(0f, audio.Volume);
    }
}
