/*
 * Picks one of eight frozen accent brushes for a category name by hashing the upper-cased text, so
 * a given name maps to the same colour on every call, whatever its casing; only the forward
 * conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SoundBoard.Converters;

/// <summary>Stable palette-based accent colour per category.</summary>
public sealed class CategoryBrushConverter : IValueConverter
{
    private static readonly Brush[] Palette =
    {
        Create("#5865F2"), Create("#23A55A"), Create("#E67E22"), Create("#EB459E"),
        Create("#00A8FC"), Create("#F0B232"), Create("#9B59B6"), Create("#1ABC9C"),
    };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-string, null, empty or whitespace-only values all get the first palette colour.
        if (value is not string s || string.IsNullOrWhiteSpace(s)) return Palette[0];
        int h = 17;
        foreach (char c in s.ToUpperInvariant()) h = h * 31 + c;
        // Masking the sign bit keeps the index non-negative even when the hash has gone negative,
        // so the modulo always lands in 0 to 7.
        return Palette[(h & int.MaxValue) % Palette.Length];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();

    private static Brush Create(string color)
    {
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        // A frozen brush is read-only, so one instance can be shared by every binding and thread.
        b.Freeze();
        return b;
    }
}
