// Stand-in for NAudio.WinMM's WaveOutEvent, which needs Windows' winmm.dll: there is no sound device
// here, so while playing it reads the provider at real-time pace and drops the samples.
using System.Diagnostics;

namespace NAudio.Wave;

public class WaveOutEvent : IDisposable
{
    private IWaveProvider? _provider;
    private Thread? _thread;
    private volatile PlaybackState _state = PlaybackState.Stopped;

    public PlaybackState PlaybackState => _state;

    public void Init(IWaveProvider waveProvider) => _provider = waveProvider;

    public void Play()
    {
        if (_provider == null || _state == PlaybackState.Playing) return;
        _state = PlaybackState.Playing;
        _thread = new Thread(() => Drain(_provider)) { IsBackground = true };
        _thread.Start();
    }

    public void Stop()
    {
        _state = PlaybackState.Stopped;
        _thread?.Join();
    }

    private void Drain(IWaveProvider provider)
    {
        var format = provider.WaveFormat;
        // A tenth of a second a read, in whole blocks.
        var buffer = new byte[Math.Max(1, format.AverageBytesPerSecond / 10 / format.BlockAlign) * format.BlockAlign];
        var clock = Stopwatch.StartNew();
        long read = 0;
        while (_state == PlaybackState.Playing)
        {
            // Reads stay no more than one buffer ahead of the wall clock, as a device's would.
            if (read * 1000 / format.AverageBytesPerSecond > clock.ElapsedMilliseconds) { Thread.Sleep(5); continue; }
            int n = provider.Read(buffer, 0, buffer.Length);
            if (n == 0) { _state = PlaybackState.Stopped; return; }
            read += n;
        }
    }

    public void Dispose()
    {
        Stop();
        GC.SuppressFinalize(this);
    }
}
