/*
 * Mixes soundboard clips and a live microphone into one 48 kHz stereo float format and drives two
 * WASAPI outputs, a cable output and a headphone output. Each clip is built once per active output
 * and fed into that output's sub-mixer, behind a shared soundboard volume. Only the cable chain
 * also carries the microphone, and each chain ends in its own safety limiter; only the cable chain
 * is metered. Playbacks are tracked under a lock by sound id in start order. Each one ends either
 * when every copy has been read to its end or when a fallback timer fires, whichever comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SoundBoard.Services
{
    public sealed class AudioEngine : IDisposable
    {
        /// <summary>
        /// Used both as the WASAPI buffer length and as the divisor for meter reports: 48000 / 20 =
        /// 2400 samples between level notifications.
        /// </summary>
        private const int LatencyMs = 20;

        /// <summary>
        /// These are handed to LowLatencyWaveBuffer as its capacity, its maximum queue and its
        /// target queue; the diagnostics later report how much audio it trimmed.
        /// </summary>
        private static readonly TimeSpan MicBufferCapacity = TimeSpan.FromMilliseconds(120);
        private static readonly TimeSpan MaximumMicQueue = TimeSpan.FromMilliseconds(80);
        private static readonly TimeSpan TargetMicQueue = TimeSpan.FromMilliseconds(40);
        /// <summary>
        /// Added to a clip's expected length before the fallback timer forces completion, so a 3 s
        /// clip is cleaned up after 3.75 s at the latest.
        /// </summary>
        private static readonly TimeSpan PlaybackCompletionGrace = TimeSpan.FromMilliseconds(750);
        
        /// <summary>
        /// Every mixer is built on this format; microphone audio is converted into it, and each
        /// output converts from it to its endpoint format.
        /// </summary>
        public WaveFormat MixFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);

        private readonly MixingSampleProvider _cableMixer;
        private readonly MixingSampleProvider _headphoneMixer;
        /// <summary>
        /// Per-output sub-mixers hold only clip copies and test tones, so stopping sounds never
        /// disturbs the microphone input on the cable mixer.
        /// </summary>
        private readonly MixingSampleProvider _soundboardSubMixerCable;
        private readonly MixingSampleProvider _soundboardSubMixerHeadphones;
        private readonly VolumeSampleProvider _soundboardVolumeCable;
        private readonly VolumeSampleProvider _soundboardVolumeHeadphones;
        private readonly SafetyLimiterSampleProvider _cableLimiter;
        private readonly SafetyLimiterSampleProvider _headphoneLimiter;
        private readonly MeteringSampleProvider _cableMeter;
        /// <summary>
        /// The microphone chain fields are all null while no microphone is selected, and they are
        /// replaced together by SetMicDevice.
        /// </summary>
        private MeteringSampleProvider? _micMeter;
        private VolumeSampleProvider? _micVolumeProvider;
        private LowLatencyWaveBuffer? _micBuffer;
        /// <summary>
        /// Maps a sound id to its one live playback; the linked list records start order, so its
        /// first node is the eviction candidate.
        /// </summary>
        private readonly Dictionary<string, PlaybackInstance> _playbacks = new();
        private readonly LinkedList<string> _playbackOrder = new();
        /// <summary>
        /// Guards the playback map, the order list and the sub-mixer inputs; device setters and the
        /// meter callbacks do not take it.
        /// </summary>
        private readonly object _lock = new();

        private WasapiOut? _cableOut;
        private WasapiOut? _headphoneOut;
        private WasapiCapture? _micCapture;
        private MMDevice? _cableDevice;
        private MMDevice? _speakerDevice;
        private MMDevice? _micDevice;

        private double _soundboardVolume = 0.8;
        private double _micVolume = 1.0;
        private bool _isMicMuted;
        private int _maxSimultaneousSounds = 6;
        /// <summary>
        /// Last peak levels are written from meter callbacks on audio threads and reported together
        /// through LevelsChanged.
        /// </summary>
        private float _latestMicLevel;
        private float _latestCableLevel;

        public event Action<string>? ErrorOccurred;
        public event Action<float, float>? LevelsChanged;
        public event Action<LimiterReading>? OutputSafetyChanged;
        public event Action<IReadOnlyList<string>>? ActiveSoundsChanged;

        public AudioEngine()
        {
            // ReadFully makes empty mixers return silence instead of ending, so the outputs keep
            // running with nothing playing.
            _soundboardSubMixerCable = new MixingSampleProvider(MixFormat) { ReadFully = true };
            _soundboardSubMixerHeadphones = new MixingSampleProvider(MixFormat) { ReadFully = true };
            _soundboardVolumeCable = new VolumeSampleProvider(_soundboardSubMixerCable) { Volume = (float)_soundboardVolume };
            _soundboardVolumeHeadphones = new VolumeSampleProvider(_soundboardSubMixerHeadphones) { Volume = (float)_soundboardVolume };

            _cableMixer = new MixingSampleProvider(MixFormat) { ReadFully = true };
            _cableMixer.AddMixerInput(_soundboardVolumeCable);

            _headphoneMixer = new MixingSampleProvider(MixFormat) { ReadFully = true };
            _headphoneMixer.AddMixerInput(_soundboardVolumeHeadphones);

            _cableLimiter = new SafetyLimiterSampleProvider(_cableMixer, SafetyLimiterSampleProvider.DefaultCeiling);
            _headphoneLimiter = new SafetyLimiterSampleProvider(_headphoneMixer, SafetyLimiterSampleProvider.DefaultCeiling);
            // Only the cable limiter's readings are forwarded; the headphone limiter raises none
            // here.
            _cableLimiter.ReadingAvailable += reading => OutputSafetyChanged?.Invoke(reading);

            // The meter wraps the limiter, so the reported cable level is what actually reaches
            // the device after limiting.
            _cableMeter = new MeteringSampleProvider(_cableLimiter, MixFormat.SampleRate / LatencyMs);
            _cableMeter.StreamVolume += (_, e) =>
            {
                _latestCableLevel = Peak(e.MaxSampleValues);
                RaiseLevelsChanged();
            };
        }

        public double SoundboardVolume
        {
            get => _soundboardVolume;
            set
            {
                _soundboardVolume = Math.Clamp(value, 0.0, 1.0);
                _soundboardVolumeCable.Volume = (float)_soundboardVolume;
                _soundboardVolumeHeadphones.Volume = (float)_soundboardVolume;
            }
        }

        public double MicVolume
        {
            get => _micVolume;
            set
            {
                _micVolume = Math.Clamp(value, 0.0, 1.0);
                // With no microphone the value is only stored; SetMicDevice reads it when it
                // builds the next chain.
                if (_micVolumeProvider != null) _micVolumeProvider.Volume = (float)_micVolume;
            }
        }

        public bool IsMicMuted
        {
            get => _isMicMuted;
            set
            {
                _isMicMuted = value;
                // Clears queued audio so nothing captured before the mute is still heard, and
                // zeroes the meter at once instead of waiting for the next report.
                if (value) { _micBuffer?.ClearBuffer(); _latestMicLevel = 0; RaiseLevelsChanged(); }
            }
        }

        public int MaxSimultaneousSounds 
        {
            get => _maxSimultaneousSounds;
            // Zero disables the limit, because the eviction check in PlaySound only runs when the
            // value is above zero.
            set => _maxSimultaneousSounds = Math.Clamp(value, 0, 12);
        }

        public void SetCableDevice(MMDevice? device)
        {
            // Stop all sounds first to remove their inputs cleanly
            StopAllSounds();
            // Queued microphone audio only reaches listeners through the cable output being
            // replaced, so it is dropped along with it.
            _micBuffer?.ClearBuffer();
            StopAndDispose(ref _cableOut);
            DisposeDevice(ref _cableDevice);
            // Stored before the try block so the failure path disposes it; the engine owns any
            // device passed in, even one that fails to start.
            _cableDevice = device;
            if (device == null)
            {
                _latestCableLevel = 0; RaiseLevelsChanged();
                return;
            }
            try
            {
                _cableOut = CreateOutput(device, _cableMeter);
                // A stopped cable output also flushes the microphone queue, then reports the stop
                // only when it carried an exception.
                _cableOut.PlaybackStopped += (_, e) =>
                {
                    _micBuffer?.ClearBuffer();
                    OnPlaybackStopped("Discord output", e);
                };
                _cableOut.Play();
            }
            catch (Exception ex)
            {
                StopAndDispose(ref _cableOut);
                DisposeDevice(ref _cableDevice);
                ErrorOccurred?.Invoke("Couldn't start playback on the Discord output device: " + ex.Message);
            }
        }

        public void SetSpeakerDevice(MMDevice? device)
        {
            // Stop all sounds first to remove their inputs cleanly
            StopAllSounds();
            StopAndDispose(ref _headphoneOut);
            DisposeDevice(ref _speakerDevice);
            _speakerDevice = device;
            if (device == null) { return; }
            try
            {
                // Headphones play the limited mix directly, with no meter and no microphone.
                _headphoneOut = CreateOutput(device, _headphoneLimiter);
                _headphoneOut.PlaybackStopped += (_, e) => OnPlaybackStopped("Headphones", e);
                _headphoneOut.Play();
            }
            catch (Exception ex)
            {
                StopAndDispose(ref _headphoneOut);
                DisposeDevice(ref _speakerDevice);
                ErrorOccurred?.Invoke("Couldn't start playback on your headphones/speakers: " + ex.Message);
            }
        }

        public void SetMicDevice(MMDevice? device)
        {
            StopAndDisposeCapture();
            DisposeDevice(ref _micDevice);
            _micDevice = device;
            if (device == null) return;
            try
            {
                // Event-driven capture with a 20 ms buffer, matching the output latency.
                var capture = new WasapiCapture(device, useEventSync: true, audioBufferMillisecondsLength: LatencyMs);
                var buffer = new LowLatencyWaveBuffer(
                    capture.WaveFormat,
                    MicBufferCapacity,
                    MaximumMicQueue,
                    TargetMicQueue);
                // Capture is converted to the mix format so the cable mixer can accept it, and the
                // volume is taken from the stored setting.
                var volume = new VolumeSampleProvider(buffer.ToSampleProvider().ToTargetFormat(MixFormat))
                {
                    Volume = (float)_micVolume,
                };
                var meter = new MeteringSampleProvider(volume, MixFormat.SampleRate / LatencyMs);
                meter.StreamVolume += (_, e) =>
                {
                    // While muted the meter reports zero whatever it measured.
                    _latestMicLevel = _isMicMuted ? 0 : Peak(e.MaxSampleValues);
                    RaiseLevelsChanged();
                };

                // Fields are set before the meter joins the mixer and recording starts, so
                // teardown can find every piece even if starting fails.
                _micCapture = capture;
                _micBuffer = buffer;
                _micVolumeProvider = volume;
                _micMeter = meter;
                _cableMixer.AddMixerInput(meter);
                capture.DataAvailable += (_, e) =>
                {
                    // While muted, captured data is discarded rather than queued.
                    if (!_isMicMuted) buffer.AddSamples(e.Buffer, 0, e.BytesRecorded);
                };
                capture.RecordingStopped += (_, e) =>
                {
                    if (e.Exception != null)
                        ErrorOccurred?.Invoke("Microphone capture stopped unexpectedly: " + e.Exception.Message);
                };
                capture.StartRecording();
            }
            catch (Exception ex)
            {
                StopAndDisposeCapture();
                DisposeDevice(ref _micDevice);
                ErrorOccurred?.Invoke("Couldn't start capturing your microphone: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false only when neither output is active; playing an id that is already playing
        /// restarts it instead of layering a second copy.
        /// </summary>
        public bool PlaySound(SoundBoard.Models.SoundItem soundItem, CachedSound sound)
        {
            string soundId;
            PlaybackInstance playback;
            IReadOnlyList<string>? activeSoundsChanged = null;

            lock (_lock)
            {
                soundId = soundItem.Id;
                // Ensures at most one playback per id before the new one is built.
                StopSoundCore(soundId);

                playback = new PlaybackInstance();
                if (_cableOut != null)
                {
                    // The callback fires inside the mixer's Read on the audio thread; queuing it
                    // to the thread pool keeps lock waits and event handlers off that thread.
                    playback.CableInput = CreatePlaybackInput(
                        sound,
                        soundItem,
                        () => ThreadPool.QueueUserWorkItem(_ => OnPlaybackInputCompleted(soundId, playback)));
                }
                if (_headphoneOut != null)
                {
                    playback.HeadphoneInput = CreatePlaybackInput(
                        sound,
                        soundItem,
                        () => ThreadPool.QueueUserWorkItem(_ => OnPlaybackInputCompleted(soundId, playback)));
                }
                // This error is raised while the lock is still held, unlike the active-sounds
                // event.
                if (playback.CableInput == null && playback.HeadphoneInput == null)
                {
                    ErrorOccurred?.Invoke("Choose a Discord output or speaker output before playing sounds.");
                    return false;
                }

                // Evicts the oldest playback when the limit is reached: with a limit of 6 and 6
                // playing, the first started stops before the new one is added.
                if (_maxSimultaneousSounds > 0 && _playbacks.Count >= _maxSimultaneousSounds)
                {
                    var oldest = _playbackOrder.First;
                    if (oldest != null)
                    {
                        StopSoundCore(oldest.Value);
                    }
                }
                // Counts the copies that must finish; for example, with both outputs active it
                // starts at 2 and the playback completes only when both reach zero.
                playback.PendingInputs = (playback.CableInput != null ? 1 : 0) + (playback.HeadphoneInput != null ? 1 : 0);
                _playbacks[soundId] = playback;
                _playbackOrder.AddLast(soundId);

                if (playback.CableInput != null) _soundboardSubMixerCable.AddMixerInput(playback.CableInput);
                if (playback.HeadphoneInput != null) _soundboardSubMixerHeadphones.AddMixerInput(playback.HeadphoneInput);

                // Not awaited; the timer covers copies that are never read to their end, for
                // example if an output stops pulling audio.
                _ = EnsurePlaybackEventuallyCompletesAsync(soundId, playback, GetExpectedPlaybackDuration(sound, soundItem) + PlaybackCompletionGrace);

                activeSoundsChanged = GetActiveSoundsCore();
            }

            // Raised outside the lock so handlers can call back into the engine.
            ActiveSoundsChanged?.Invoke(activeSoundsChanged);
            return true;
        }

        public enum TestOutput
        {
            Cable,
            Headphones,
        }

        /// <summary>
        /// Adds an 880 Hz sine at 0.18 gain for 450 ms through the soundboard sub-mixer, so it gets
        /// the soundboard volume and the limiter. It is not tracked as a playback, so only
        /// StopAllSounds removes it early.
        /// </summary>
        public void PlayTestTone(TestOutput output)
        {
            lock (_lock)
            {
                var subMixer = output == TestOutput.Cable ? _soundboardSubMixerCable : _soundboardSubMixerHeadphones;
                bool isActive = output == TestOutput.Cable ? _cableOut != null : _headphoneOut != null;
                if (!isActive)
                {
                    ErrorOccurred?.Invoke("Choose a " + (output == TestOutput.Cable ? "Discord output" : "speaker") + " device first.");
                    return;
                }
                var signal = new SignalGenerator(MixFormat.SampleRate, MixFormat.Channels)
                {
                    Type = SignalGeneratorType.Sin,
                    Frequency = 880,
                    Gain = 0.18,
                };
                subMixer.AddMixerInput(new OffsetSampleProvider(signal) { Take = TimeSpan.FromMilliseconds(450) });
            }
        }

        public void StopSound(string soundId)
        {
            IReadOnlyList<string>? activeSoundsChanged = null;

            lock (_lock)
            {
                // The event fires only when something was actually stopped.
                if (StopSoundCore(soundId))
                    activeSoundsChanged = GetActiveSoundsCore();
            }

            if (activeSoundsChanged != null)
                ActiveSoundsChanged?.Invoke(activeSoundsChanged);
        }

        public void StopAllSounds()
        {
            bool hadPlaybacks = false;
            lock (_lock)
            {
                // Clearing the sub-mixers also removes any test tones; cancelling each token ends
                // its fallback timer, which then disposes the token.
                _soundboardSubMixerCable.RemoveAllMixerInputs();
                _soundboardSubMixerHeadphones.RemoveAllMixerInputs();
                hadPlaybacks = _playbacks.Count > 0;
                foreach (var playback in _playbacks.Values)
                    playback.CompletionCancellation.Cancel();
                _playbacks.Clear();
                _playbackOrder.Clear();
            }

            if (hadPlaybacks)
                ActiveSoundsChanged?.Invoke(Array.Empty<string>());
        }

        public IReadOnlyList<string> GetActiveSounds()
        {
            lock (_lock) return GetActiveSoundsCore();
        }

        public string GetDiagnostics()
        {
            // Copied to a local so a concurrent microphone change cannot null it between the check
            // and the use; the other fields are read without the lock.
            var buffer = _micBuffer;
            var diagnostics = new System.Text.StringBuilder()
                .AppendLine($"Canonical mixer: {MixFormat}")
                .AppendLine($"Microphone capture: {_micCapture?.WaveFormat.ToString() ?? "Inactive"}")
                .AppendLine($"Microphone endpoint: {DescribeDeviceFormat(_micDevice)}")
                .AppendLine($"Speaker endpoint: {DescribeDeviceFormat(_speakerDevice)}")
                .AppendLine($"Discord output endpoint: {DescribeDeviceFormat(_cableDevice)}")
                .AppendLine($"Safety limiter: enabled at {_cableLimiter.Ceiling * 100:0}% peak ceiling")
                .AppendLine($"Native latency target: {LatencyMs} ms");
            if (buffer != null)
            {
                diagnostics.AppendLine(
                    $"Microphone queue: {buffer.BufferedDuration.TotalMilliseconds:0.0} ms current / " +
                    $"{buffer.MaximumQueueDuration.TotalMilliseconds:0} ms maximum; " +
                    $"trimmed {buffer.DiscardedDuration.TotalMilliseconds:0.0} ms " +
                    $"across {buffer.TrimOperations} correction(s)");
            }
            else
            {
                diagnostics.AppendLine("Microphone queue: inactive");
            }
            return diagnostics.ToString();
        }

        private WasapiOut CreateOutput(MMDevice device, ISampleProvider source)
        {
            // Shared mode with event sync; the source is converted to whatever the endpoint mixes
            // in.
            var output = new WasapiOut(device, AudioClientShareMode.Shared, true, LatencyMs);
            output.Init(PrepareForDevice(source, device));
            return output;
        }

        /// <summary>
        /// Converts the mix to the endpoint's mix format, handing non-float endpoints 16-bit PCM.
        /// If the format query throws, the float stream is passed through unconverted.
        /// </summary>
        private static IWaveProvider PrepareForDevice(ISampleProvider source, MMDevice device)
        {
            WaveFormat endpointFormat;
            try
            {
                endpointFormat = device.AudioClient.MixFormat;
            }
            catch
            {
                return source.ToWaveProvider();
            }

            var converted = source.ToTargetFormat(endpointFormat);
            if (endpointFormat.Encoding != WaveFormatEncoding.IeeeFloat)
                return new SampleToWaveProvider16(converted);
            return converted.ToWaveProvider();
        }

        private void StopAndDisposeCapture()
        {
            // The meter leaves the cable mixer first, so the mixer stops reading the chain before
            // the buffer is dropped.
            if (_micMeter != null)
            {
                _cableMixer.RemoveMixerInput(_micMeter);
                _micMeter = null;
            }
            _micVolumeProvider = null;
            _micBuffer?.ClearBuffer();
            _micBuffer = null;
            _latestMicLevel = 0;
            if (_micCapture != null)
            {
                // Stop errors are ignored so the capture is still disposed.
                try { _micCapture.StopRecording(); }
                catch { }
                _micCapture.Dispose();
                _micCapture = null;
            }
            RaiseLevelsChanged();
        }

        /// <summary>
        /// When expectedPlayback is given, only that exact instance is stopped. Example: sound A is
        /// restarted, then the first instance's timer fires; the map now holds the newer instance,
        /// the reference check fails, and the new playback keeps going.
        /// </summary>
        private bool StopSoundCore(string soundId, PlaybackInstance? expectedPlayback = null)
        {
            if (!_playbacks.TryGetValue(soundId, out var playback) ||
                (expectedPlayback != null && !ReferenceEquals(playback, expectedPlayback)))
                return false;

            _playbacks.Remove(soundId);
            _playbackOrder.Remove(soundId);
            playback.CompletionCancellation.Cancel();
            if (playback.CableInput != null) _soundboardSubMixerCable.RemoveMixerInput(playback.CableInput);
            if (playback.HeadphoneInput != null) _soundboardSubMixerHeadphones.RemoveMixerInput(playback.HeadphoneInput);
            return true;
        }

        /// <summary>
        /// The chain is a trim-and-fade envelope, then per-item volume clamped to 0 to 1.5 so clips
        /// can be boosted, then the completion tracker.
        /// </summary>
        private static CompletionTrackingSampleProvider CreatePlaybackInput(
            CachedSound sound,
            SoundBoard.Models.SoundItem item,
            Action completed)
        {
            var envelope = new CachedSoundSampleProvider(
                sound,
                item.TrimStartSeconds,
                item.TrimEndSeconds,
                item.FadeInSeconds,
                item.FadeOutSeconds);
            var volume = new VolumeSampleProvider(envelope)
            {
                Volume = Math.Clamp((float)item.Volume, 0f, 1.5f),
            };
            return new CompletionTrackingSampleProvider(volume, completed);
        }

        private void OnPlaybackInputCompleted(string soundId, PlaybackInstance playback)
        {
            // Only the copy whose decrement reaches zero finishes the playback; earlier copies
            // return.
            if (Interlocked.Decrement(ref playback.PendingInputs) != 0) return;
            CompletePlayback(soundId, playback);
        }

        private void CompletePlayback(string soundId, PlaybackInstance playback)
        {
            IReadOnlyList<string>? activeSoundsChanged;
            lock (_lock)
            {
                // A playback already stopped or replaced raises no event.
                if (!StopSoundCore(soundId, playback)) return;
                activeSoundsChanged = GetActiveSoundsCore();
            }
            ActiveSoundsChanged?.Invoke(activeSoundsChanged);
        }

        /// <summary>
        /// Completion otherwise depends on the mixers reading each copy to its end. Whichever path
        /// calls CompletePlayback first wins, and the second finds nothing to stop.
        /// </summary>
        private async Task EnsurePlaybackEventuallyCompletesAsync(
            string soundId,
            PlaybackInstance playback,
            TimeSpan expectedDuration)
        {
            try
            {
                await Task.Delay(expectedDuration, playback.CompletionCancellation.Token).ConfigureAwait(false);
                CompletePlayback(soundId, playback);
            }
            catch (OperationCanceledException)
            {
                // The sound was explicitly stopped or the audio engine is shutting down.
            }
            finally
            {
                playback.CompletionCancellation.Dispose();
            }
        }

        private static TimeSpan GetExpectedPlaybackDuration(CachedSound sound, SoundBoard.Models.SoundItem item)
        {
            // Example with a 10 s sound: trim start 2 and end 0 gives 8 s; end 12 is clamped to
            // 10, giving 8 s; start 11 is clamped to 10, giving 0.
            double start = Math.Clamp(item.TrimStartSeconds, 0, sound.Duration.TotalSeconds);
            double end = item.TrimEndSeconds is > 0 and var rawEnd
                ? Math.Clamp(rawEnd, start, sound.Duration.TotalSeconds)
                : sound.Duration.TotalSeconds;
            return TimeSpan.FromSeconds(Math.Max(0, end - start));
        }

        /// <summary>
        /// Returns a copy so callers never see the list change under them.
        /// </summary>
        private IReadOnlyList<string> GetActiveSoundsCore() => _playbackOrder.ToArray();

        private sealed class PlaybackInstance
        {
            public CompletionTrackingSampleProvider? CableInput { get; set; }
            public CompletionTrackingSampleProvider? HeadphoneInput { get; set; }
            /// <summary>
            /// A field rather than a property, so Interlocked can take it by reference.
            /// </summary>
            public int PendingInputs;
            public CancellationTokenSource CompletionCancellation { get; } = new();
        }

        /// <summary>
        /// Takes the largest absolute value across channels, capped at 1, so limiter overshoot
        /// still reads as full scale.
        /// </summary>
        private static float Peak(float[] values)
        {
            float peak = 0;
            foreach (var value in values) peak = Math.Max(peak, Math.Abs(value));
            return Math.Clamp(peak, 0f, 1f);
        }
        private void RaiseLevelsChanged() => LevelsChanged?.Invoke(_latestMicLevel, _latestCableLevel);

        private void OnPlaybackStopped(string label, StoppedEventArgs e)
        {
            if (e.Exception != null)
                ErrorOccurred?.Invoke(label + " playback stopped unexpectedly: " + e.Exception.Message);
        }

        private static string DescribeDeviceFormat(MMDevice? device)
        {
            if (device == null) return "Inactive";
            // Falls back to the name alone if querying the mix format throws.
            try { return $"{device.FriendlyName} | {device.AudioClient.MixFormat}"; }
            catch { return device.FriendlyName; }
        }

        private static void StopAndDispose(ref WasapiOut? output)
        {
            if (output == null) return;
            try { output.Stop(); }
            catch { }
            output.Dispose();
            output = null;
        }

        private static void DisposeDevice(ref MMDevice? device)
        {
            device?.Dispose();
            device = null;
        }

        public void Dispose()
        {
            // Stops sounds before outputs, outputs and capture before their devices, so no audio
            // thread reads a disposed chain.
            StopAllSounds();
            StopAndDispose(ref _cableOut);
            StopAndDispose(ref _headphoneOut);
            StopAndDisposeCapture();
            DisposeDevice(ref _cableDevice);
            DisposeDevice(ref _speakerDevice);
            DisposeDevice(ref _micDevice);
            GC.SuppressFinalize(this);
        }
    }
}
