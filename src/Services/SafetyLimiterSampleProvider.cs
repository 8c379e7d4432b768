/*
 * Wraps an NAudio sample source and scales each frame so that its loudest channel is pulled down
 * to a fixed ceiling, then reports how hard it worked. Read pulls samples from the source and
 * works out a target gain for each frame. The shared gain drops to that target at once, or
 * recovers toward unity through a one-pole release. Because the gain persists between Read calls,
 * blocks must be read in order. ReadingAvailable fires once for each block that returned samples.
 */
using NAudio.Wave;

namespace SoundBoard.Services;

public readonly record struct LimiterReading(float InputPeak, float GainReductionDb)
{
    /// <summary>
    /// A reduction under 0.1 dB counts as not limiting.
    /// </summary>
    public bool IsLimiting => GainReductionDb >= 0.1f;

    /// <summary>
    /// Heavy means the input peaked at least 25% above full scale, or the gain came down by 3 dB or
    /// more.
    /// </summary>
    public bool IsHeavy => InputPeak >= 1.25f || GainReductionDb >= 3f;
}

// Peak-only brickwall limiter. Ceiling defaults below full scale.
public sealed class SafetyLimiterSampleProvider : ISampleProvider
{
    public const float DefaultCeiling = 0.94f;

    private readonly ISampleProvider _source;
    private readonly float _ceiling;
    /// <summary>
    /// For the default 180 ms at 48000 Hz, tau times the rate is 8640 frames. That gives a
    /// coefficient of about 0.000116, so each frame closes roughly 0.0116% of the remaining gap to
    /// unity.
    /// </summary>
    private readonly double _releaseCoefficient;
    /// <summary>
    /// Starts at unity and carries over from one Read call to the next, so a release can span
    /// several blocks.
    /// </summary>
    private float _gain = 1;

    public SafetyLimiterSampleProvider(
        ISampleProvider source,
        float ceiling = DefaultCeiling,
        TimeSpan? release = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        // The ceiling must lie in (0, 1]. Zero or a negative value would make every target gain
        // zero or negative.
        if (ceiling <= 0 || ceiling > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(ceiling));
        }

        _source = source;
        _ceiling = ceiling;

        // One-pole coefficient for time constant tau over sampleRate seconds.
        double tau = (release ?? TimeSpan.FromMilliseconds(180)).TotalSeconds;

        if (tau <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(release));
        }

        // The sample rate is per frame, not per sample, so the release time does not depend on the
        // channel count.
        _releaseCoefficient = 1.0 - Math.Exp(-1.0 / (tau * source.WaveFormat.SampleRate));
    }

    public event Action<LimiterReading>? ReadingAvailable;

    public WaveFormat WaveFormat => _source.WaveFormat;

    public float Ceiling => _ceiling;

    public float CurrentGain => _gain;

    public int Read(float[] buffer, int offset, int count)
    {
        int read = _source.Read(buffer, offset, count);
        int channels = WaveFormat.Channels;
        // Integer division, so any trailing samples that do not fill a whole frame are returned
        // unscaled.
        int frames = read / channels;
        float blockPeak = 0;
        float blockMinGain = 1f;

        for (int frame = 0; frame < frames; frame++)
        {
            int start = offset + frame * channels;
            float framePeak = 0;

            for (int channel = 0; channel < channels; channel++)
            {
                framePeak = Math.Max(framePeak, Math.Abs(buffer[start + channel]));
            }

            blockPeak = Math.Max(blockPeak, framePeak);

            // With ceiling 0.94 and a frame peak of 1.25, the target is 0.752. At or below the
            // ceiling, the target is unity.
            float target = framePeak > _ceiling ? _ceiling / framePeak : 1f;

            // Attack is instantaneous; release recovers exponentially.
            if (target < _gain)
            {
                _gain = target;
            }
            else
            {
                _gain += (float)((1f - _gain) * _releaseCoefficient);
            }

            // Tracks the lowest gain applied in this block, so that the reported reduction
            // reflects the worst frame.
            blockMinGain = Math.Min(blockMinGain, _gain);

            for (int channel = 0; channel < channels; channel++)
            {
                buffer[start + channel] *= _gain;
            }
        }

        if (read > 0)
        {
            // Gains within 0.00001 of unity report exactly 0 dB. A minimum gain of 0.5 reports
            // about 6.02 dB.
            float reductionDb = blockMinGain >= 0.99999f
                ? 0
                : -20f * MathF.Log10(blockMinGain);

            ReadingAvailable?.Invoke(new LimiterReading(blockPeak, reductionDb));
        }

        return read;
    }
}
