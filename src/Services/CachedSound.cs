/*
 * Decodes an audio file once into an in-memory float buffer at the mixer's sample rate and channel
 * count, then measures its peak and RMS to derive a playback gain. The constructor picks a reader
 * by file extension, converts it through FormatConversion and reads until the source is exhausted.
 * The reader is disposed when construction ends, so AudioData is the only copy kept.
 * CreateWaveformPeaks later reads that buffer to build a display outline.
 */
using System.IO;
using NAudio.Vorbis;
using NAudio.Wave;

namespace SoundBoard.Services;

public class CachedSound
{
    public float[] AudioData { get; }
    public WaveFormat WaveFormat { get; }
    public TimeSpan Duration { get; }
    public float Peak { get; }
    public double Rms { get; }
    public double RecommendedGain { get; }

    public CachedSound(string audioFilePath, WaveFormat targetFormat)
    {
        using var reader = CreateReader(audioFilePath);
        var source = FormatConversion.ToTargetFormat(reader.ToSampleProvider(), targetFormat);
        // Only sample rate and channel count are checked; if conversion did not reach them, the
        // sound cannot be mixed and construction fails.
        if (source.WaveFormat.SampleRate != targetFormat.SampleRate || source.WaveFormat.Channels != targetFormat.Channels)
        {
            throw new InvalidOperationException("The audio source could not be converted to the mixer format.");
        }

        WaveFormat = targetFormat;
        // Initial capacity is the reader's reported length, with a floor of one second. For
        // example, 2.5 s at 48000 Hz stereo gives 240000 samples; the loop below grows the buffer
        // if this estimate is short.
        var estimatedSamples = Math.Max(targetFormat.SampleRate * targetFormat.Channels,
            checked((int)Math.Min(int.MaxValue, Math.Ceiling(reader.TotalTime.TotalSeconds * targetFormat.SampleRate * targetFormat.Channels))));
        var data = new float[estimatedSamples];
        var total = 0;
        while (true)
        {
            if (total == data.Length)
            {
                // The buffer doubles when full; checked makes an oversized buffer throw instead of
                // wrapping.
                Array.Resize(ref data, checked(data.Length * 2));
            }

            var read = source.Read(data, total, data.Length - total);
            if (read == 0)
            {
                break;
            }
            total += read;
        }
        if (total != data.Length)
        {
            Array.Resize(ref data, total);
        }
        AudioData = data;
        // Duration comes from the samples actually read, not from the reader's TotalTime.
        Duration = TimeSpan.FromSeconds(total / (double)(targetFormat.SampleRate * targetFormat.Channels));
        double sum = 0;
        float peak = 0;
        foreach (var sample in data)
        {
            sum += sample * sample;
            peak = Math.Max(peak, Math.Abs(sample));
        }
        Peak = peak;
        Rms = data.Length == 0 ? 0 : Math.Sqrt(sum / data.Length);
        // Example: Rms 0.05 gives rmsGain about 3.17 and Peak 0.5 gives peakGain 1.96. The smaller
        // value, 1.96, is then clamped to 1.5. Near-silent audio keeps a gain of 1.
        var rmsGain = Rms < 0.000001 ? 1 : 0.158489319 / Rms;
        var peakGain = Peak < 0.000001 ? 1 : 0.98 / Peak;
        RecommendedGain = Math.Clamp(Math.Min(rmsGain, peakGain), 0.1, 1.5);
    }

    public float[] CreateWaveformPeaks(int pointCount)
    {
        if (pointCount <= 0 || AudioData.Length == 0) return Array.Empty<float>();
        var channels = WaveFormat.Channels;
        var frames = AudioData.Length / channels;
        var peaks = new float[pointCount];
        for (var point = 0; point < pointCount; point++)
        {
            // Each point covers an equal slice of frames at least one frame wide. With 10 frames
            // and 4 points, the slices start at frames 0, 2, 5 and 7.
            var start = (long)point * frames / pointCount;
            var end = Math.Max(start + 1, (long)(point + 1) * frames / pointCount);
            var peak = 0f;
            for (var frame = start; frame < end && frame < frames; frame++)
                for (var channel = 0; channel < channels; channel++)
                    peak = Math.Max(peak, Math.Abs(AudioData[frame * channels + channel]));
            peaks[point] = peak;
        }
        return peaks;
    }

    private static WaveStream CreateReader(string path)
    {
        return Path.GetExtension(path).ToLowerInvariant() == ".ogg"
            ? new VorbisWaveReader(path)
            : new AudioFileReader(path);
    }
}
