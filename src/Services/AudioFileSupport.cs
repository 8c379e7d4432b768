/*
 * Accepts a path by its extension alone, case-insensitively, for .mp3, .wav and .ogg; the filter
 * keeps first-seen order and drops paths that differ only in letter case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SoundBoard.Services;

public static class AudioFileSupport
{
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp3", ".wav", ".ogg"
    };

    public static bool IsSupported(string? path) =>
        !string.IsNullOrWhiteSpace(path) && Extensions.Contains(Path.GetExtension(path));

    public static IReadOnlyList<string> FilterSupported(IEnumerable<string> paths) =>
        paths.Where(IsSupported).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
}
