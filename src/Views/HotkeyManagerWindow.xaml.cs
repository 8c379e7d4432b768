/*
 * Lets the user assign, change and clear a key-plus-modifier shortcut for each entry, and marks
 * entries that share a combination. The constructor fills Entries from each passed entry's Clone,
 * and Change_Click and Clear_Click edit one entry through the row's DataContext. Every edit ends
 * in UpdateConflicts, which recomputes the conflict flags, messages and summary line from scratch.
 * Save_Click runs the check once more and sets a true DialogResult only when no conflict remains;
 * callers then read the edited entries through ResultEntries.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SoundBoard.Views;

public partial class HotkeyManagerWindow : Window
{
    public ObservableCollection<HotkeyEditorEntry> Entries { get; }
    public IReadOnlyList<HotkeyEditorEntry> ResultEntries => Entries;

    public HotkeyManagerWindow(IEnumerable<HotkeyEditorEntry> entries)
    {
        Entries = new ObservableCollection<HotkeyEditorEntry>(entries.Select(entry => entry.Clone()));
        InitializeComponent();
        DataContext = this;
        // Runs once before the window is shown, so duplicates that were already in the passed
        // entries are flagged right away.
        UpdateConflicts();
    }

    private void Change_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's DataContext is the row's entry from the ItemsControl template;
        // anything else is ignored.
        if ((sender as FrameworkElement)?.DataContext is not HotkeyEditorEntry entry)
        {
            return;
        }

        var capture = new HotkeyCaptureWindow { Owner = this };
        // Any result other than true, such as closing the capture window, leaves the entry
        // unchanged.
        if (capture.ShowDialog() != true)
        {
            return;
        }

        // A cleared capture takes the same path as the Clear button: Key.None with no modifiers.
        if (capture.WasCleared)
        {
            entry.Key = Key.None;
            entry.Modifiers = ModifierKeys.None;
        }
        else
        {
            entry.Key = capture.ResultKey;
            entry.Modifiers = capture.ResultModifiers;
        }

        UpdateConflicts();
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not HotkeyEditorEntry entry)
        {
            return;
        }

        entry.Key = Key.None;
        entry.Modifiers = ModifierKeys.None;
        UpdateConflicts();
    }

    private void UpdateConflicts()
    {
        // Every flag and message is reset first, so an entry that is no longer a duplicate loses
        // its old highlight.
        foreach (var entry in Entries)
        {
            entry.IsConflict = false;
            entry.ConflictMessage = string.Empty;
        }

        // Entries with Key.None are left out, so any number of cleared entries never conflict with
        // each other.
        var assigned = Entries.Where(entry => entry.Key != Key.None).ToList();
        // Example: A = Ctrl+F1, B = Ctrl+F1, C = F1. The Ctrl+F1 group has two entries, so A reads
        // "Also used by B" and B reads "Also used by A". C differs only in its modifiers, so it
        // stays unflagged.
        var duplicateGroups = assigned.GroupBy(entry => (entry.Key, entry.Modifiers)).Where(group => group.Count() > 1);

        foreach (var group in duplicateGroups)
        {
            var items = group.ToList();
            foreach (var entry in items)
            {
                entry.IsConflict = true;
                entry.ConflictMessage = "Also used by " + string.Join(", ", items.Where(other => !ReferenceEquals(other, entry)).Select(other => other.Name));
            }
        }

        var assignedCount = assigned.Count;
        var conflictCount = Entries.Count(entry => entry.IsConflict);
        // With two flagged entries this reads "Resolve 2 conflicting assignments before saving";
        // otherwise it counts the entries that have a key.
        SummaryText.Text = conflictCount > 0
            ? $"Resolve {conflictCount} conflicting assignment{(conflictCount == 1 ? string.Empty : "s")} before saving"
            : $"{assignedCount} hotkey{(assignedCount == 1 ? string.Empty : "s")} assigned";
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // The check is repeated here, so the decision to save rests on the current entries rather
        // than on the last shown summary.
        UpdateConflicts();
        if (Entries.Any(entry => entry.IsConflict))
        {
            MessageBox.Show(this, "Two actions cannot use the same hotkey. Clear or change the highlighted assignments first.", "Hotkey conflict", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
