/*
 * Captures one hotkey by handling PreviewKeyDown on the whole window, so keys are seen before any
 * child control handles them. Escape cancels, and Delete or Backspace ends with WasCleared set.
 * Pressing a modifier alone does nothing. Any other key is recorded together with the modifiers
 * held at that moment, and Save is enabled. The caller reads ResultKey, ResultModifiers and
 * WasCleared after DialogResult is true.
 */
using System.Windows;
using System.Windows.Input;

namespace SoundBoard.Views;

public partial class HotkeyCaptureWindow : Window
{
    public Key ResultKey { get; private set; } = Key.None;
    public ModifierKeys ResultModifiers { get; private set; } = ModifierKeys.None;
    public bool WasCleared { get; private set; }

    public HotkeyCaptureWindow()
    {
        InitializeComponent();
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Alt combinations arrive as Key.System, with the real key in SystemKey. For example,
        // Alt+F yields F here.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key == Key.Escape)
        {
            DialogResult = false;
            e.Handled = true;
            return;
        }
        if (key is Key.Delete or Key.Back)
        {
            WasCleared = true;
            DialogResult = true;
            e.Handled = true;
            return;
        }
        // A lone modifier is swallowed, and the window waits for a non-modifier key to complete
        // the combination.
        if (IsModifierKey(key))
        {
            e.Handled = true;
            return;
        }

        ResultKey = key;
        // Keyboard.Modifiers reads which modifiers are held at the time of this key press.
        ResultModifiers = Keyboard.Modifiers;
        KeyDisplayText.Text = Format(ResultModifiers, ResultKey);
        NoModifierWarning.Visibility = ResultModifiers == ModifierKeys.None ? Visibility.Visible : Visibility.Collapsed;
        SaveButton.IsEnabled = true;
        e.Handled = true;
    }

    private static bool IsModifierKey(Key key) =>
        key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
            or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin or Key.System;

    private static string Format(ModifierKeys modifiers, Key key)
    {
        var parts = new List<string>();
        // Modifiers are always listed in the order Ctrl, Alt, Shift, Win. For example,
        // Ctrl+Shift+F5 shows as "Ctrl + Shift + F5".
        if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
        if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
        if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
        if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
        parts.Add(key.ToString());
        return string.Join(" + ", parts);
    }

    private void Save_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
