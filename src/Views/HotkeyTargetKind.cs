using System.Windows;
using System.Windows.Media;
using SoundBoard.Services;
using MediaColor = System.Windows.Media.Color;
using MediaColorConverter = System.Windows.Media.ColorConverter;

namespace SoundBoard.Views;

public enum HotkeyTargetKind
{
    StopAll = 0,
    ToggleMic = 1,
    Profile = 2,
    Sound = 3,
}
