/*
 * Passes samples through unchanged and calls the callback once, on the first read that returns
 * zero samples, marking the source as exhausted.
 */
using System;
using System.Threading;
using NAudio.Wave;

namespace SoundBoard.Services;

public sealed class CompletionTrackingSampleProvider : ISampleProvider
{
    private readonly ISampleProvider source;
    private readonly Action? completed;
    private int _isFinished;

    public CompletionTrackingSampleProvider(ISampleProvider source, Action? completed = null)
    {
        this.source = source;
        this.completed = completed;
    }

    public bool IsFinished => Volatile.Read(ref _isFinished) != 0;
    public WaveFormat WaveFormat => source.WaveFormat;

    public int Read(float[] buffer, int offset, int count)
    {
        var read = source.Read(buffer, offset, count);
        // The exchange lets only the first zero-length read fire, even when reads race; later
        // empty reads return without calling again.
        if (read == 0 && Interlocked.Exchange(ref _isFinished, 1) == 0)
            completed?.Invoke();
        return read;
    }
}
