/*
 * Edits one clip's category, trim points, fades and volume, and returns them through the Result
 * properties, which the caller reads after DialogResult is true. The constructor sets each
 * slider's range before its value and keeps _initializing true until that is done, so
 * Slider_ValueChanged ignores the events those assignments raise. After that, every slider change
 * keeps End at or after Start and caps both fades at the trimmed length or 5 s. The waveform is
 * rebuilt from sound peaks each time the canvas size changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using SoundBoard.Models;
using SoundBoard.Services;

namespace SoundBoard.Views;

public partial class ClipEditorWindow : Window
{
    private readonly CachedSound _sound;
    private readonly double _initialVolume;

    /// <summary>
    /// An empty or whitespace-only category falls back to "General". Otherwise the text is trimmed.
    /// </summary>
    public string ResultCategory => string.IsNullOrWhiteSpace(CategoryBox.Text) ? "General" : CategoryBox.Text.Trim();
    public double ResultStart => StartSlider.Value;
    /// <summary>
    /// An end within 1 ms of the full duration counts as "no end trim" and returns null. For a 12.0
    /// s sound, an end of 11.9995 gives null.
    /// </summary>
    public double? ResultEnd => EndSlider.Value >= _sound.Duration.TotalSeconds - 0.001 ? null : EndSlider.Value;
    public double ResultFadeIn => FadeInSlider.Value;
    public double ResultFadeOut => FadeOutSlider.Value;
    /// <summary>
    /// Starts at the item's volume and changes only through Normalize_Click.
    /// </summary>
    public double ResultVolume { get; private set; }
    /// <summary>
    /// The field initializer sets this before InitializeComponent runs, so ValueChanged events
    /// raised while the sliders are set up are skipped.
    /// </summary>
    private bool _initializing = true;

    public ClipEditorWindow(SoundItem item, CachedSound sound)
    {
        InitializeComponent();
        _sound = sound;
        _initialVolume = item.Volume;
        ResultVolume = item.Volume;

        // The 0.01 s floor keeps the slider Maximum positive, even for an empty sound.
        var duration = Math.Max(0.01, sound.Duration.TotalSeconds);
        TitleText.Text = item.Name;
        DurationText.Text = "Original duration: " + FormatTime(duration);
        CategoryBox.Text = item.Category;
        StartSlider.Maximum = duration;
        EndSlider.Maximum = duration;
        StartSlider.Value = Math.Clamp(item.TrimStartSeconds, 0, duration);
        // Start is clamped first so that End can be clamped to the range from Start to duration. A
        // null TrimEnd means the full length. With Start 3 and TrimEnd 2, End becomes 3.
        EndSlider.Value = Math.Clamp(item.TrimEndSeconds ?? duration, StartSlider.Value, duration);
        FadeInSlider.Maximum = Math.Min(5, duration);
        FadeOutSlider.Maximum = Math.Min(5, duration);
        FadeInSlider.Value = Math.Clamp(item.FadeInSeconds, 0, FadeInSlider.Maximum);
        FadeOutSlider.Value = Math.Clamp(item.FadeOutSeconds, 0, FadeOutSlider.Maximum);
        // RecommendedGain is shown as a percentage. For example, 0.85 shows as "85%".
        GainLabel.Text = $"{sound.RecommendedGain * 100:0}%";
        _initializing = false;
        UpdateLabels();
    }

    private void Normalize_Click(object sender, RoutedEventArgs e)
    {
        // Normalize replaces the volume with the recommended gain instead of scaling the current
        // one.
        ResultVolume = _sound.RecommendedGain;
        GainLabel.Text = $"Applied {ResultVolume * 100:0}%";
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_initializing)
        {
            return;
        }
        // This one check covers both drags: dragging Start past End pushes End along, and dragging
        // End below Start snaps it back. Setting End re-enters this handler.
        if (StartSlider.Value > EndSlider.Value)
        {
            EndSlider.Value = StartSlider.Value;
        }
        // The fade maxima shrink with the trimmed length, and Slider coerces the current values
        // down to them. Start 2 and End 4.5 allow fades of up to 2.5 s.
        var length = Math.Max(0, EndSlider.Value - StartSlider.Value);
        FadeInSlider.Maximum = Math.Min(5, length);
        FadeOutSlider.Maximum = Math.Min(5, length);
        UpdateLabels();
    }

    private void UpdateLabels()
    {
        StartLabel.Text = "START  " + FormatTime(StartSlider.Value);
        EndLabel.Text = "END  " + FormatTime(EndSlider.Value);
        FadeInLabel.Text = $"FADE IN  {FadeInSlider.Value:0.0}s";
        FadeOutLabel.Text = $"FADE OUT  {FadeOutSlider.Value:0.0}s";
        EditedLengthText.Text = FormatTime(Math.Max(0, EndSlider.Value - StartSlider.Value));
    }

    private void WaveformCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        WaveformCanvas.Children.Clear();
        var width = WaveformCanvas.ActualWidth;
        var height = WaveformCanvas.ActualHeight;
        // Before layout the canvas has no size, so nothing is drawn.
        if (width <= 1 || height <= 1)
        {
            return;
        }

        // Requests one peak per 2 px. The minimum of 2 keeps the divisor peaks.Length - 1 nonzero.
        // A 400 px canvas requests 200 peaks, and peak i lands at x = i / 199 * 400.
        var peaks = _sound.CreateWaveformPeaks(Math.Max(2, (int)width / 2));
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            var centerY = height / 2;
            // Draws one closed, filled figure. The top edge runs left to right above the centre
            // line, and the bottom edge mirrors it right to left below.
            context.BeginFigure(new Point(0, centerY), true, true);
            for (var index = 0; index < peaks.Length; index++)
            {
                var x = index / (double)(peaks.Length - 1) * width;
                context.LineTo(new Point(x, centerY - peaks[index] * centerY), true, false);
            }
            for (var index = peaks.Length - 1; index >= 0; index--)
            {
                var x = index / (double)(peaks.Length - 1) * width;
                context.LineTo(new Point(x, centerY + peaks[index] * centerY), true, false);
            }
        }
        // Freezing makes the geometry read-only, which lets WPF render it without tracking
        // changes.
        geometry.Freeze();
        WaveformCanvas.Children.Add(new Path { Data = geometry, Fill = (Brush)FindResource("BlurpleBrush") });
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Clips shorter than 0.05 s are rejected, and the dialog stays open.
        if (EndSlider.Value - StartSlider.Value < 0.05)
        {
            MessageBox.Show(this, "The edited clip must be at least 0.05 seconds long.", "Clip too short", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // A volume that differs from the original by less than 0.0001 is snapped back to it
        // exactly, so the caller can detect "unchanged" with equality.
        if (Math.Abs(ResultVolume - _initialVolume) < 0.0001)
        {
            ResultVolume = _initialVolume;
        }
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private static string FormatTime(double seconds)
    {
        var span = TimeSpan.FromSeconds(seconds);
        // Tenths are truncated, not rounded. For example, 75.25 s shows as "1:15.2", and 3725 s
        // shows as "1:02:05.0".
        return span.ToString(seconds >= 3600 ? @"h\:mm\:ss\.f" : @"m\:ss\.f");
    }
}
