/*
 * Runs a four-step setup wizard that shows the chosen devices, says whether the mix output is a
 * recognized virtual device, plays test tones with live meters, and then finishes. The constructor
 * fills in the device names and the routing notice, and it subscribes to two AudioEngine events.
 * The matching unsubscribe runs on Closed. Both event handlers post their UI updates through the
 * Dispatcher. UpdateStep is the only place that maps _step to the visible page, the buttons and
 * the progress bar, so every navigation path calls it after changing _step.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using SoundBoard.Services;

namespace SoundBoard.Views;

public partial class AudioSetupWindow : Window
{
    private readonly AudioEngine _audioEngine;
    /// <summary>
    /// Current page index, kept within 0 to 3 by Back_Click and Next_Click. Step 3 is the finish
    /// page.
    /// </summary>
    private int _step;

    public AudioSetupWindow(AudioEngine audioEngine, string? microphoneName, string? speakerName, string? outputName)
    {
        InitializeComponent();
        _audioEngine = audioEngine;
        MicrophoneNameText.Text = microphoneName ?? "Not selected";
        SpeakerNameText.Text = speakerName ?? "Not selected";
        OutputNameText.Text = outputName ?? "Not selected";
        // A null provider means the output was not recognized. That single check picks both the
        // notice text and its border brush.
        var provider = DiscordRoutingService.DetectProvider(outputName);
        RoutingNoticeText.Text = provider is null
            ? "This output was not recognized as a common virtual audio device. It may still work, but ordinary headphones or speakers cannot be selected as Discord's microphone input."
            : $"Recognized virtual audio provider: {provider}. This output is suitable for sending the combined mix to Discord.";
        // FindResource throws if the key cannot be found, so WarningBrush and SuccessBrush must be
        // reachable from this window.
        RoutingNotice.BorderBrush = (Brush)FindResource(provider is null ? "WarningBrush" : "SuccessBrush");
        RoutingNotice.BorderThickness = new Thickness(1);
        DiscordInputHintRun.Text = DiscordRoutingService.GetDiscordInputHint(outputName);
        // The engine holds these handlers until Closed removes them. Without that removal, a
        // closed window would stay referenced and keep receiving meter updates.
        _audioEngine.LevelsChanged += OnLevelsChanged;
        _audioEngine.OutputSafetyChanged += OnOutputSafetyChanged;
        Closed += (_, _) =>
        {
            _audioEngine.LevelsChanged -= OnLevelsChanged;
            _audioEngine.OutputSafetyChanged -= OnOutputSafetyChanged;
        };
        UpdateStep();
    }

    private void OnLevelsChanged(float microphone, float output)
    {
        // Once the dispatcher is shutting down, queued work would not run, so the update is
        // dropped.
        if (Dispatcher.HasShutdownStarted)
        {
            return;
        }

        // BeginInvoke queues the meter update on the UI thread without blocking the caller that
        // raised the event.
        Dispatcher.BeginInvoke(() =>
        {
            SetupMicMeter.Value = microphone;
            SetupOutputMeter.Value = output;
        });
    }

    private void OnOutputSafetyChanged(LimiterReading reading)
    {
        if (Dispatcher.HasShutdownStarted)
        {
            return;
        }

        Dispatcher.BeginInvoke(() =>
        {
            // IsHeavy is checked before IsLimiting, which gives three states: heavy, limiting, and
            // idle.
            LimiterStatusText.Text = reading.IsHeavy
                ? $"Heavy peak caught: reduce source levels ({reading.GainReductionDb:0.0} dB limited)"
                : reading.IsLimiting
                    ? $"Safety limiter active: reduced {reading.GainReductionDb:0.0} dB to prevent clipping"
                    : "Safety limiter ready — no clipping detected";
            // The same brush key colours both the status text and the output meter, so they always
            // agree.
            var brushKey = reading.IsHeavy ? "DangerBrush" : reading.IsLimiting ? "WarningBrush" : "SuccessBrush";
            LimiterStatusText.Foreground = (Brush)FindResource(brushKey);
            SetupOutputMeter.Foreground = (Brush)FindResource(brushKey);
        });
    }

    private void TestHeadphones_Click(object sender, RoutedEventArgs e) => _audioEngine.PlayTestTone(AudioEngine.TestOutput.Headphones);
    private void TestDiscord_Click(object sender, RoutedEventArgs e) => _audioEngine.PlayTestTone(AudioEngine.TestOutput.Cable);

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // Back stops at step 0, but it still refreshes the page.
        if (_step > 0) _step--;
        UpdateStep();
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        // On the last step, Next acts as Finish and closes the window, so _step never goes past 3.
        if (_step == 3)
        {
            Close();
            return;
        }
        _step++;
        UpdateStep();
    }

    private void UpdateStep()
    {
        RoutingPage.Visibility = _step == 0 ? Visibility.Visible : Visibility.Collapsed;
        TestPage.Visibility = _step == 1 ? Visibility.Visible : Visibility.Collapsed;
        DiscordPage.Visibility = _step == 2 ? Visibility.Visible : Visibility.Collapsed;
        CompletePage.Visibility = _step == 3 ? Visibility.Visible : Visibility.Collapsed;
        BackButton.IsEnabled = _step > 0;
        NextButton.Content = _step == 3 ? "Finish" : "Next";
        // The progress bar's Maximum is 4 in the XAML, so step 0 shows a quarter and step 3 fills
        // it.
        StepProgress.Value = _step + 1;
        StepTitleText.Text = $"Step {_step + 1} of 4 — " + _step switch
        {
            0 => "Selected devices",
            1 => "Signal tests",
            2 => "Discord settings",
            _ => "Ready"
        };
    }
}
