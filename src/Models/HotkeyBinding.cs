/*
 * A key plus modifier flags names a hotkey, with Key.None meaning unbound; Format turns such a
 * pair into the text shown for it.
 */
using System.Windows.Input;

namespace SoundBoard.Models;

public sealed class HotkeyBinding
{
	public Key Key { get; set; } = Key.None;
	public ModifierKeys Modifiers { get; set; } = ModifierKeys.None;
}

public static class HotkeyFormatter
{
	/// <summary>"Ctrl+Alt+Shift+Win+Key" in that order, as SoundItem.HotkeyDisplay writes it; textWhenNone without a key.</summary>
	public static string Format(Key key, ModifierKeys modifiers, string textWhenNone)
	{
		if (key == Key.None)
		{
			return textWhenNone;
		}
		List<string> parts = [];
		// For example, Shift and Control with F5 give "Ctrl+Shift+F5", whatever order the flags
		// were set in.
		if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
		if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
		if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
		if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
		parts.Add(key.ToString());
		return string.Join("+", parts);
	}
}
