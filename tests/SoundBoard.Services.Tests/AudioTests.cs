/*
 * Exercises the audio pipeline's pieces on small generated inputs: decoding and format conversion
 * with loudness figures, trims and fades, a peak limiter, channel mapping, and a byte queue that
 * drops old audio. Each test builds its input with TestAudio or ArraySource, drains the provider
 * with ReadAll, and checks exact sample positions.
 */
using NAudio.Wave;
using SoundBoard.Services;
using Xunit;

public class CachedSoundTests
{
    [Theory]
    [InlineData("wav")]
    [InlineData("ogg")]
    public void DecodesAndConvertsToTheStereoMixFormat(string kind)
    {
        // The wave case is 0.5 s of a mono 22050 Hz sine at amplitude 0.5, so the checks cover
        // resampling to 48 kHz and spreading one channel to two.
        var path = kind == "ogg"
            ? Path.Combine(AppContext.BaseDirectory, "tone.ogg")
            : TestAudio.WriteWave(22050, 1, 0.5, frame => TestAudio.Sine(frame, 22050, 0.5));

        var sound = new CachedSound(path, TestAudio.MixFormat);

        Assert.Equal(48000, sound.WaveFormat.SampleRate);
        Assert.Equal(2, sound.WaveFormat.Channels);
        Assert.InRange(sound.Duration.TotalSeconds, 0.48, 0.52);
        // Stereo at 48 kHz is 96000 samples per second, so 0.5 s should hold 48000 samples.
        Assert.Equal(sound.AudioData.Length, (int)Math.Round(sound.Duration.TotalSeconds * 96000));
        Assert.InRange(sound.Peak, 0.45f, 0.55f);
        // Indices 2000 and 2001 are the left and right samples of frame 1000, so the two must
        // match.
        Assert.Equal(sound.AudioData[2000], sound.AudioData[2001]);
    }

    [Fact]
    public void RecommendedGainAimsAtTheLoudnessTargetWithinItsLimits()
    {
        var loud = new CachedSound(TestAudio.WriteWave(48000, 2, 0.2, frame => TestAudio.Sine(frame, 48000, 0.5)), TestAudio.MixFormat);
        var quiet = new CachedSound(TestAudio.WriteWave(48000, 2, 0.2, frame => TestAudio.Sine(frame, 48000, 0.01)), TestAudio.MixFormat);
        var silent = new CachedSound(TestAudio.WriteWave(48000, 2, 0.2, _ => 0), TestAudio.MixFormat);

        // A sine of amplitude 0.5 has an RMS near 0.354, so the expected gain is the 0.158489319
        // target divided by that, about 0.45.
        Assert.InRange(loud.RecommendedGain, 0.158489319 / loud.Rms - 0.001, 0.158489319 / loud.Rms + 0.001);
        Assert.InRange(loud.Rms, 0.34, 0.37);
        // The 0.01 sine has an RMS near 0.007 and would ask for about 22 times the gain; the
        // result is held at 1.5, while silence gets a neutral 1.0.
        Assert.Equal(1.5, quiet.RecommendedGain);
        Assert.Equal(1.0, silent.RecommendedGain);
    }
}

public class CachedSoundSampleProviderTests
{
    /// <summary>
    /// One second of mono 0.5 becomes 96000 stereo samples at 48 kHz.
    /// </summary>
    private static readonly CachedSound Constant = new(TestAudio.WriteWave(48000, 1, 1.0, _ => 0.5), TestAudio.MixFormat);

    [Fact]
    public void TrimKeepsOnlyTheChosenPart()
    {
        var samples = TestAudio.ReadAll(new CachedSoundSampleProvider(Constant, 0.25, 0.75));

        Assert.Equal(48000, samples.Length);
        Assert.All(samples, sample => Assert.Equal(0.5f, sample, 0.001f));
    }

