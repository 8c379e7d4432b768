/*
 * Turns launch-at-login on or off by writing or removing a per-user Run registry value. That value
 * holds the current executable with a --minimized argument. IsEnabled treats a missing, blank or
 * unreadable value as off. TrySetEnabled reports a failure through its out error rather than
 * throwing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Microsoft.Win32;

namespace SoundBoard.Services;

// Current-user Run key only: never touches HKLM and needs no elevation.
public sealed class StartupService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    private const string ValueName = "SoundBoard";

    public bool IsEnabled
    {
        get
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
                string? value = key?.GetValue(ValueName) as string;
                // A value that is present but empty or whitespace counts as disabled.
                return value is not null && !string.IsNullOrWhiteSpace(value);
            }
            catch
            {
                // Any failure while reading the registry is reported as disabled rather than
                // thrown.
                return false;
            }
        }
    }

    [SuppressMessage("Reliability", "CA1031:Do not catch general exception types",
        Justification = "Registry access can fail for several unrelated environmental reasons; the caller shows a friendly message instead.")]
    public bool TrySetEnabled(bool enabled, out string? error)
    {
        try
        {
            // Opens the key for writing, or creates it if it does not exist yet.
            using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath, true);

            if (enabled)
            {
                string? executablePath = Environment.ProcessPath;

                if (string.IsNullOrWhiteSpace(executablePath))
                {
                    throw new InvalidOperationException("The application executable path is unavailable.");
                }

                key.SetValue(ValueName, BuildCommand(executablePath), RegistryValueKind.String);
            }
            else
            {
                // Disabling when no value is present still succeeds.
                key.DeleteValue(ValueName, throwOnMissingValue: false);
            }

            error = null;
            return true;
        }
        catch (Exception exception)
        {
            error = exception.Message;
            return false;
        }
    }

    /// <summary>
    /// The quotes keep a path containing spaces together as a single argument. For example, a path
    /// under Program Files becomes the quoted path followed by --minimized.
    /// </summary>
    internal static string BuildCommand(string executablePath) => $"\"{executablePath}\" --minimized";
}
