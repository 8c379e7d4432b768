/*
 * Plays a shared CachedSound from a trimmed window with optional linear fade-in and fade-out,
 * copying from the decoded buffer only as Read asks for data. Seconds are converted to interleaved
 * sample indexes and rounded down to a frame boundary, so a window never starts mid-frame. Each
 * instance keeps its own position, so one CachedSound can feed several voices at once.
 */
using NAudio.Wave;

namespace SoundBoard.Services;

public class CachedSoundSampleProvider : ISampleProvider
{
    private readonly CachedSound _cachedSound;
    private readonly long _startSample;
    private readonly long _endSample;
    private readonly long _fadeInSamples;
    private readonly long _fadeOutSamples;
    private long _position;

    public CachedSoundSampleProvider(
        CachedSound cachedSound,
        double trimStartSeconds = 0,
        double? trimEndSeconds = null,
        double fadeInSeconds = 0,
        double fadeOutSeconds = 0)
    {
        _cachedSound = cachedSound;
        var channels = cachedSound.WaveFormat.Channels;
        // Example: a trim start of 1.5 s at 48000 Hz stereo becomes sample index 144000.
        _startSample = Math.Clamp(AlignToFrame((long)(Math.Max(0, trimStartSeconds) * cachedSound.WaveFormat.SampleRate * cachedSound.WaveFormat.Channels), channels),
            0, cachedSound.AudioData.Length);
        // A missing or non-positive trim end means play to the end. The clamp below keeps start ≤
        // end ≤ data length.
        var endSample = trimEndSeconds.HasValue && trimEndSeconds.Value > 0
            ? (long)(trimEndSeconds.Value * cachedSound.WaveFormat.SampleRate * cachedSound.WaveFormat.Channels)
            : cachedSound.AudioData.Length;
        _endSample = Math.Clamp(AlignToFrame(endSample, channels), _startSample, cachedSound.AudioData.Length);
        _fadeInSamples = AlignToFrame((long)(Math.Max(0, fadeInSeconds) * cachedSound.WaveFormat.SampleRate * cachedSound.WaveFormat.Channels), channels);
        _fadeOutSamples = AlignToFrame((long)(Math.Max(0, fadeOutSeconds) * cachedSound.WaveFormat.SampleRate * cachedSound.WaveFormat.Channels), channels);
        _position = _startSample;
    }

    public int Read(float[] buffer, int offset, int count)
    {
        var available = Math.Min(_endSample - _position, count);
        // Once the window is used up, every call returns 0.
        if (available <= 0) return 0;
        Array.Copy(_cachedSound.AudioData, _position, buffer, offset, available);
        for (var i = 0; i < available; i++)
        {
            var sampleIndex = _position + i;
            // Gain is computed per frame, so all channels of a frame fade together. Fades are
            // measured from the trim start and toward the trim end, and where they overlap the
            // lower gain wins.
            var frameIndex = sampleIndex - sampleIndex % _cachedSound.WaveFormat.Channels;
            var relative = frameIndex - _startSample;
            var remaining = _endSample - frameIndex;
            var gain = 1f;
            if (_fadeInSamples > 0 && relative < _fadeInSamples) gain = Math.Min(gain, relative / (float)_fadeInSamples);
            if (_fadeOutSamples > 0 && remaining < _fadeOutSamples) gain = Math.Min(gain, remaining / (float)_fadeOutSamples);
            buffer[offset + i] *= gain;
        }
        _position += available;
        return (int)available;
    }

    public WaveFormat WaveFormat => _cachedSound.WaveFormat;

    private static long AlignToFrame(long sample, int channels)
        => sample - sample % channels;
}
