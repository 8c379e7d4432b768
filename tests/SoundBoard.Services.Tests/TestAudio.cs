/*
 * Test helpers that write 16-bit PCM wave files to the temp folder, make a 440 Hz sine, drain any
 * sample provider, and serve a fixed array as a provider.
 */
using System.Text;
using NAudio.Wave;

// Test audio made by the tests: 16-bit PCM wave files and in-memory sample sources.
static class TestAudio
{
    public static readonly WaveFormat MixFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);

    public static string WriteWave(int sampleRate, int channels, double seconds, Func<int, double> sampleAt)
    {
        var path = Path.Combine(Path.GetTempPath(), "soundboard-test-" + Guid.NewGuid().ToString("N") + ".wav");
        using var writer = new WaveFileWriter(path, new WaveFormat(sampleRate, 16, channels));
        // The frame count truncates: 0.2 s at 48000 Hz is 9600 frames, and every channel of a
        // frame gets the same value.
        var frames = (int)(sampleRate * seconds);
        for (var frame = 0; frame < frames; frame++)
            for (var channel = 0; channel < channels; channel++)
                writer.WriteSample((float)sampleAt(frame));
        return path;
    }

    public static double Sine(int frame, int sampleRate, double amplitude) => amplitude * Math.Sin(2 * Math.PI * 440 * frame / sampleRate);

    public static float[] ReadAll(ISampleProvider provider)
    {
        var all = new List<float>();
        var buffer = new float[4096];
        int read;
        while ((read = provider.Read(buffer, 0, buffer.Length)) > 0) all.AddRange(buffer.Take(read));
        return all.ToArray();
    }
}

sealed class ArraySource(float[] samples, int sampleRate, int channels) : ISampleProvider
{
    private int _position;
    public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);

    public int Read(float[] buffer, int offset, int count)
    {
        // Returns whatever is left, then 0 once the array is used up, which ends ReadAll's loop.
        var read = Math.Min(count, samples.Length - _position);
        Array.Copy(samples, _position, buffer, offset, read);
        _position += read;
        return read;
    }
}
