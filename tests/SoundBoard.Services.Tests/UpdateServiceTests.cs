/*
 * Runs UpdateService against a small HTTP server on a free loopback port. The server serves two
 * feeds, and it answers any path ending in .exe with the same random installer. The tests check
 * the newer-or-older decision, a full download with progress and hash check, and that a mismatched
 * or cancelled download leaves no file in the service's temp folder.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SoundBoard.Services;
using Xunit;

public sealed class UpdateServiceTests : IDisposable
{
    /// <summary>
    /// The installer is 300000 random bytes; its hash is upper-case hex, and one test lower-cases
    /// it to show that case does not matter.
    /// </summary>
    private static readonly byte[] Installer = RandomNumberGenerator.GetBytes(300_000);
    private static readonly string InstallerHash = Convert.ToHexString(SHA256.HashData(Installer));
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "SoundBoard", "Updates");
    private readonly HttpListener _listener = new();
    private readonly string _root;

    public UpdateServiceTests()
    {
        // Binding port 0 lets the system pick a free port, which is released again so the listener
        // can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(_root);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            var path = context.Request.Url!.AbsolutePath;
            // Any .exe path gets the genuine installer, so the bad-setup download receives correct
            // bytes and fails only at the hash check.
            var body = path.EndsWith(".exe") ? Installer
                : path == "/new.json" ? Feed("v9.1.0", "ok-setup.exe", InstallerHash)
                : path == "/old.json" ? Feed("1.0.0", "ok-setup.exe", InstallerHash)
                : null;
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
            }
            context.Response.Close();
        }
    }

    private static byte[] Feed(string version, string installer, string hash) => Encoding.UTF8.GetBytes(
        $$"""{"version":"{{version}}","date":"2026-12-01","notes":["Faster mixer","Fixed hotkeys"],"installerUrl":"{{installer}}","sha256":"{{hash}}"}""");

    private static UpdateRelease Release(string installer, string hash) => new() { Version = "9.1.0", InstallerUrl = installer, Sha256 = hash };

    [Fact]
    public async Task ANewerReleaseIsOfferedAndAnOlderOneIsNot()
    {
        var release = await new UpdateService(_root + "new.json").CheckForUpdateAsync();
        Assert.NotNull(release);
        Assert.Equal("9.1.0", release.DisplayVersion);
        Assert.Equal("2026-12-01", release.Date);
        Assert.Equal(["Faster mixer", "Fixed hotkeys"], release.Notes);

        // The test expects the old feed's 1.0.0 not to count as newer; a missing feed's 404
        // surfaces as HttpRequestException.
        Assert.Null(await new UpdateService(_root + "old.json").CheckForUpdateAsync());
        await Assert.ThrowsAsync<HttpRequestException>(() => new UpdateService(_root + "missing.json").CheckForUpdateAsync());
    }

    [Fact]
    public async Task TheInstallerIsDownloadedWithProgressAndVerified()
    {
        var reports = new List<UpdateDownloadProgress>();
        var path = await new UpdateService(_root + "new.json").DownloadAndVerifyInstallerAsync(
            Release("ok-setup.exe", InstallerHash.ToLowerInvariant()), new Reporter(reports.Add), CancellationToken.None);

        Assert.Equal(Installer, File.ReadAllBytes(path));
        // The server sends Content-Length, so the last report reaches 100; 300000 / 1048576 ≈
        // 0.29, which rounds to 0.3 MB.
        Assert.Equal(100, reports[^1].Percentage);
        Assert.True(reports[0].Percentage < 100);
        Assert.Equal("0.3 MB of 0.3 MB", reports[^1].Display);
    }

    [Fact]
    public async Task AMismatchedInstallerIsNotKept()
    {
        var service = new UpdateService(_root + "new.json");
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            service.DownloadAndVerifyInstallerAsync(Release("bad-setup.exe", new string('0', 64)), null, CancellationToken.None));
        Assert.False(File.Exists(Path.Combine(Folder, "bad-setup.exe")));
    }

    [Fact]
    public async Task ACancelledDownloadIsNotKept()
    {
        using var cancellation = new CancellationTokenSource();
        var service = new UpdateService(_root + "new.json");
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.DownloadAndVerifyInstallerAsync(
            Release("cancel-setup.exe", InstallerHash), new Reporter(_ => cancellation.Cancel()), cancellation.Token));
        Assert.False(File.Exists(Path.Combine(Folder, "cancel-setup.exe")));
    }

    public void Dispose() => _listener.Close();

    private sealed class Reporter(Action<UpdateDownloadProgress> report) : IProgress<UpdateDownloadProgress>
    {
        public void Report(UpdateDownloadProgress value) => report(value);
    }
}
