/*
 * Shows an available release's version, date, notes and a portable-copy notice, and downloads its
 * installer when the user chooses Install. Install_Click sets a downloading flag and creates a
 * cancellation source, then awaits UpdateService.DownloadAndVerifyInstallerAsync and feeds
 * progress into the bar and status text. Later, Cancel and closing the window all turn into a
 * cancellation request while a download runs. A failure or cancellation resets the controls
 * through ResetAfterDownload, and success sets InstallerPath and closes with true.
 */
using System.Windows;
using SoundBoard.Services;

namespace SoundBoard.Views;

public partial class UpdateWindow : Window
{
    private readonly UpdateService _updateService;
    private readonly UpdateRelease _release;
    /// <summary>
    /// Exists only while a download runs; ResetAfterDownload disposes it and sets it back to null.
    /// </summary>
    private CancellationTokenSource? _downloadCancellation;
    /// <summary>
    /// Set by Install_Click and cleared on completion, failure or cancellation; the Closing
    /// handler, Later_Click and the re-entry guard all depend on it.
    /// </summary>
    private bool _downloading;

    public UpdateWindow(UpdateService updateService, UpdateRelease release, bool isPortable)
    {
        InitializeComponent();
        _updateService = updateService;
        _release = release;
        VersionText.Text = "Version " + release.DisplayVersion + (string.IsNullOrWhiteSpace(release.Date) ? string.Empty : " — " + release.Date);
        ReleaseNotesList.ItemsSource = release.Notes;
        PortableNoticeText.Visibility = isPortable ? Visibility.Visible : Visibility.Collapsed;
        Closing += (_, e) =>
        {
            if (!_downloading)
            {
                return;
            }

            // Closing is refused during a download. Cancellation is requested instead, and the
            // window stays open until the awaited call ends and the controls are reset.
            e.Cancel = true;
            _downloadCancellation?.Cancel();
        };
    }

    /// <summary>
    /// Set only after the download call returns and cleared on any failure, so after a true
    /// DialogResult it holds the path the service returned.
    /// </summary>
    public string? InstallerPath { get; private set; }

    private async void Install_Click(object sender, RoutedEventArgs e)
    {
        if (_downloading)
        {
            return;
        }

        _downloading = true;
        _downloadCancellation = new CancellationTokenSource();
        DownloadProgressBar.Visibility = Visibility.Visible;
        InstallButton.IsEnabled = false;
        LaterButton.Content = "Cancel";
        DownloadStatusText.Text = "Starting secure download…";

        // Progress captures the UI synchronization context here, so the callback can update the
        // controls safely even when the service reports from another thread.
        var progress = new Progress<UpdateDownloadProgress>(value =>
        {
            DownloadProgressBar.Value = value.Percentage;
            DownloadStatusText.Text = $"Downloading {value.Display} ({value.Percentage:0}%)";
        });

        try
        {
            InstallerPath = await _updateService.DownloadAndVerifyInstallerAsync(_release, progress, _downloadCancellation.Token);
            DownloadProgressBar.Value = 100;
            DownloadStatusText.Text = "Download complete and SHA-256 verified. Opening the installer…";
            // The flag is cleared before DialogResult is set. Setting DialogResult closes the
            // window, and with the flag still set the Closing handler would cancel that close.
            _downloading = false;
            DialogResult = true;
        }
        catch (OperationCanceledException)
        {
            ResetAfterDownload("Download cancelled. No partial update was kept.");
        }
        catch (Exception exception)
        {
            // GetBaseException shows the innermost cause rather than a wrapper's message.
            ResetAfterDownload("Update download failed: " + exception.GetBaseException().Message);
        }
    }

    private void Later_Click(object sender, RoutedEventArgs e)
    {
        // While downloading, this button acts as Cancel. It only requests cancellation; the reset
        // happens when Install_Click catches the OperationCanceledException.
        if (_downloading)
        {
            DownloadStatusText.Text = "Cancelling download…";
            _downloadCancellation?.Cancel();
            return;
        }

        DialogResult = false;
    }

    private void ResetAfterDownload(string status)
    {
        _downloading = false;
        _downloadCancellation?.Dispose();
        _downloadCancellation = null;
        InstallerPath = null;
        InstallButton.IsEnabled = true;
        LaterButton.Content = "Later";
        DownloadStatusText.Text = status;
    }
}