    [Fact]
    public void FadesRampInAndOutAcrossWholeFrames()
    {
        var samples = TestAudio.ReadAll(new CachedSoundSampleProvider(Constant, 0, null, fadeInSeconds: 0.1, fadeOutSeconds: 0.1));

        Assert.Equal(96000, samples.Length);
        Assert.Equal(0f, samples[0]);
        // 0.1 s is 4800 frames; sample 4800 is the left channel of frame 2400, halfway into the
        // fade-in, and its right partner 4801 must carry the same gain.
        Assert.Equal(samples[4800], samples[4801]);
        Assert.Equal(0.25f, samples[4800], 0.001f);
        Assert.Equal(0.5f, samples[48000], 0.001f);
        // Sample 91200 is frame 45600, which is 2400 frames before the end, so the point halfway
        // through the fade-out gives 0.25 again.
        Assert.Equal(0.25f, samples[96000 - 4800], 0.001f);
        Assert.True(samples[^1] < 0.001f);
    }

    [Fact]
    public void AnEndBeforeTheStartPlaysNothing()
    {
        Assert.Empty(TestAudio.ReadAll(new CachedSoundSampleProvider(Constant, 0.6, 0.3)));
    }
}

public class SafetyLimiterSampleProviderTests
{
    [Fact]
    public void LoudPeaksAreHeldUnderTheCeilingAndReported()
    {
        var limiter = new SafetyLimiterSampleProvider(new ArraySource(Enumerable.Repeat(2f, 200).ToArray(), 48000, 2), 0.5f);
        LimiterReading? reading = null;
        limiter.ReadingAvailable += value => reading = value;

        var output = TestAudio.ReadAll(limiter);

        Assert.All(output, sample => Assert.Equal(0.5f, sample, 0.001f));
        Assert.True(reading!.Value.IsLimiting);
        Assert.True(reading.Value.IsHeavy);
        // Holding 2.0 down to 0.5 is a factor of 4, and 20·log10(4) ≈ 12.04 dB.
        Assert.Equal(12.04f, reading.Value.GainReductionDb, 0.01f);
    }

    [Fact]
    public void QuietAudioPassesAndGainRecoversAfterAPeak()
    {
        var samples = new float[48000];
        samples[0] = 1f;
        samples[1] = 1f;
        for (var i = 2; i < samples.Length; i++) samples[i] = 0.1f;
        // Only the first frame peaks at 1.0 and every later sample is 0.1; the 10 ms release lets
        // the gain climb back within the 0.5 s of input.
        var limiter = new SafetyLimiterSampleProvider(new ArraySource(samples, 48000, 2), 0.5f, TimeSpan.FromMilliseconds(10));
        var readings = new List<LimiterReading>();
        limiter.ReadingAvailable += readings.Add;

        var output = TestAudio.ReadAll(limiter);

        Assert.Equal(0.5f, output[0], 0.0001f);
        // The frame after the peak is still attenuated, so its 0.1 comes out lower until the gain
        // recovers.
        Assert.True(output[2] < 0.1f);
        Assert.Equal(0.1f, output[^1], 0.0001f);
        Assert.Equal(1f, limiter.CurrentGain, 0.0001f);
        Assert.True(readings[0].IsLimiting);
        Assert.False(readings[^1].IsLimiting);
    }

    [Fact]
    public void RejectsACeilingOrReleaseOutOfRange()
    {
        var source = new ArraySource([], 48000, 2);
        Assert.Throws<ArgumentOutOfRangeException>(() => new SafetyLimiterSampleProvider(source, 0f));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SafetyLimiterSampleProvider(source, 1.1f));
        Assert.Throws<ArgumentOutOfRangeException>(() => new SafetyLimiterSampleProvider(source, 0.9f, TimeSpan.Zero));
    }
}

