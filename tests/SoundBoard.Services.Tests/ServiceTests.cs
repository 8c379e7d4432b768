/*
 * Checks helpers that pick and describe a virtual audio output, filter audio file names, and keep
 * a file log that holds recent entries in memory, rotates an oversized file and exports a copy.
 * Each log test uses a fresh temporary folder.
 */
using SoundBoard.Models;
using SoundBoard.Services;
using Xunit;

public class DiscordRoutingServiceTests
{
    [Fact]
    public void SuggestsTheVirtualOutputOfTheHighestPriority()
    {
        var devices = new[]
        {
            new AudioDeviceInfo("1", "Speakers (Realtek)"),
            new AudioDeviceInfo("2", "VoiceMeeter Input (VB-Audio VoiceMeeter VAIO)"),
            new AudioDeviceInfo("3", "cable input (VB-Audio Virtual Cable)"),
        };

        // Device 3 wins over device 2 although both read as virtual outputs, and its lower-case
        // name shows that matching ignores case; the physical speakers alone give no suggestion.
        Assert.Equal("3", DiscordRoutingService.FindSuggestedOutput(devices)?.Id);
        Assert.Null(DiscordRoutingService.FindSuggestedOutput(devices.Take(1)));
        Assert.Equal("VoiceMeeter", DiscordRoutingService.DetectProvider(devices[1].FriendlyName));
        Assert.False(DiscordRoutingService.IsLikelyVirtualOutput(null));
    }

    [Fact]
    public void NamesTheInputSideDiscordShouldUse()
    {
        Assert.Equal("CABLE Output", DiscordRoutingService.GetDiscordInputHint("CABLE Input (VB-Audio Virtual Cable)"));
        Assert.Equal("VoiceMeeter Output (B1)", DiscordRoutingService.GetDiscordInputHint("VoiceMeeter Input"));
        // A blank name gets the generic hint, and an unrecognised name gets the hint for an
        // unknown virtual device.
        Assert.Equal("the recording/input side of your virtual audio device", DiscordRoutingService.GetDiscordInputHint(" "));
        Assert.Equal("the matching recording/input side of this virtual device", DiscordRoutingService.GetDiscordInputHint("Headphones"));
    }
}

public class AudioFileSupportTests
{
    [Fact]
    public void KeepsEachSupportedFileOnce()
    {
        var kept = AudioFileSupport.FilterSupported(["a.mp3", "b.WAV", "c.ogg", "notes.txt", "", "noextension", "A.MP3"]);
        // Upper-case extensions pass, "A.MP3" is dropped as a repeat of "a.mp3" ignoring case, and
        // empty names or names without a supported extension are dropped.
        Assert.Equal(["a.mp3", "b.WAV", "c.ogg"], kept);
    }
}

public class AppLogTests
{
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "soundboard-log-" + Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public void WritesEntriesAndKeepsTheLatestHundred()
    {
        var path = Path.Combine(NewFolder(), "logs", "SoundBoard.log");
        var log = new AppLog(path);
        for (var i = 0; i < 105; i++) log.Info("entry " + i);
        log.Error("broken");

        // 106 entries were written, so entries 0 to 5 fall out of memory while the file keeps all
        // 106 lines.
        Assert.Equal(100, log.RecentEntries.Count);
        Assert.EndsWith("[INFO] entry 6", log.RecentEntries[0]);
        Assert.EndsWith("[ERROR] broken", log.RecentEntries[^1]);
        Assert.Equal(106, File.ReadAllLines(path).Length);
    }

    [Fact]
    public void ALogPastItsLimitIsRotated()
    {
        var path = Path.Combine(NewFolder(), "SoundBoard.log");
        File.WriteAllText(path, new string('x', 1_000_001));
        // A 1000001-byte file counts as past the limit, so it is moved to .old unchanged and the
        // new entry starts a fresh file.
        new AppLog(path).Info("fresh");

        Assert.Equal(1_000_001, new FileInfo(path + ".old").Length);
        Assert.EndsWith("[INFO] fresh", File.ReadAllLines(path).Single());
    }

    [Fact]
    public void ExportCopiesTheLogOrSaysThereIsNone()
    {
        var folder = NewFolder();
        var path = Path.Combine(folder, "SoundBoard.log");
        var log = new AppLog(path);

        // With nothing logged yet, the export still succeeds and writes a placeholder sentence.
        Assert.True(log.Export(Path.Combine(folder, "empty.log"), out _));
        Assert.Equal("No diagnostic entries have been recorded yet.", File.ReadAllText(Path.Combine(folder, "empty.log")));

        log.Info("kept");
        // The missing out folder is created for the copy.
        Assert.True(log.Export(Path.Combine(folder, "out", "copy.log"), out var error));
        Assert.Null(error);
        Assert.Equal(File.ReadAllText(path), File.ReadAllText(Path.Combine(folder, "out", "copy.log")));

        // The destination's parent is an existing file, so the export returns false with an error
        // instead of throwing.
        Assert.False(log.Export(Path.Combine(path, "inside-a-file.log"), out error));
        Assert.NotNull(error);
    }
}
