// Stand-in for the NAudio.Vorbis package (not served by the registry here): only the members that
// SoundBoard's CachedSound uses, decoding through the NVorbis package.
using System;
using NAudio.Wave;
using NVorbis;

namespace NAudio.Vorbis;

/// <summary>Reads an Ogg Vorbis file as 32-bit IEEE float samples.</summary>
public sealed class VorbisWaveReader : WaveStream
{
    private readonly VorbisReader _reader;
    private float[] _samples = Array.Empty<float>();

    public VorbisWaveReader(string fileName)
    {
        _reader = new VorbisReader(fileName);
        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(_reader.SampleRate, _reader.Channels);
    }

    public override WaveFormat WaveFormat { get; }

    public override long Length => _reader.TotalSamples * WaveFormat.BlockAlign;

    public override long Position
    {
        get => _reader.SamplePosition * WaveFormat.BlockAlign;
        set => _reader.SamplePosition = value / WaveFormat.BlockAlign;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var wanted = count / WaveFormat.BlockAlign * WaveFormat.Channels;
        if (_samples.Length < wanted) _samples = new float[wanted];
        var read = _reader.ReadSamples(_samples, 0, wanted);
        Buffer.BlockCopy(_samples, 0, buffer, offset, read * sizeof(float));
        return read * sizeof(float);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _reader.Dispose();
        base.Dispose(disposing);
    }
}
