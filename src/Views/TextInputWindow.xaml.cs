/*
 * Asks for one line of text under a caller-supplied prompt and returns it trimmed through
 * ResultText after a true DialogResult. Enter and OK only accept text that is not blank, while
 * Escape and Cancel close with false.
 */
using System.Windows;
using System.Windows.Input;

namespace SoundBoard.Views;

public partial class TextInputWindow : Window
{
    public string ResultText => InputBox.Text.Trim();

    public TextInputWindow(string prompt, string initialValue)
    {
        InitializeComponent();
        PromptText.Text = prompt;
        InputBox.Text = initialValue;
        // Focus and selection wait for Loaded, so the initial value is selected once the box is on
        // screen and typing replaces it.
        Loaded += (_, _) =>
        {
            InputBox.Focus();
            InputBox.SelectAll();
        };
    }

    private void InputBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            TrySave();
        }
        else if (e.Key == Key.Escape)
        {
            DialogResult = false;
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e) => TrySave();

    private void TrySave()
    {
        // Blank or whitespace-only input leaves the dialog open, so ResultText is never empty
        // after a true result.
        if (string.IsNullOrWhiteSpace(InputBox.Text))
        {
            return;
        }

        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
