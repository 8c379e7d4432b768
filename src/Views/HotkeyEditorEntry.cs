/*
 * Holds one editable hotkey binding for a target and raises property-change notifications so bound
 * views refresh. Setting Key or Modifiers also notifies Display, which formats the pair with "Not
 * assigned" as fallback text. The conflict flag and message are only ever set from outside the
 * class.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SoundBoard.Models;

namespace SoundBoard.Views
{
    public sealed class HotkeyEditorEntry : INotifyPropertyChanged
    {
        public required HotkeyTargetKind Kind   { get; init; }
        public required string           TargetId { get; init; }
        public required string           Name     { get; init; }
        public required string           Scope    { get; init; }

        private Key _key;
        public Key Key
        {
            get => _key;
            // Display is computed from Key and Modifiers, so it needs its own notification or
            // bound text would go stale.
            set { _key = value; Changed(); Changed(nameof(Display)); }
        }

        private ModifierKeys _modifiers;
        public ModifierKeys Modifiers
        {
            get => _modifiers;
            set { _modifiers = value; Changed(); Changed(nameof(Display)); }
        }

        public string Display => HotkeyFormatter.Format(Key, Modifiers, "Not assigned");

        private bool _isConflict;
        public bool IsConflict
        {
            get => _isConflict;
            set { _isConflict = value; Changed(); }
        }

        private string _conflictMessage = string.Empty;
        public string ConflictMessage
        {
            get => _conflictMessage;
            set { _conflictMessage = value; Changed(); }
        }

        /// <summary>
        /// Copies identity and binding only: the clone's IsConflict and ConflictMessage start as
        /// false and empty, and no PropertyChanged handlers carry over.
        /// </summary>
        public HotkeyEditorEntry Clone() => new()
        {
            Kind      = Kind,
            TargetId  = TargetId,
            Name      = Name,
            Scope     = Scope,
            Key       = Key,
            Modifiers = Modifiers,
        };

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so from the Key setter this
        /// raises "Key".
        /// </summary>
        private void Changed([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
