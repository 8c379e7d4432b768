/*
 * Kinds of hotkey target, with explicit values keeping each member's number fixed.
 */
namespace SoundBoard.Views;

public enum HotkeyTargetKind
{
    StopAll = 0,
    ToggleMic = 1,
    Profile = 2,
    Sound = 3,
}
