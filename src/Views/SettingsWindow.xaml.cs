/*
 * Shows import, window, playback and update options as check boxes and a slider, filled from
 * constructor arguments, and exposes the user's choices as read-only properties. The caller reads
 * these after a true DialogResult. A simultaneous-sound limit of 0 means unlimited: it is shown by
 * the unlimited check box, while the slider keeps a separate value from 1 to 12. The window does
 * not check for updates itself. It raises CheckForUpdatesRequested, and the owner reports progress
 * back through SetUpdateCheckState.
 */
using System.Diagnostics;
using System.Windows.Navigation;
using System.Windows;

namespace SoundBoard.Views;

public partial class SettingsWindow : Window
{
    public bool CopyImportedSounds => CopySoundsCheck.IsChecked == true;
    public bool NormalizeOnImport => NormalizeCheck.IsChecked == true;
    public bool MinimizeToTrayOnClose => CloseToTrayCheck.IsChecked == true;
    public bool StartWithWindows => StartWindowsCheck.IsChecked == true;
    public bool CheckForUpdatesAutomatically => AutomaticUpdatesCheck.IsChecked == true;
    /// <summary>
    /// A checked unlimited box always yields 0, whatever the slider shows. Otherwise the slider's
    /// double is rounded, giving a value from 1 to 12.
    /// </summary>
    public int MaxSimultaneousSounds => UnlimitedSoundsCheck.IsChecked == true ? 0 : (int)Math.Round(SoundLimitSlider.Value);
    /// <summary>
    /// Raised by the Check now button; the handler is expected to call SetUpdateCheckState to show
    /// progress and the result.
    /// </summary>
    public event EventHandler? CheckForUpdatesRequested;

    public SettingsWindow(bool copyImportedSounds, bool normalizeOnImport, bool minimizeToTrayOnClose, bool startWithWindows, bool checkForUpdatesAutomatically, int maxSimultaneousSounds)
    {
        InitializeComponent();
        CopySoundsCheck.IsChecked = copyImportedSounds;
        NormalizeCheck.IsChecked = normalizeOnImport;
        CloseToTrayCheck.IsChecked = minimizeToTrayOnClose;
        StartWindowsCheck.IsChecked = startWithWindows;
        AutomaticUpdatesCheck.IsChecked = checkForUpdatesAutomatically;
        // Only exactly 0 selects unlimited.
        UnlimitedSoundsCheck.IsChecked = maxSimultaneousSounds == 0;
        // With 0 the slider is parked at 6, so unchecking the unlimited box starts from there.
        // Other values are clamped into the slider's range: 20 becomes 12, and -3 becomes 1.
        SoundLimitSlider.Value = Math.Clamp(maxSimultaneousSounds == 0 ? 6 : maxSimultaneousSounds, 1, 12);

        var version = typeof(SettingsWindow).Assembly.GetName().Version;
        // ToString(3) shows major.minor.build. An assembly with no version shows "unknown
        // version".
        VersionText.Text = "SoundBoard " + (version?.ToString(3) ?? "unknown version");
        UpdateSoundLimitUi();
    }

    public void SetUpdateCheckState(bool checking, string status)
    {
        // Disabling the button while checking keeps a second request from being raised before the
        // first reports back.
        CheckUpdatesButton.IsEnabled = !checking;
        CheckUpdatesButton.Content = checking ? "Checking…" : "Check now";
        UpdateStatusText.Text = status;
    }

    private void CheckUpdates_Click(object sender, RoutedEventArgs e) => CheckForUpdatesRequested?.Invoke(this, EventArgs.Empty);
    private void UnlimitedSoundsCheck_Changed(object sender, RoutedEventArgs e) => UpdateSoundLimitUi();
    private void SoundLimitSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The null check lets the handler do nothing if the slider fires before the text block's
        // field is assigned.
        if (SoundLimitValueText is not null)
        {
            SoundLimitValueText.Text = Math.Round(e.NewValue).ToString();
        }
    }

    private void UpdateSoundLimitUi()
    {
        // Returns early while the named elements are not yet assigned, so a call made too early
        // does nothing.
        if (SoundLimitPanel is null)
        {
            return;
        }

        // The limit panel is disabled whenever unlimited is checked, which keeps the slider from
        // being changed while its value is ignored.
        SoundLimitPanel.IsEnabled = UnlimitedSoundsCheck.IsChecked != true;
        SoundLimitValueText.Text = Math.Round(SoundLimitSlider.Value).ToString();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute hands the link's absolute URI to the shell, which opens it with the
        // system's default handler.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void Save_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
