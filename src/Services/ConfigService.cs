/*
 * Persists AppConfig as indented JSON in a settings folder, which defaults to the user's
 * application-data folder. It also stores per-sound copies of audio files and icons, named by
 * sound ID. Saving writes a temporary file and swaps it in, keeping the previous file as a backup.
 * Loading falls back to that backup when the main file cannot be read, then repairs IDs, hotkeys
 * and ranges. LastWarning is reset at the start of each Load and Save and holds a message for the
 * caller to show afterwards.
 */
using System.IO;
using System.Text.Json;
using SoundBoard.Models;

namespace SoundBoard.Services;

public sealed class ConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };
    private readonly string _configDir;
    private readonly string _configPath;
    private readonly string _backupPath;
    private readonly string _iconsDir;
    private readonly string _soundsDir;

    public ConfigService(string? configDirectory = null)
    {
        _configDir = configDirectory ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "SoundBoard");
        _configPath = Path.Combine(_configDir, "config.json");
        _backupPath = Path.Combine(_configDir, "config.backup.json");
        _iconsDir = Path.Combine(_configDir, "Icons");
        _soundsDir = Path.Combine(_configDir, "Sounds");
    }

    public string ConfigDirectory => _configDir;
    public string ConfigPath => _configPath;
    public string LogPath => Path.Combine(_configDir, "SoundBoard.log");
    public string? LastWarning { get; private set; }

    public AppConfig Load()
    {
        LastWarning = null;
        // A missing file is treated as a first run: defaults are returned with no warning.
        if (!File.Exists(_configPath))
        {
            return new AppConfig();
        }

        try
        {
            return MigrateAndValidate(Deserialize(_configPath));
        }
        catch (Exception ex)
        {
            // Any failure reading the backup is swallowed, so the original error is the one
            // reported.
            try
            {
                if (File.Exists(_backupPath))
                {
                    var recovered = Deserialize(_backupPath);
                    LastWarning = "The main settings file was damaged, so SoundBoard recovered its backup.";
                    return MigrateAndValidate(recovered);
                }
            }
            catch
            {
            }

            LastWarning = $"Settings couldn't be loaded; defaults are being used ({ex.Message}).";
            return new AppConfig();
        }
    }

    public bool Save(AppConfig config)
    {
        LastWarning = null;
        var tempPath = _configPath + ".tmp";
        try
        {
            Directory.CreateDirectory(_configDir);
            var json = JsonSerializer.Serialize(config, JsonOptions);
            File.WriteAllText(tempPath, json);
            if (File.Exists(_configPath))
            {
                // File.Replace moves the temp file over the config and keeps the old config as
                // config.backup.json, so the backup holds the previously saved settings. On the
                // first save there is nothing to back up, so a plain move is used.
                File.Replace(tempPath, _configPath, _backupPath, ignoreMetadataErrors: true);
            }
            else
            {
                File.Move(tempPath, _configPath);
            }
            return true;
        }
        catch (Exception ex)
        {
            LastWarning = $"Settings couldn't be saved: {ex.Message}";
            try
            {
                // The leftover temp file is removed, and any failure here is ignored so the save
                // error stays in LastWarning.
                File.Delete(tempPath);
            }
            catch
            {
            }
            return false;
        }
    }

    public string? SaveIconCopy(string? sourcePath, string soundId)
    {
        Directory.CreateDirectory(_iconsDir);
        // Old copies are deleted first because the new file may have a different extension, which
        // overwrite would not replace.
        DeleteIconCopy(soundId);
        var destination = Path.Combine(_iconsDir, soundId + Path.GetExtension(sourcePath));
        File.Copy(sourcePath!, destination, overwrite: true);
        return destination;
    }

    public string? SaveSoundCopy(string? sourcePath, string soundId)
    {
        Directory.CreateDirectory(_soundsDir);
        DeleteSoundCopy(soundId);
        var destination = Path.Combine(_soundsDir, soundId + Path.GetExtension(sourcePath).ToLowerInvariant());
        File.Copy(sourcePath!, destination, overwrite: true);
        return destination;
    }

    public string SaveSound(Stream source, string extension, string soundId)
    {
        Directory.CreateDirectory(_soundsDir);
        DeleteSoundCopy(soundId);
        var destination = Path.Combine(_soundsDir, soundId + NormalizeExtension(extension));
        using var output = File.Create(destination);
        source.CopyTo(output);
        return destination;
    }

    public string SaveIcon(Stream source, string extension, string soundId)
    {
        Directory.CreateDirectory(_iconsDir);
        DeleteIconCopy(soundId);
        var destination = Path.Combine(_iconsDir, soundId + NormalizeExtension(extension));
        using var output = File.Create(destination);
        source.CopyTo(output);
        return destination;
    }

    public void DeleteSoundCopy(string soundId)
    {
        if (!Directory.Exists(_soundsDir)) return;
        try
        {
            // The pattern matches soundId with any extension, so every earlier copy for that ID is
            // removed. Delete errors are ignored.
            foreach (var path in Directory.GetFiles(_soundsDir, soundId + ".*")) File.Delete(path);
        }
        catch
        {
        }
    }

    public void DeleteIconCopy(string soundId)
    {
        if (!Directory.Exists(_iconsDir))
        {
            return;
        }

        try
        {
            foreach (var path in Directory.GetFiles(_iconsDir, soundId + ".*"))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    private static AppConfig Deserialize(string path)
        => JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path), JsonOptions) ?? new AppConfig();

    private static string NormalizeExtension(string extension)
        => extension.StartsWith('.') ? extension.ToLowerInvariant() : "." + extension.ToLowerInvariant();

    private static AppConfig MigrateAndValidate(AppConfig config)
    {
        config.StopAllHotkey ??= new HotkeyBinding();
        config.ToggleMicHotkey ??= new HotkeyBinding();
        config.MaxSimultaneousSounds = Math.Clamp(config.MaxSimultaneousSounds, 0, 12);

        // Configs without profiles hold one flat Sounds list, which becomes the Default profile's
        // list. The profile keeps that list object, so assigning a fresh list to config.Sounds
        // below does not empty it.
        if (config.Profiles.Count == 0)
        {
            config.Profiles.Add(new SoundProfile
            {
                Name = "Default",
                Sounds = config.Sounds
            });
        }
        config.Sounds = new List<SoundItem>();
        var profileIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var profile in config.Profiles)
        {
            profile.SwitchHotkey ??= new HotkeyBinding();
            // IDs must be 32-hex-digit GUIDs in "N" format and unique. Invalid or repeated IDs get
            // a fresh GUID; for example, a second profile with the same ID is given a new one.
            if (!Guid.TryParseExact(profile.Id, "N", out _) || !profileIds.Add(profile.Id))
            {
                profile.Id = Guid.NewGuid().ToString("N");
                profileIds.Add(profile.Id);
            }
            if (string.IsNullOrWhiteSpace(profile.Name)) profile.Name = "Profile";
            // Sound IDs are checked only within their own profile, so the same ID may appear in
            // two profiles.
            var ids = new HashSet<string>(StringComparer.Ordinal);
            foreach (var sound in profile.Sounds)
            {
                if (!Guid.TryParseExact(sound.Id, "N", out _) || !ids.Add(sound.Id))
                {
                    sound.Id = Guid.NewGuid().ToString("N");
                    ids.Add(sound.Id);
                }
                sound.Volume = Math.Clamp(sound.Volume, 0, 1.5);
                sound.Category = sound.Category;
            }
        }

        // Profiles holds at least one entry here, so index 0 is valid.
        if (config.Profiles.All(profile => profile.Id != config.SelectedProfileId))
            config.SelectedProfileId = config.Profiles[0].Id;

        config.SoundboardVolume = Math.Clamp(config.SoundboardVolume, 0, 1);
        config.MicVolume = Math.Clamp(config.MicVolume, 0, 1);
        return config;
    }
}
