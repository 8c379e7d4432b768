/*
 * Wraps NAudio's BufferedWaveProvider behind one lock, so capture can add samples while the mixer
 * reads them. Only AddSamples trims, and it counts the trims and the time they dropped.
 */
using NAudio.Wave;

namespace SoundBoard.Services;

/// <summary>
/// The microphone queue between capture and the mixer. When the queued audio grows past the maximum, the oldest audio
/// is dropped down to the target, so the microphone never drifts behind; an empty queue reads as silence.
/// </summary>
public sealed class LowLatencyWaveBuffer : IWaveProvider
{
    private readonly BufferedWaveProvider _buffer;
    private readonly int _targetBytes;
    private readonly object _lock = new();
    private byte[] _discard = Array.Empty<byte>();

    public LowLatencyWaveBuffer(WaveFormat waveFormat, TimeSpan capacity, TimeSpan maximumQueue, TimeSpan targetQueue)
    {
        // ReadFully pads short reads with zeros, and DiscardOnBufferOverflow drops incoming audio
        // once capacity is full instead of throwing.
        _buffer = new BufferedWaveProvider(waveFormat)
        {
            BufferDuration = capacity,
            DiscardOnBufferOverflow = true,
            ReadFully = true,
        };
        MaximumQueueDuration = maximumQueue;
        _targetBytes = ToBytes(targetQueue);
    }

    public WaveFormat WaveFormat => _buffer.WaveFormat;
    public TimeSpan BufferedDuration => _buffer.BufferedDuration;
    public TimeSpan MaximumQueueDuration { get; }
    public TimeSpan DiscardedDuration { get; private set; }
    public int TrimOperations { get; private set; }

    public void AddSamples(byte[] buffer, int offset, int count)
    {
        lock (_lock)
        {
            _buffer.AddSamples(buffer, offset, count);
            if (_buffer.BufferedDuration <= MaximumQueueDuration) return;

            // Trimming reads the oldest bytes and throws them away, down to the target. At 192,000
            // bytes/s, 300 ms queued with a 50 ms target drops 57,600 − 9,600 = 48,000 bytes,
            // which is 250 ms.
            var excess = _buffer.BufferedBytes - _targetBytes;
            // The scratch array only grows, so repeated trims don't allocate.
            if (_discard.Length < excess) _discard = new byte[excess];
            _buffer.Read(_discard, 0, excess);
            DiscardedDuration += TimeSpan.FromSeconds(excess / (double)WaveFormat.AverageBytesPerSecond);
            TrimOperations++;
        }
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        lock (_lock) return _buffer.Read(buffer, offset, count);
    }

    public void ClearBuffer()
    {
        lock (_lock) _buffer.ClearBuffer();
    }

    private int ToBytes(TimeSpan duration)
    {
        // Rounded down to whole frames so a trim never splits a sample. For example, 9,601 bytes
        // with a 4-byte block align become 9,600.
        var bytes = (int)(duration.TotalSeconds * WaveFormat.AverageBytesPerSecond);
        return bytes - bytes % WaveFormat.BlockAlign;
    }
}
