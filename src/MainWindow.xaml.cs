/*
 * The main window: profiles, the sound tiles of the selected profile, devices, volumes and meters, and the buttons
 * that open every other window. Each sound of the shown profile is decoded into a CachedSound off the UI thread and
 * played through the AudioEngine. Hotkeys are registered with RegisterHotKey on this window's handle, so they act
 * while other programs have focus. Every change is saved through ConfigService.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using SoundBoard.Models;
using SoundBoard.Services;
using SoundBoard.Views;

namespace SoundBoard;

public partial class MainWindow : Window
{
    /// <summary>
    /// WM_HOTKEY is posted to _handle when a registered hotkey is pressed. Every registration ORs
    /// in MOD_NOREPEAT, so holding a key down doesn't send repeated presses.
    /// </summary>
    private const int WmHotkey = 0x0312;
    private const uint ModNoRepeat = 0x4000;

    private readonly AppConfig _config;
    private readonly ConfigService _configService;
    private readonly AppLog _log;
    private readonly AudioEngine _engine;
    private readonly DeviceService _devices;
    private readonly StartupService _startup;
    private readonly UpdateService _updates;
    private readonly TrayIconService _tray;
    /// <summary>
    /// Decoded sounds keyed by SoundItem.Id. An entry exists only after a successful load, and
    /// PlayOrStop and EditClip_Click refuse any item without one.
    /// </summary>
    private readonly Dictionary<string, CachedSound> _loadedSounds = new();
    /// <summary>
    /// Maps registered hotkey ids to their actions. The ids run 1..n over successful registrations,
    /// and the map is emptied whenever hotkeys are unregistered.
    /// </summary>
    private readonly Dictionary<int, Action> _hotkeyActions = new();
    private readonly IntPtr _handle;
    /// <summary>
    /// True while the constructor or RefreshDeviceLists sets controls from code, so the change
    /// handlers don't write those values back to the config or the engine.
    /// </summary>
    private bool _initializing = true;
    private bool _exiting;
    private bool _trayHintShown;
    /// <summary>
    /// The mouse-down position and tile, used to tell a click that plays a sound from a drag that
    /// reorders it.
    /// </summary>
    private Point _dragStart;
    private SoundItem? _pressedItem;

    public MainWindow(AppConfig config, ConfigService configService, AppLog log, AudioEngine engine, DeviceService devices,
        StartupService startup, UpdateService updates, TrayIconService tray)
    {
        InitializeComponent();
        _config = config;
        _configService = configService;
        _log = log;
        _engine = engine;
        _devices = devices;
        _startup = startup;
        _updates = updates;
        _tray = tray;

        // EnsureHandle creates the native window without showing it, so hotkeys can be registered
        // and WM_HOTKEY received even when the app starts hidden in the tray.
        _handle = new WindowInteropHelper(this).EnsureHandle();
        HwndSource.FromHwnd(_handle).AddHook(WndProc);

        // Engine and device events go through Dispatcher.BeginInvoke, so controls are only touched
        // on the UI thread, whichever thread raises them.
        _engine.ErrorOccurred += message => Dispatcher.BeginInvoke(() => ShowStatus(message, isError: true));
        _engine.LevelsChanged += (mic, output) => Dispatcher.BeginInvoke(() =>
        {
            MicMeter.Value = mic;
            OutputMeter.Value = output;
        });
        _engine.ActiveSoundsChanged += active => Dispatcher.BeginInvoke(() => ShowPlaying(active));
        _devices.DevicesChanged += () => Dispatcher.BeginInvoke(RefreshDeviceLists);

        // These assignments happen while _initializing is true, so the value-changed handlers
        // return without saving.
        SoundboardVolumeSlider.Value = _config.SoundboardVolume;
        MicVolumeSlider.Value = _config.MicVolume;
        MuteCheck.IsChecked = _config.IsMicMuted;
        RefreshDeviceLists();

        if (_config.Profiles.Count == 0)
        {
            _config.Profiles.Add(new SoundProfile { Name = "Default" });
        }
        // A selection change raised by setting ItemsSource is ignored. Clearing _initializing
        // first makes the next assignment run ProfileBox_SelectionChanged, which fills the tiles,
        // starts loading the sounds and registers the hotkeys.
        ProfileBox.ItemsSource = _config.Profiles;
        _initializing = false;
        ProfileBox.SelectedItem = SelectedProfile;

        if (_config.CheckForUpdatesAutomatically)
        {
            // Started without awaiting; the method catches its own failures and only logs them.
            _ = CheckForUpdatesInBackgroundAsync();
        }
    }

    /// <summary>
    /// Falls back to the first profile when SelectedProfileId is null or names a removed profile,
    /// so at least one profile must exist.
    /// </summary>
    private SoundProfile SelectedProfile => _config.Profiles.FirstOrDefault(p => p.Id == _config.SelectedProfileId) ?? _config.Profiles[0];

    public void ExitApplication()
    {
        // Marks a real exit, so OnClosing doesn't turn the close into hiding the window in the
        // tray.
        _exiting = true;
        Application.Current.Shutdown();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // With the tray option on, closing hides the window instead; the balloon explaining this
        // appears once per run.
        if (!_exiting && _config.MinimizeToTrayOnClose)
        {
            e.Cancel = true;
            Hide();
            if (!_trayHintShown)
            {
                _tray.ShowBalloon("SoundBoard", "SoundBoard keeps running in the tray. Right-click the tray icon to exit.");
                _trayHintShown = true;
            }
            return;
        }
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        UnregisterHotkeys();
        base.OnClosed(e);
    }

    private void Save()
    {
        if (!_configService.Save(_config))
        {
            ShowStatus(_configService.LastWarning ?? "Settings couldn't be saved.", isError: true);
        }
    }

    private void ShowStatus(string message, bool isError = false)
    {
        if (isError) _log.Error(message);
        else _log.Info(message);
        StatusText.Text = message;
    }

    // Profiles

    private void ProfileBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignored while initializing and when the selection is cleared, which leaves the tiles,
        // hotkeys and saved selection as they were.
        if (_initializing || ProfileBox.SelectedItem is not SoundProfile profile) return;
        _config.SelectedProfileId = profile.Id;
        SoundTiles.ItemsSource = profile.Sounds;
        // Switching profiles doesn't stop sounds, so tiles of this profile that are still playing
        // are marked.
        ShowPlaying(_engine.GetActiveSounds());
        // Loads start in parallel without awaiting. LoadSoundAsync returns at once for sounds
        // already decoded, so switching back to a profile doesn't decode again.
        foreach (var item in profile.Sounds) _ = LoadSoundAsync(item);
        // Sound hotkeys exist only for the shown profile, so they are registered again on every
        // switch.
        RegisterHotkeys();
        Save();
    }

    private void ShowPlaying(IReadOnlyList<string> active)
    {
        foreach (var item in SelectedProfile.Sounds) item.IsPlaying = active.Contains(item.Id);
    }

    private void NewProfile_Click(object sender, RoutedEventArgs e)
    {
        var input = new TextInputWindow("Name of the new profile:", "New profile") { Owner = this };
        if (input.ShowDialog() != true) return;
        var profile = new SoundProfile { Name = input.ResultText };
        _config.Profiles.Add(profile);
        // Profiles is a plain List, so the box is refreshed by hand. Selecting the new profile
        // then saves it through ProfileBox_SelectionChanged.
        ProfileBox.Items.Refresh();
        ProfileBox.SelectedItem = profile;
    }

    private void RenameProfile_Click(object sender, RoutedEventArgs e)
    {
        var profile = SelectedProfile;
        var input = new TextInputWindow("New name of this profile:", profile.Name) { Owner = this };
        if (input.ShowDialog() != true) return;
        profile.Name = input.ResultText;
        ProfileBox.Items.Refresh();
        Save();
    }

    private void RemoveProfile_Click(object sender, RoutedEventArgs e)
    {
        if (_config.Profiles.Count <= 1) return;
        var profile = SelectedProfile;
        // The profile's sounds are stopped and their copies deleted before the profile is dropped
        // from the config.
        foreach (var item in profile.Sounds) ForgetSound(item);
        _config.Profiles.Remove(profile);
        ProfileBox.Items.Refresh();
        // Selecting the first remaining profile runs ProfileBox_SelectionChanged, which
        // re-registers hotkeys without the removed sounds and saves the removal.
        ProfileBox.SelectedItem = _config.Profiles[0];
    }

    // Sounds

    private async Task<CachedSound?> LoadSoundAsync(SoundItem item)
    {
        // Returns the cached decode when there is one; otherwise the tile shows loading until the
        // decode finishes or fails.
        if (_loadedSounds.TryGetValue(item.Id, out var loaded)) return loaded;
        item.IsLoading = true;
        item.LoadError = null;
        try
        {
            // The path is read on the UI thread and the file is decoded to the engine's mix format
            // on the thread pool. The await resumes on the UI thread, so the cache and the item
            // change only there.
            var path = item.FilePath;
            var sound = await Task.Run(() => new CachedSound(path, _engine.MixFormat));
            _loadedSounds[item.Id] = sound;
            return sound;
        }
        catch (Exception ex)
        {
            // A failed decode returns null and keeps the message in LoadError, which PlayOrStop
            // shows when the tile is clicked.
            item.LoadError = ex.Message;
            _log.Error($"Couldn't load \"{item.Name}\" ({item.FilePath}): {ex.Message}");
            return null;
        }
        finally
        {
            item.IsLoading = false;
        }
    }

    private void PlayOrStop(SoundItem item)
    {
        // A playing tile is stopped. Otherwise the sound plays only if its decode is cached; if
        // not, the status says whether it is still loading or failed.
        if (item.IsPlaying)
        {
            _engine.StopSound(item.Id);
        }
        else if (_loadedSounds.TryGetValue(item.Id, out var sound))
        {
            _engine.PlaySound(item, sound);
        }
        else
        {
            ShowStatus(item.IsLoading ? $"\"{item.Name}\" is still loading." : $"\"{item.Name}\" couldn't be loaded: {item.LoadError}");
        }
    }

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Import sounds",
            Filter = "Audio files (*.mp3;*.wav;*.ogg)|*.mp3;*.wav;*.ogg",
            Multiselect = true,
        };
        if (dialog.ShowDialog(this) == true) _ = ImportAsync(dialog.FileNames);
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is string[] files) _ = ImportAsync(files);
    }

    private async Task ImportAsync(IEnumerable<string> files)
    {
        // Read once, so every file goes into the profile that was selected when the import
        // started, even if the selection changes during the awaits.
        var profile = SelectedProfile;
        foreach (var file in AudioFileSupport.FilterSupported(files))
        {
            var item = new SoundItem { Name = Path.GetFileNameWithoutExtension(file), FilePath = file };
            // With copying on, the sound is saved under its new Id and marked managed, so
            // ForgetSound later deletes the copy. A failed copy skips only that file.
            if (_config.CopyImportedSounds)
            {
                try
                {
                    item.FilePath = _configService.SaveSoundCopy(file, item.Id)!;
                    item.IsManaged = true;
                }
                catch (Exception ex)
                {
                    ShowStatus($"Couldn't copy \"{file}\": {ex.Message}", isError: true);
                    continue;
                }
            }
            profile.Sounds.Add(item);
            SoundTiles.Items.Refresh();
            // Each file is decoded before the next one is copied. With normalizing on, the decoded
            // sound's RecommendedGain replaces the item's volume; a failed decode leaves the
            // volume as it was.
            var sound = await LoadSoundAsync(item);
            if (_config.NormalizeOnImport && sound != null) item.Volume = sound.RecommendedGain;
            // Saving after every file keeps the files already imported even if a later one fails.
            Save();
        }
    }

    private void Tile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _pressedItem = (sender as FrameworkElement)?.DataContext as SoundItem;
        _dragStart = e.GetPosition(this);
    }

    private void Tile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // ReferenceEquals requires the release to land on the pressed tile, so pressing one tile
        // and releasing on another does nothing.
        if (_pressedItem != null && ReferenceEquals(_pressedItem, (sender as FrameworkElement)?.DataContext)) PlayOrStop(_pressedItem);
        _pressedItem = null;
    }

    private void Tile_MouseMove(object sender, MouseEventArgs e)
    {
        if (_pressedItem == null || e.LeftButton != MouseButtonState.Pressed) return;
        var moved = e.GetPosition(this) - _dragStart;
        // Movement under the system drag distance on both axes stays a click. For example, with
        // 4-pixel minimums, a move of (3, 2) doesn't start a drag.
        if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

        var dragged = _pressedItem;
        // Clearing the pressed tile keeps the mouse-up after the drop from also playing it.
        _pressedItem = null;
        dragged.IsDragging = true;
        // DoDragDrop blocks until the drag ends, so the flags below are reset whether or not the
        // drop landed on a tile.
        DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(SoundItem), dragged), DragDropEffects.Move);
        dragged.IsDragging = false;
        foreach (var item in SelectedProfile.Sounds) item.ShowDropBefore = item.ShowDropAfter = false;
    }

    private void Tile_DragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(typeof(SoundItem)) is not SoundItem dragged || (sender as FrameworkElement)?.DataContext is not SoundItem target) return;
        // The left half of the hovered tile marks a drop before it and the right half after it.
        // For example, X = 50 on a 120-wide tile puts the marker before.
        var before = e.GetPosition((IInputElement)sender).X < ((FrameworkElement)sender).ActualWidth / 2;
        // All markers are cleared first, so only the hovered tile shows one; hovering the dragged
        // tile itself shows none.
        foreach (var item in SelectedProfile.Sounds) item.ShowDropBefore = item.ShowDropAfter = false;
        if (!ReferenceEquals(dragged, target))
        {
            target.ShowDropBefore = before;
            target.ShowDropAfter = !before;
        }
        e.Effects = DragDropEffects.Move;
        e.Handled = true;
    }

    private void Tile_DragLeave(object sender, DragEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is SoundItem target) target.ShowDropBefore = target.ShowDropAfter = false;
    }

    private void Tile_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(typeof(SoundItem)) is not SoundItem dragged || (sender as FrameworkElement)?.DataContext is not SoundItem target) return;
        e.Handled = true;
        if (ReferenceEquals(dragged, target)) return;
        // The side comes from the marker that Tile_DragOver set on the target.
        var after = target.ShowDropAfter;
        var sounds = SelectedProfile.Sounds;
        sounds.Remove(dragged);
        // The index is taken after removal. Dragging A after C in [A, B, C] leaves [B, C] with C
        // at 1, so A goes in at 2, giving [B, C, A].
        sounds.Insert(sounds.IndexOf(target) + (after ? 1 : 0), dragged);
        SoundTiles.Items.Refresh();
        Save();
    }

    private static SoundItem? MenuItemSound(object sender) => (sender as FrameworkElement)?.DataContext as SoundItem;

    private void RenameSound_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        var input = new TextInputWindow("New name of this sound:", item.Name) { Owner = this };
        if (input.ShowDialog() != true) return;
        item.Name = input.ResultText;
        Save();
    }

    private void EditClip_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        // The clip editor needs the decoded sound, so an item that is still loading or failed to
        // load can't be edited.
        if (!_loadedSounds.TryGetValue(item.Id, out var sound))
        {
            ShowStatus($"\"{item.Name}\" isn't loaded, so it can't be edited.");
            return;
        }
        var editor = new ClipEditorWindow(item, sound) { Owner = this };
        if (editor.ShowDialog() != true) return;
        item.Category = editor.ResultCategory;
        item.TrimStartSeconds = editor.ResultStart;
        item.TrimEndSeconds = editor.ResultEnd;
        item.FadeInSeconds = editor.ResultFadeIn;
        item.FadeOutSeconds = editor.ResultFadeOut;
        item.Volume = editor.ResultVolume;
        Save();
    }

    private void SoundVolume_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        var window = new VolumeAdjustWindow(item.Name, item.Volume) { Owner = this };
        if (window.ShowDialog() != true) return;
        item.Volume = window.ResultVolume;
        Save();
    }

    private void SetIcon_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        var dialog = new OpenFileDialog { Title = "Choose an icon", Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico" };
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            // Clearing first makes the next assignment a real change, even when the copy is saved
            // under the same path as the old icon.
            item.IconPath = null;
            item.IconPath = _configService.SaveIconCopy(dialog.FileName, item.Id);
            Save();
        }
        catch (Exception ex)
        {
            ShowStatus($"Couldn't set the icon: {ex.Message}", isError: true);
        }
    }

    private void RemoveIcon_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        _configService.DeleteIconCopy(item.Id);
        item.IconPath = null;
        Save();
    }

    private void DeleteSound_Click(object sender, RoutedEventArgs e)
    {
        if (MenuItemSound(sender) is not SoundItem item) return;
        // ForgetSound runs before removal, so a playing copy is stopped. Hotkeys are registered
        // again so the deleted sound's key is freed.
        ForgetSound(item);
        SelectedProfile.Sounds.Remove(item);
        SoundTiles.Items.Refresh();
        RegisterHotkeys();
        Save();
    }

    /// <summary>Stops a sound that is being removed, drops its decoded copy and deletes its copies in the settings folder.</summary>
    private void ForgetSound(SoundItem item)
    {
        _engine.StopSound(item.Id);
        _loadedSounds.Remove(item.Id);
        if (item.IsManaged) _configService.DeleteSoundCopy(item.Id);
        _configService.DeleteIconCopy(item.Id);
    }

    // Devices, volumes and meters

    private NAudio.CoreAudioApi.MMDevice? OpenDevice(string? id) => id == null ? null : _devices.OpenDevice(id);

    /// <summary>
    /// Refills the device boxes, showing the device the user chose while it is present and the fallback while it isn't.
    /// A box whose shown device changed (at start, unplugged, plugged back in, a new default) is opened in the engine;
    /// the config keeps the user's choice.
    /// </summary>
    private void RefreshDeviceLists()
    {
        // The previous flag is restored rather than cleared, because this also runs from the
        // constructor while _initializing is true. While the flag is set, filling the boxes can't
        // reach Device_SelectionChanged and overwrite saved choices with fallbacks.
        var wasInitializing = _initializing;
        _initializing = true;
        var snapshot = _devices.GetSnapshot();
        var micChanged = Fill(MicBox, snapshot.CaptureDevices, _config.MicrophoneDeviceId, snapshot.DefaultCaptureId);
        var speakerChanged = Fill(SpeakerBox, snapshot.RenderDevices, _config.SpeakerDeviceId, snapshot.DefaultRenderId);
        var outputChanged = Fill(OutputBox, snapshot.RenderDevices, _config.DiscordOutputDeviceId, snapshot.SuggestedDiscordOutputId);
        _initializing = wasInitializing;
        // Only boxes whose shown device changed reopen a device, so a notification that leaves the
        // shown devices alone reopens nothing.
        if (micChanged) _engine.SetMicDevice(OpenDevice(MicBox.SelectedValue as string));
        if (speakerChanged) _engine.SetSpeakerDevice(OpenDevice(SpeakerBox.SelectedValue as string));
        if (outputChanged) _engine.SetCableDevice(OpenDevice(OutputBox.SelectedValue as string));

        static bool Fill(ComboBox box, IReadOnlyList<AudioDeviceInfo> devices, string? chosen, string? fallback)
        {
            var shown = box.SelectedValue as string;
            box.ItemsSource = devices;
            // The saved choice wins while it is present. For example, with the chosen microphone
            // unplugged, the default capture device is shown and opened; once the microphone is
            // back, the choice is shown again.
            box.SelectedValue = devices.Any(d => d.Id == chosen) ? chosen : fallback;
            // Compares the id shown before refilling with the one shown after; the same id means
            // no reopen.
            return box.SelectedValue as string != shown;
        }
    }

    private void Device_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Acts on user picks only, because code that fills the boxes sets _initializing first.
        if (_initializing) return;
        var id = ((ComboBox)sender).SelectedValue as string;
        if (sender == MicBox)
        {
            _config.MicrophoneDeviceId = id;
            _engine.SetMicDevice(OpenDevice(id));
        }
        else if (sender == SpeakerBox)
        {
            _config.SpeakerDeviceId = id;
            _engine.SetSpeakerDevice(OpenDevice(id));
        }
        else
        {
            _config.DiscordOutputDeviceId = id;
            _engine.SetCableDevice(OpenDevice(id));
        }
        Save();
    }

    private void Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_initializing) return;
        // Both sliders share this handler, so both values are copied to the engine and the config
        // each time.
        _engine.SoundboardVolume = _config.SoundboardVolume = SoundboardVolumeSlider.Value;
        _engine.MicVolume = _config.MicVolume = MicVolumeSlider.Value;
        Save();
    }

    private void Mute_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _engine.IsMicMuted = _config.IsMicMuted = MuteCheck.IsChecked == true;
        Save();
    }

    private void StopAll_Click(object sender, RoutedEventArgs e) => _engine.StopAllSounds();

    // Hotkeys

    private void Hotkeys_Click(object sender, RoutedEventArgs e)
    {
        var profile = SelectedProfile;
        var entries = new List<HotkeyEditorEntry>
        {
            Entry(HotkeyTargetKind.StopAll, "StopAll", "Stop all sounds", "Global", _config.StopAllHotkey),
            Entry(HotkeyTargetKind.ToggleMic, "ToggleMic", "Mute / unmute microphone", "Global", _config.ToggleMicHotkey),
        };
        // The editor lists the global actions, one switch key per profile, and the sounds of the
        // selected profile only.
        entries.AddRange(_config.Profiles.Select(p => Entry(HotkeyTargetKind.Profile, p.Id, "Switch to " + p.Name, "Global", p.SwitchHotkey)));
        entries.AddRange(profile.Sounds.Select(s => Entry(HotkeyTargetKind.Sound, s.Id, s.Name, profile.Name, new HotkeyBinding { Key = s.HotkeyKey, Modifiers = s.HotkeyModifiers })));

        var window = new HotkeyManagerWindow(entries) { Owner = this };
        if (window.ShowDialog() != true) return;
        // Each result is written back according to its kind and TargetId; a profile or sound that
        // no longer matches is skipped.
        foreach (var entry in window.ResultEntries)
        {
            var binding = new HotkeyBinding { Key = entry.Key, Modifiers = entry.Modifiers };
            switch (entry.Kind)
            {
                case HotkeyTargetKind.StopAll: _config.StopAllHotkey = binding; break;
                case HotkeyTargetKind.ToggleMic: _config.ToggleMicHotkey = binding; break;
                case HotkeyTargetKind.Profile:
                    var target = _config.Profiles.FirstOrDefault(p => p.Id == entry.TargetId);
                    if (target != null) target.SwitchHotkey = binding;
                    break;
                case HotkeyTargetKind.Sound:
                    var sound = profile.Sounds.FirstOrDefault(s => s.Id == entry.TargetId);
                    if (sound != null)
                    {
                        sound.HotkeyKey = entry.Key;
                        sound.HotkeyModifiers = entry.Modifiers;
                    }
                    break;
            }
        }
        RegisterHotkeys();
        Save();

        static HotkeyEditorEntry Entry(HotkeyTargetKind kind, string id, string name, string scope, HotkeyBinding binding) => new()
        {
            Kind = kind,
            TargetId = id,
            Name = name,
            Scope = scope,
            Key = binding.Key,
            Modifiers = binding.Modifiers,
        };
    }

    private void RegisterHotkeys()
    {
        // Everything is unregistered first, so ids start again at 1 and no stale action survives.
        UnregisterHotkeys();
        Register(_config.StopAllHotkey.Key, _config.StopAllHotkey.Modifiers, _engine.StopAllSounds);
        Register(_config.ToggleMicHotkey.Key, _config.ToggleMicHotkey.Modifiers, () => MuteCheck.IsChecked = MuteCheck.IsChecked != true);
        foreach (var profile in _config.Profiles)
        {
            var id = profile.Id;
            Register(profile.SwitchHotkey.Key, profile.SwitchHotkey.Modifiers, () => ProfileBox.SelectedValue = id);
        }
        foreach (var item in SelectedProfile.Sounds)
        {
            var sound = item;
            Register(sound.HotkeyKey, sound.HotkeyModifiers, () => PlayOrStop(sound));
        }

        void Register(Key key, ModifierKeys modifiers, Action action)
        {
            // Key.None means unbound, and such an entry gets no id.
            if (key == Key.None) return;
            // Ids count successful registrations. After two keys register, the next one gets 3,
            // and a key that fails leaves its id for the next.
            var id = _hotkeyActions.Count + 1;
            // WPF ModifierKeys flags have the same values as the Win32 MOD_ALT, MOD_CONTROL,
            // MOD_SHIFT and MOD_WIN flags, so the cast passes them unchanged; the key is converted
            // to a virtual-key code.
            if (RegisterHotKey(_handle, id, (uint)modifiers | ModNoRepeat, (uint)KeyInterop.VirtualKeyFromKey(key)))
                _hotkeyActions[id] = action;
            else
                ShowStatus($"The hotkey {HotkeyFormatter.Format(key, modifiers, string.Empty)} is already used by another program.", isError: true);
        }
    }

    private void UnregisterHotkeys()
    {
        foreach (var id in _hotkeyActions.Keys) UnregisterHotKey(_handle, id);
        _hotkeyActions.Clear();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // For WM_HOTKEY, wParam carries the id given to RegisterHotKey. Unknown ids and other
        // messages pass through unhandled.
        if (msg == WmHotkey && _hotkeyActions.TryGetValue(wParam.ToInt32(), out var action))
        {
            action();
            handled = true;
        }
        return IntPtr.Zero;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    // Settings, updates, diagnostics and audio setup

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        var window = new SettingsWindow(_config.CopyImportedSounds, _config.NormalizeOnImport, _config.MinimizeToTrayOnClose,
            _startup.IsEnabled, _config.CheckForUpdatesAutomatically, _config.MaxSimultaneousSounds) { Owner = this };
        // The update check runs from inside the settings dialog, and its result or failure goes to
        // that dialog's status rather than the main window.
        window.CheckForUpdatesRequested += async (_, _) =>
        {
            window.SetUpdateCheckState(true, "Checking for updates…");
            try
            {
                var release = await _updates.CheckForUpdateAsync();
                window.SetUpdateCheckState(false, release == null ? "SoundBoard is up to date." : $"Version {release.DisplayVersion} is available.");
                if (release != null) ShowUpdate(release, window);
            }
            catch (Exception ex)
            {
                window.SetUpdateCheckState(false, "Couldn't check for updates: " + ex.Message);
            }
        };
        if (window.ShowDialog() != true) return;

        _config.CopyImportedSounds = window.CopyImportedSounds;
        _config.NormalizeOnImport = window.NormalizeOnImport;
        _config.MinimizeToTrayOnClose = window.MinimizeToTrayOnClose;
        _config.CheckForUpdatesAutomatically = window.CheckForUpdatesAutomatically;
        // The sound limit goes to the engine at once; the other options are read where they are
        // used.
        _engine.MaxSimultaneousSounds = _config.MaxSimultaneousSounds = window.MaxSimultaneousSounds;
        // Start with Windows is changed only when it differs from the current state. A failure is
        // reported, but the other settings are still saved.
        if (window.StartWithWindows != _startup.IsEnabled && !_startup.TrySetEnabled(window.StartWithWindows, out var error))
        {
            MessageBox.Show(this, "Start with Windows couldn't be changed: " + error, "SoundBoard", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        Save();
    }

    private async Task CheckForUpdatesInBackgroundAsync()
    {
        try
        {
            var release = await _updates.CheckForUpdateAsync();
            // When the window is hidden in the tray, the update dialog has no owner.
            if (release != null) ShowUpdate(release, IsVisible ? this : null);
        }
        catch (Exception ex)
        {
            // A failed background check is only logged as info, so an offline start shows nothing.
            _log.Info("Update check failed: " + ex.Message);
        }
    }

    private void ShowUpdate(UpdateRelease release, Window? owner)
    {
        // The app counts as installed when its folder lies under Program Files or Program Files
        // (x86). Empty folder paths are skipped, because every path starts with an empty string.
        var installed = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
            .Select(Environment.GetFolderPath)
            .Any(folder => folder.Length > 0 && AppContext.BaseDirectory.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
        // UpdateWindow is told the copy is portable when it runs from anywhere else.
        var window = new UpdateWindow(_updates, release, isPortable: !installed) { Owner = owner };
        if (window.ShowDialog() != true || window.InstallerPath == null) return;
        Process.Start(new ProcessStartInfo(window.InstallerPath) { UseShellExecute = true });
        ExitApplication();
    }

    private void Diagnostics_Click(object sender, RoutedEventArgs e)
    {
        var report = _engine.GetDiagnostics()
            + $"Device notifications: {(_devices.NotificationsAvailable ? "available" : "unavailable")}{Environment.NewLine}"
            + Environment.NewLine + "Recent log entries:" + Environment.NewLine
            + string.Join(Environment.NewLine, _log.RecentEntries);
        new DiagnosticsWindow(report, _log) { Owner = this }.ShowDialog();
    }

    private void AudioSetup_Click(object sender, RoutedEventArgs e)
    {
        // Passes only the friendly names of the shown devices, or null where a box has no
        // selection.
        new AudioSetupWindow(_engine,
            (MicBox.SelectedItem as AudioDeviceInfo)?.FriendlyName,
            (SpeakerBox.SelectedItem as AudioDeviceInfo)?.FriendlyName,
            (OutputBox.SelectedItem as AudioDeviceInfo)?.FriendlyName) { Owner = this }.ShowDialog();
    }
}
