/*
 * Plays one audio file through NAudio and keeps its own playback clock for callers to read. Load
 * opens the file and a fresh output device. SeekTo moves the read position and restarts the clock
 * at that offset. Play and Stop drive the device and the stopwatch together, and ElapsedSeconds
 * adds the stopwatch time to the last seek offset.
 */
using NAudio.Wave;

namespace NeonGeometry.Core;

public class AudioPlayer : IDisposable
{
    private WaveOutEvent? _outputDevice;
    private AudioFileReader? _audioFile;
    private readonly System.Diagnostics.Stopwatch _stopwatch = new();
    private float _seekOffset;

    public float ElapsedSeconds => (float)_stopwatch.Elapsed.TotalSeconds + _seekOffset;
    public bool  IsPlaying      => _outputDevice?.PlaybackState == PlaybackState.Playing;
    public float Duration       { get; private set; }
    public float Volume
    {
        get => _audioFile?.Volume ?? 1f;
        set { if (_audioFile != null) _audioFile.Volume = Math.Clamp(value, 0f, 1f); }
    }

    public void Load(string wavPath)
    {
        // Both old objects are disposed first, so Load can be called again to switch files.
        _outputDevice?.Dispose();
        _audioFile?.Dispose();
        _audioFile    = new AudioFileReader(wavPath);
        Duration      = (float)_audioFile.TotalTime.TotalSeconds;
        _outputDevice = new WaveOutEvent();
        _outputDevice.Init(_audioFile);
    }

    // Seek audio to a position in seconds. Must be called before Play.
    public void SeekTo(float seconds)
    {
        if (_audioFile == null) return;
        _seekOffset = seconds;
        // The clock restarts from the seek, so time played before it isn't counted twice.
        _stopwatch.Reset();
        // Seconds become a byte offset, rounded down to a whole block so reading never starts
        // mid-sample; e.g. 1.5 s at 176400 bytes/s with block 4 gives 264600.
        long bytePos = (long)(seconds * _audioFile.WaveFormat.AverageBytesPerSecond);
        bytePos -= bytePos % _audioFile.WaveFormat.BlockAlign;
        _audioFile.Position = Math.Clamp(bytePos, 0L, _audioFile.Length);
    }

    public void Play()
    {
        _outputDevice?.Play();
        _stopwatch.Start();
    }

    public void Stop()
    {
        _outputDevice?.Stop();
        _stopwatch.Stop();
    }

    public void Dispose()
    {
        _outputDevice?.Dispose();
        _audioFile?.Dispose();
        GC.SuppressFinalize(this);
    }
}
