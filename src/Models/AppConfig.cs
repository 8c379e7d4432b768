/*
 * Holds the settings and profiles that are read and written as one object. MainWindow changes it
 * in place and saves the whole object after each change. Each profile owns its sound list and a
 * switch hotkey, and every new profile gets a fresh 32-digit hex id from Guid.NewGuid.
 */
namespace SoundBoard.Models;

/// <summary>Everything SoundBoard keeps between runs, saved by ConfigService as config.json.</summary>
public sealed class AppConfig
{
	/// <summary>
	/// MainWindow adds a profile named Default when this list is empty.
	/// </summary>
	public List<SoundProfile> Profiles { get; set; } = [];

	/// <summary>The sounds of configs from before profiles; ConfigService moves them into a "Default" profile.</summary>
	public List<SoundItem> Sounds { get; set; } = [];

	public string? SelectedProfileId { get; set; }
	public HotkeyBinding StopAllHotkey { get; set; } = new();
	public HotkeyBinding ToggleMicHotkey { get; set; } = new();
	public int MaxSimultaneousSounds { get; set; } = 6;
	public double SoundboardVolume { get; set; } = 0.8;
	public double MicVolume { get; set; } = 1.0;
	public bool IsMicMuted { get; set; }
	public string? MicrophoneDeviceId { get; set; }
	public string? SpeakerDeviceId { get; set; }
	public string? DiscordOutputDeviceId { get; set; }
	public bool CopyImportedSounds { get; set; } = true;
	public bool NormalizeOnImport { get; set; }
	public bool MinimizeToTrayOnClose { get; set; }
	public bool CheckForUpdatesAutomatically { get; set; } = true;
}

public sealed class SoundProfile
{
	public string Id { get; set; } = Guid.NewGuid().ToString("N");
	public string Name { get; set; } = string.Empty;
	public List<SoundItem> Sounds { get; set; } = [];
	public HotkeyBinding SwitchHotkey { get; set; } = new();
}
