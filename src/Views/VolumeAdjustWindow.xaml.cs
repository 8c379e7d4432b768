/*
 * Seeds the slider and percentage label from the caller's volume, keeps the label in step with the
 * slider, and on Save copies the slider value into ResultVolume before closing; Cancel leaves the
 * initial value.
 */
using System.Windows;

namespace SoundBoard.Views
{
    public partial class VolumeAdjustWindow : Window
    {
        /// <summary>
        /// The volume value the user confirmed when clicking Save. Consumer should
        /// only apply this when <see cref="Window.DialogResult"/> is true (i.e., the
        /// user did not cancel).
        /// </summary>
        public double ResultVolume { get; private set; }

        public VolumeAdjustWindow(string soundName, double initialVolume)
        {
            InitializeComponent();

            TitleText.Text = $"Volume for \"{soundName}\"";
            ResultVolume = initialVolume;
            VolumeSlider.Value = initialVolume;
            // Set here because ValueChanged does not fire when the value is unchanged, as with an
            // initial volume of 0.
            PercentLabel.Text = $"{(int)Math.Round(initialVolume * 100)}%";
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider runs from 0 to 1, so 0.456 shows as 46%.
            PercentLabel.Text = $"{(int)Math.Round(e.NewValue * 100)}%";
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Copied before DialogResult closes the window, so the caller can read it once
            // ShowDialog returns.
            ResultVolume = VolumeSlider.Value;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