public class ChannelMappingSampleProviderTests
{
    [Fact]
    public void MonoIsCopiedToEveryChannel()
    {
        var output = TestAudio.ReadAll(new ChannelMappingSampleProvider(new ArraySource([0.1f, 0.2f], 48000, 1), 2));
        Assert.Equal([0.1f, 0.1f, 0.2f, 0.2f], output);
    }

    [Fact]
    public void StereoIsAveragedToMono()
    {
        var output = TestAudio.ReadAll(new ChannelMappingSampleProvider(new ArraySource([0.2f, 0.4f, -1f, 1f], 48000, 2), 1));
        Assert.Equal(0.3f, output[0], 0.0001f);
        Assert.Equal(0f, output[1], 0.0001f);
    }

    [Fact]
    public void SurroundIsMixedDownToStereoAndClamped()
    {
        // L, R, C, LFE, SL, SR
        var output = TestAudio.ReadAll(new ChannelMappingSampleProvider(
            new ArraySource([0.1f, 0.2f, 0.1f, 0.2f, 0.1f, 0f, 0.9f, 0.9f, 0.9f, 0.9f, 0.9f, 0.9f], 48000, 6), 2));
        // The expected sums fit L or R at full weight, the centre and same-side surround at 0.707,
        // and LFE at 0.5: the left is 0.1 + 0.0707 + 0.1 + 0.0707.
        Assert.Equal(0.1f + 0.0707f + 0.1f + 0.0707f, output[0], 0.0001f);
        Assert.Equal(0.2f + 0.0707f + 0.1f, output[1], 0.0001f);
        // Every input in the second frame is 0.9, so both sums exceed 1 and are clamped to 1.
        Assert.Equal([1f, 1f], output[2..]);
    }
}

public class LowLatencyWaveBufferTests
{
    private static readonly WaveFormat Format = new(1000, 16, 1);

    [Fact]
    public void AQueuePastTheMaximumIsTrimmedToTheTargetKeepingTheNewestAudio()
    {
        var buffer = new LowLatencyWaveBuffer(Format, TimeSpan.FromMilliseconds(120), TimeSpan.FromMilliseconds(80), TimeSpan.FromMilliseconds(40));

        buffer.AddSamples(Enumerable.Repeat((byte)1, 120).ToArray(), 0, 120);
        Assert.Equal(60, buffer.BufferedDuration.TotalMilliseconds, 0.001);
        Assert.Equal(0, buffer.TrimOperations);

        // At 2 bytes per millisecond, the first 120 bytes are 60 ms, which is no trim; 80 more
        // bytes make 100 ms, past 80 ms, so the oldest 60 ms are dropped down to 40 ms, leaving
        // only the 2s.
        buffer.AddSamples(Enumerable.Repeat((byte)2, 80).ToArray(), 0, 80);
        Assert.Equal(40, buffer.BufferedDuration.TotalMilliseconds, 0.001);
        Assert.Equal(60, buffer.DiscardedDuration.TotalMilliseconds, 0.001);
        Assert.Equal(1, buffer.TrimOperations);

        var read = new byte[80];
        Assert.Equal(80, buffer.Read(read, 0, 80));
        Assert.All(read, value => Assert.Equal(2, value));
    }

    [Fact]
    public void AnEmptyOrClearedQueueReadsAsSilence()
    {
        var buffer = new LowLatencyWaveBuffer(Format, TimeSpan.FromMilliseconds(120), TimeSpan.FromMilliseconds(80), TimeSpan.FromMilliseconds(40));
        buffer.AddSamples(Enumerable.Repeat((byte)3, 40).ToArray(), 0, 40);
        buffer.ClearBuffer();

        var read = Enumerable.Repeat((byte)9, 40).ToArray();
        // A read from an empty queue still fills the whole count, overwriting the 9s with zeros.
        Assert.Equal(40, buffer.Read(read, 0, 40));
        Assert.All(read, value => Assert.Equal(0, value));
        Assert.Equal(TimeSpan.Zero, buffer.BufferedDuration);
    }
}
