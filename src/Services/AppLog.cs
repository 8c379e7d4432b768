/*
 * Keeps the last 100 log lines in memory and appends each line to a UTF-8 file. One lock
 * serializes writing, reading recent entries and exporting, so an export never copies a
 * half-written line.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SoundBoard.Services;

public sealed class AppLog
{
	private const long MaximumBytes = 1_000_000;
	private readonly string _path;
	private readonly object _lock = new();
	private readonly Queue<string> _recent = [];

	public AppLog(string path) => _path = path;
	public IReadOnlyList<string> RecentEntries { get { lock (_lock) return [.. _recent]; } }
	public void Info(string message) => Write("INFO", message);
	public void Error(string message) => Write("ERROR", message);

	public bool Export(string destination, out string? error)
	{
		lock (_lock)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
				if (File.Exists(_path)) File.Copy(_path, destination, true);
				else File.WriteAllText(destination, "No diagnostic entries have been recorded yet.");
				error = null;
				return true;
			}
			catch (Exception e) { error = e.Message; return false; }
		}
	}

	private void Write(string level, string message)
	{
		var entry = $"{DateTimeOffset.Now:O} [{level}] {message}";
		lock (_lock)
		{
			_recent.Enqueue(entry);
			while (_recent.Count > 100) _recent.Dequeue();
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
				// Size is checked before appending, so the file can exceed the limit by one entry;
				// the move overwrites any earlier ".old" copy.
				if (File.Exists(_path) && new FileInfo(_path).Length > MaximumBytes)
					File.Move(_path, _path + ".old", true);
				File.AppendAllText(_path, entry + Environment.NewLine, Encoding.UTF8);
			}
			catch { }
		}
	}
}
