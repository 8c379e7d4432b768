/*
 * Wraps the Windows Core Audio device enumerator. It lists active output and input endpoints,
 * reports the default devices and a suggested virtual output, and opens devices by ID. It also
 * registers for endpoint notifications and turns each one into the DevicesChanged event. The
 * enumerator and callback live until Dispose, which unregisters the callback.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using SoundBoard.Models;

namespace SoundBoard.Services;

public sealed class DeviceService : IDisposable
{
    public event Action? DevicesChanged;
    public bool NotificationsAvailable => _notificationsRegistered;
    private readonly NotificationClient _notificationClient;
    private readonly bool _notificationsRegistered;

    private readonly MMDeviceEnumerator _enumerator = new();

    public DeviceService()
    {
        // Every kind of device notification raises the same parameterless event, so handlers must
        // re-read the snapshot to learn what changed.
        _notificationClient = new NotificationClient(() => DevicesChanged?.Invoke());
        try
        {
            _enumerator.RegisterEndpointNotificationCallback(_notificationClient);
            _notificationsRegistered = true;
        }
        catch
        {
            // Registration failure is tolerated; NotificationsAvailable then tells callers that no
            // change events will arrive.
            _notificationsRegistered = false;
        }
    }

    public AudioDeviceSnapshot GetSnapshot()
    {
        try
        {
            var outputs = Enumerate(DataFlow.Render);
            var inputs = Enumerate(DataFlow.Capture);
            var defaultOutput = GetDefaultId(DataFlow.Render, Role.Multimedia);
            // The default output uses the multimedia role, and the default input uses the
            // communications role.
            var defaultInput = GetDefaultId(DataFlow.Capture, Role.Communications);
            var virtualOutput = DiscordRoutingService.FindSuggestedOutput(outputs);
            var provider = DiscordRoutingService.DetectProvider(virtualOutput?.FriendlyName);
            return new AudioDeviceSnapshot(outputs, inputs, defaultOutput, defaultInput, virtualOutput?.Id, provider);
        }
        catch
        {
            // Any failure yields an empty snapshot rather than an exception.
            return new AudioDeviceSnapshot(Array.Empty<AudioDeviceInfo>(), Array.Empty<AudioDeviceInfo>(), null, null, null, null);
        }
    }

    public MMDevice? OpenDevice(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        try
        {
            // The returned MMDevice is not tracked here, so the caller disposes it. The result is
            // null for blank IDs or when the ID no longer resolves.
            return _enumerator.GetDevice(id);
        }
        catch
        {
            return null;
        }
    }

    private List<AudioDeviceInfo> Enumerate(DataFlow flow)
    {
        var result = new List<AudioDeviceInfo>();
        var collection = _enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active);
        for (var i = 0; i < collection.Count; i++)
        {
            // Each endpoint is disposed right after its ID and name are copied, so only plain
            // values leave this method.
            using var device = collection[i];
            result.Add(new AudioDeviceInfo(device.ID, device.FriendlyName));
        }
        return result;
    }

    private string? GetDefaultId(DataFlow flow, Role role)
    {
        try
        {
            using var device = _enumerator.GetDefaultAudioEndpoint(flow, role);
            return device.ID;
        }
        catch
        {
            return null;
        }
    }

    public void Dispose()
    {
        if (_notificationsRegistered)
        {
            try
            {
                _enumerator.UnregisterEndpointNotificationCallback(_notificationClient);
            }
            catch
            {
            }
        }
        _enumerator.Dispose();
        GC.SuppressFinalize(this);
    }

    private sealed class NotificationClient : IMMNotificationClient
    {
        private readonly Action _changed;

        public NotificationClient(Action changed) => _changed = changed;

        public void OnDeviceStateChanged(string deviceId, DeviceState newState) => _changed();
        public void OnDeviceAdded(string pwstrDeviceId) => _changed();
        public void OnDeviceRemoved(string deviceId) => _changed();
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string? defaultDeviceId) => _changed();
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) => _changed();
    }
}
