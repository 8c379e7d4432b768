/*
 * Creates the services, loads the settings, opens the audio engine with the saved volumes and joins the tray icon to
 * the main window. "--minimized", which StartupService registers, starts with the window hidden in the tray.
 */
using System.Windows;
using SoundBoard.Services;

namespace SoundBoard;

public partial class App : Application
{
    /// <summary>
    /// Pack URI of an icon in the application's own resources, handed to TrayIconService.
    /// </summary>
    private const string TrayIconUri = "pack://application:,,,/Assets/SoundBoard.ico";

    private AudioEngine? _engine;
    private DeviceService? _devices;
    private TrayIconService? _tray;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var configService = new ConfigService();
        // The log is created before Load so that a load warning can be logged as well as shown in
        // a message box.
        var log = new AppLog(configService.LogPath);
        var config = configService.Load();
        if (configService.LastWarning != null)
        {
            log.Error(configService.LastWarning);
            MessageBox.Show(configService.LastWarning, "SoundBoard", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // The engine starts with the saved volumes and mute state before MainWindow fills its
        // sliders from the same config.
        _engine = new AudioEngine
        {
            SoundboardVolume = config.SoundboardVolume,
            MicVolume = config.MicVolume,
            IsMicMuted = config.IsMicMuted,
            MaxSimultaneousSounds = config.MaxSimultaneousSounds,
        };
        _devices = new DeviceService();
        _tray = new TrayIconService(TrayIconUri, "SoundBoard");
        var window = new MainWindow(config, configService, log, _engine, _devices, new StartupService(), new UpdateService(), _tray);
        MainWindow = window;

        _tray.OpenRequested += () =>
        {
            window.Show();
            // Show alone doesn't restore a minimized window, so its state is set back to Normal
            // before Activate.
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        };
        _tray.StopAllRequested += _engine.StopAllSounds;
        _tray.ExitRequested += window.ExitApplication;

        // With --minimized the window is built but not shown; its handle already exists, so
        // hotkeys and the tray still work.
        if (!e.Args.Contains("--minimized"))
        {
            window.Show();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // A service is still null here if startup stopped before it was created.
        _engine?.Dispose();
        _devices?.Dispose();
        _tray?.Dispose();
        base.OnExit(e);
    }
}
