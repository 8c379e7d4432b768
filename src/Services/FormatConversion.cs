/*
 * Adapts a sample stream to a target channel count and sample rate. ToTargetFormat adds a
 * ChannelMappingSampleProvider and then a WDL resampler, each only when its value differs, so the
 * resampler already sees the target channel count. ChannelMappingSampleProvider works frame by
 * frame through a reused read buffer: it downmixes to mono, duplicates mono, folds multichannel
 * audio into stereo, or copies the leading channels.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SoundBoard.Services;

public static class FormatConversion
{
    public static ISampleProvider ToTargetFormat(this ISampleProvider source, WaveFormat target)
    {
        ISampleProvider provider = source;
        if (provider.WaveFormat.Channels != target.Channels)
        {
            provider = new ChannelMappingSampleProvider(provider, target.Channels);
        }
        if (provider.WaveFormat.SampleRate != target.SampleRate)
        {
            provider = new WdlResamplingSampleProvider(provider, target.SampleRate);
        }
        return provider;
    }
}

public sealed class ChannelMappingSampleProvider : ISampleProvider
{
    private readonly ISampleProvider _source;
    private readonly int _inputChannels;
    private readonly int _outputChannels;
    private float[] _sourceBuffer = Array.Empty<float>();

    public ChannelMappingSampleProvider(ISampleProvider source, int outputChannels)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentOutOfRangeException.ThrowIfLessThan(outputChannels, 1);
        _source = source;
        _inputChannels = source.WaveFormat.Channels;
        _outputChannels = outputChannels;
        // Output is IEEE float at the source's sample rate; only the channel count changes.
        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, outputChannels);
    }

    public WaveFormat WaveFormat { get; }

    public int Read(float[] buffer, int offset, int count)
    {
        // Requests are rounded down to whole output frames, and a count smaller than one frame
        // returns 0.
        var framesRequested = count / _outputChannels;
        if (framesRequested == 0)
        {
            return 0;
        }

        var sourceSamples = framesRequested * _inputChannels;
        if (_sourceBuffer.Length < sourceSamples)
        {
            _sourceBuffer = new float[sourceSamples];
        }
        // The source count is divided back into frames, so a trailing partial source frame is
        // dropped. Example: 1024 stereo samples requested from 6-channel input means 512 frames,
        // or 3072 source samples.
        var read = _source.Read(_sourceBuffer, 0, sourceSamples) / _inputChannels;
        for (var i = 0; i < read; i++)
        {
            MapFrame(_sourceBuffer, i * _inputChannels, buffer, offset + i * _outputChannels);
        }
        return read * _outputChannels;
    }

    private void MapFrame(float[] source, int sourceOffset, float[] destination, int destinationOffset)
    {
        if (_outputChannels == 1)
        {
            var mono = 0f;
            for (var c = 0; c < _inputChannels; c++)
            {
                mono += source[sourceOffset + c];
            }
            // Mono output averages all input channels; for example, 0.3, 0.6 and 0 become 0.3.
            destination[destinationOffset] = mono / _inputChannels;
            return;
        }

        if (_inputChannels == 1)
        {
            var mono = source[sourceOffset];
            for (var c = 0; c < _outputChannels; c++)
            {
                destination[destinationOffset + c] = mono;
            }
            return;
        }

        // The destination is cleared first, so output channels beyond those written stay silent.
        Array.Clear(destination, destinationOffset, _outputChannels);
        if (_outputChannels == 2)
        {
            // The first two inputs go to left and right. The third is added to both at 0.707, the
            // fourth to both at 0.5, the fifth to left and the sixth to right at 0.707, and
            // further channels alternate at 0.5. The sums are clamped to ±1; two-channel input
            // becomes a clamped copy.
            var left = source[sourceOffset];
            var right = source[sourceOffset + 1];
            if (_inputChannels > 2)
            {
                left += source[sourceOffset + 2] * 0.707f;
                right += source[sourceOffset + 2] * 0.707f;
            }
            if (_inputChannels > 3)
            {
                left += source[sourceOffset + 3] * 0.5f;
                right += source[sourceOffset + 3] * 0.5f;
            }
            if (_inputChannels > 4)
            {
                left += source[sourceOffset + 4] * 0.707f;
            }
            if (_inputChannels > 5)
            {
                right += source[sourceOffset + 5] * 0.707f;
            }
            for (var channel = 6; channel < _inputChannels; channel++)
            {
                if (channel % 2 == 0) left += source[sourceOffset + channel] * 0.5f;
                else right += source[sourceOffset + channel] * 0.5f;
            }
            destination[destinationOffset] = Math.Clamp(left, -1f, 1f);
            destination[destinationOffset + 1] = Math.Clamp(right, -1f, 1f);
            return;
        }

        // Other layouts keep the first min(input, output) channels in order.
        var copyChannels = Math.Min(_inputChannels, _outputChannels);
        Array.Copy(source, sourceOffset, destination, destinationOffset, copyChannels);
    }
}
