/*
 * Plays a generated tone through the Computer.Audio object and proves that sound reached the
 * output by capturing it to a file. An .asoundrc in a fresh HOME routes ALSA's default device into
 * a raw file. The test waits up to 10 s for 8000 bytes, half of the tone's 16000.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;
using Xunit;

// Form1 plays a slot's file through My.MyProject.Computer.Audio when the serial port sends its number.
public class AudioTests
{
    [Fact]
    public void TheSlotsWaveFilePlaysThroughMyComputerAudio()
    {
        var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "soundboard-alsa-" + Guid.NewGuid().ToString("N"))).FullName;
        var played = Path.Combine(home, "played.raw");
        File.WriteAllText(Path.Combine(home, ".asoundrc"),
            "pcm.!default { type file; slave { pcm { type null } } file \"" + played + "\"; format \"raw\" }\n");
        // HOME is set before playback so that ALSA reads the .asoundrc written above.
        Environment.SetEnvironmentVariable("HOME", home);
        var wav = Path.Combine(home, "slot.wav");
        WriteTone(wav);

        soundboard.My.MyProject.Computer.Audio.Play(wav, AudioPlayMode.Background);
        var watch = Stopwatch.StartNew();
        while (!(File.Exists(played) && new FileInfo(played).Length >= 8000) && watch.Elapsed < TimeSpan.FromSeconds(10))
            Thread.Sleep(50);
        Assert.True(File.Exists(played) && new FileInfo(played).Length >= 8000);
    }

    private static void WriteTone(string path)
    {
        const int rate = 8000;
        using (var writer = new BinaryWriter(File.Create(path), Encoding.ASCII))
        {
            // Writes a 44-byte RIFF header for 1 s of 8000 Hz mono 16-bit PCM, with block align 2
            // and byte rate 16000.
            writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + rate * 2); writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(rate * 2);
            // The amplitude is 8000 out of a possible 32767.
            for (var i = 0; i < rate; i++) writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        }
    }
}
