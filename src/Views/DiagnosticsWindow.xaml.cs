/*
 * Shows a diagnostic report as read-only text and exports the application log to a file the user
 * chooses. The result of AppLog.Export decides whether a success message or the returned error
 * text is shown.
 */
using System.Windows;
using SoundBoard.Services;

namespace SoundBoard.Views;

public partial class DiagnosticsWindow : Window
{
    private readonly AppLog _log;

    public DiagnosticsWindow(string report, AppLog log)
    {
        InitializeComponent();
        ReportText.Text = report;
        _log = log;
    }

    private void ExportLog_Click(object sender, RoutedEventArgs e)
    {
        // The suggested file name carries the local time to the minute.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Export SoundBoard diagnostic log",
            Filter = "Log files (*.log)|*.log|Text files (*.txt)|*.txt",
            FileName = $"SoundBoard-diagnostics-{DateTime.Now:yyyyMMdd-HHmm}.log"
        };
        // ShowDialog returns a nullable bool, so anything other than true is treated as cancel.
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        if (_log.Export(dialog.FileName, out var error))
        {
            MessageBox.Show(this, "Diagnostic log exported.", "SoundBoard", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
            MessageBox.Show(this, error, "Couldn't export log", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
