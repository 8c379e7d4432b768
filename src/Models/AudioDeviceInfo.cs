/*
 * Immutable records describing audio endpoints by id and display name, plus a snapshot of device
 * lists, default ids and suggestions.
 */
namespace SoundBoard.Models;

public sealed record AudioDeviceInfo(string Id, string FriendlyName);

public sealed record AudioDeviceSnapshot(
	IReadOnlyList<AudioDeviceInfo> RenderDevices,
	IReadOnlyList<AudioDeviceInfo> CaptureDevices,
	string? DefaultRenderId,
	string? DefaultCaptureId,
	string? SuggestedDiscordOutputId,
	string? VirtualAudioProvider);
