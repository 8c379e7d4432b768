/*
 * Fetches a JSON release feed, compares its version with the running assembly's version, and
 * streams a release's installer into a temporary folder while hashing it. Both operations resolve
 * links against the one feed address given to the constructor, and they share a single static
 * HttpClient. The release returned by the check can go straight to the download, which uses only
 * its link and hash.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace SoundBoard.Services;

/// <summary>One release as the feed on the program's site describes it.</summary>
public sealed class UpdateRelease
{
    public string Version { get; set; } = string.Empty;
    public string? Date { get; set; }
    public List<string> Notes { get; set; } = [];
    /// <summary>Absolute, or relative to the feed's address.</summary>
    public string InstallerUrl { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;

    /// <summary>
    /// TrimStart drops every leading v or V, so "v9.1.0" becomes "9.1.0" for parsing and display.
    /// </summary>
    public string DisplayVersion => Version.TrimStart('v', 'V');
}

public readonly record struct UpdateDownloadProgress(long BytesReceived, long? TotalBytes)
{
    /// <summary>
    /// The value is zero when the length is unknown or zero; 150000 of 300000 bytes gives 50.
    /// </summary>
    public double Percentage => TotalBytes is > 0 ? BytesReceived * 100.0 / TotalBytes.Value : 0;

    /// <summary>
    /// Divides by 1048576 bytes per MB and keeps one decimal, so 300000 bytes shows as 0.3 MB.
    /// </summary>
    public string Display => TotalBytes is > 0
        ? $"{BytesReceived / 1048576.0:0.0} MB of {TotalBytes.Value / 1048576.0:0.0} MB"
        : $"{BytesReceived / 1048576.0:0.0} MB";
}

/// <summary>Reads the release feed from the program's site and downloads a newer release's installer.</summary>
public sealed class UpdateService
{
    public const string DefaultFeedUrl = "https://soundboard.example/releases/latest.json";

    /// <summary>
    /// Web defaults match property names case-insensitively, so the feed's "installerUrl" fills
    /// InstallerUrl.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };
    private readonly Uri _feedUri;

    public UpdateService(string feedUrl = DefaultFeedUrl) => _feedUri = new Uri(feedUrl, UriKind.Absolute);

    public static Version CurrentVersion => typeof(UpdateService).Assembly.GetName().Version ?? new Version(0, 0);

    /// <summary>The feed's release when it is newer than this program, otherwise null.</summary>
    public async Task<UpdateRelease?> CheckForUpdateAsync(CancellationToken cancellationToken = default)
    {
        var json = await Http.GetStringAsync(_feedUri, cancellationToken).ConfigureAwait(false);
        var release = JsonSerializer.Deserialize<UpdateRelease>(json, JsonOptions)
            ?? throw new InvalidDataException("The update feed is empty.");
        if (!System.Version.TryParse(release.DisplayVersion, out var version))
            throw new InvalidDataException($"The update feed names no valid version ({release.Version}).");
        // A three-part feed version has an undefined revision, which ranks below zero, so "1.0.0"
        // is not newer than an assembly version of 1.0.0.0.
        return version > CurrentVersion ? release : null;
    }

    /// <summary>Downloads the installer and checks its SHA-256; no partial or mismatched file is kept.</summary>
    public async Task<string> DownloadAndVerifyInstallerAsync(
        UpdateRelease release,
        IProgress<UpdateDownloadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // A relative link resolves beside the feed: "ok-setup.exe" under .../new.json lands in the
        // same folder, while an absolute link is used as it is.
        var source = new Uri(_feedUri, release.InstallerUrl);
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SoundBoard", "Updates")).FullName;
        // The file name comes from the link's last segment, and File.Create below overwrites any
        // earlier download with the same name.
        var path = Path.Combine(folder, Path.GetFileName(source.LocalPath));
        try
        {
            // Returning after the headers lets the body stream to disk instead of being buffered
            // whole in memory.
            using var response = await Http.GetAsync(source, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength;
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using (var input = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            await using (var output = File.Create(path))
            {
                var buffer = new byte[81920];
                long received = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                    hash.AppendData(buffer, 0, read);
                    received += read;
                    progress?.Report(new UpdateDownloadProgress(received, total));
                }
            }

            // ToHexString gives upper-case hex, hence the case-insensitive comparison with the
            // trimmed feed value.
            var actual = Convert.ToHexString(hash.GetHashAndReset());
            if (!string.Equals(actual, release.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The downloaded installer failed its SHA-256 check.");
            return path;
        }
        catch
        {
            // This runs for every failure, cancellation included; File.Delete does not throw for a
            // file that was never created, so the first exception is the one rethrown.
            File.Delete(path);
            throw;
        }
    }
}
