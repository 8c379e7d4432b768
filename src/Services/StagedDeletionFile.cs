/*
 * Record pairing a file's original path with its staged path.
 */
namespace SoundBoard.Services;

internal sealed record StagedDeletionFile(string OriginalPath, string StagedPath);
