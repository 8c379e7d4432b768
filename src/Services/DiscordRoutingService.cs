/*
 * Recognizes virtual audio devices by case-insensitive substrings of their friendly names and
 * picks the preferred one as the suggested output. It also names the recording side of that
 * device, which the user should select as the microphone in the voice chat app.
 */
using SoundBoard.Models;

namespace SoundBoard.Services;

public static class DiscordRoutingService
{
    /// <summary>
    /// Order matters: DetectProvider returns the first fragment found, so earlier entries win when
    /// a name contains several.
    /// </summary>
    private static readonly (string Fragment, string Provider)[] KnownOutputs =
    {
        ("CABLE Input", "VB-Cable"),
        ("VoiceMeeter", "VoiceMeeter"),
        ("SteelSeries Sonar", "SteelSeries Sonar"),
        ("Wave Link", "Elgato Wave Link"),
        ("Virtual Cable", "Virtual Audio Cable"),
        ("Virtual Audio", "Virtual audio device")
    };

    public static AudioDeviceInfo? FindSuggestedOutput(IEnumerable<AudioDeviceInfo> devices)
    {
        var candidates = devices
            .Select(d => new { Device = d, Provider = DetectProvider(d.FriendlyName) })
            .Where(x => x.Provider is not null)
            .OrderBy(x => ProviderPriority(x.Provider));
        // Lower priority values are picked first, and ties keep enumeration order because OrderBy
        // is stable. For example, with both a VoiceMeeter device and a CABLE Input device present,
        // the CABLE one is returned.
        return candidates.FirstOrDefault()?.Device;
    }

    public static string? DetectProvider(string? friendlyName)
    {
        if (string.IsNullOrWhiteSpace(friendlyName)) return null;
        // With no match, FirstOrDefault yields the default tuple, whose Provider is null.
        return KnownOutputs.FirstOrDefault(candidate =>
            friendlyName.Contains(candidate.Fragment, StringComparison.OrdinalIgnoreCase)).Provider;
    }

    public static bool IsLikelyVirtualOutput(string? friendlyName)
        => DetectProvider(friendlyName) is not null;

    public static string GetDiscordInputHint(string? outputName)
    {
        if (string.IsNullOrWhiteSpace(outputName))
        {
            return "the recording/input side of your virtual audio device";
        }

        if (outputName.Contains("CABLE Input", StringComparison.OrdinalIgnoreCase))
        {
            return "CABLE Output";
        }
        if (outputName.Contains("VoiceMeeter", StringComparison.OrdinalIgnoreCase))
        {
            return "VoiceMeeter Output (B1)";
        }
        if (outputName.Contains("SteelSeries Sonar", StringComparison.OrdinalIgnoreCase))
        {
            return "the matching SteelSeries Sonar stream or microphone input";
        }
        if (outputName.Contains("Wave Link", StringComparison.OrdinalIgnoreCase))
        {
            return "Wave Link Stream";
        }
        return "the matching recording/input side of this virtual device";
    }

    /// <summary>
    /// A lower number is preferred. Providers without their own case, including the two generic
    /// entries, share 4.
    /// </summary>
    private static int ProviderPriority(string? provider) => provider switch
    {
        "VB-Cable" => 0,
        "SteelSeries Sonar" => 1,
        "VoiceMeeter" => 2,
        "Elgato Wave Link" => 3,
        _ => 4
    };
}
