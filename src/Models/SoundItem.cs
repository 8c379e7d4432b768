/*
 * Holds one sound's saved settings (name, file, category, trim, fades, volume, icon, hotkey) and
 * its transient tile state, and raises change notifications so bound views refresh. Writable
 * properties go through SetField, which notifies only when the value really differs. Setters whose
 * values feed computed properties also notify those, keeping HotkeyDisplay, HasHotkey, HasIcon,
 * IconImageSource and TileStatusDisplay current. Computed and UI-only members carry JsonIgnore, so
 * serialization skips them. The icon bitmap is loaded lazily from disk and cached until IconPath
 * changes.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SoundBoard.Models
{
	public class SoundItem : INotifyPropertyChanged
	{
		private string _name = string.Empty;
		public string Name
		{
			get => _name;
			set => SetField(ref _name, value);
		}

		/// <summary>
		/// A fresh GUID in "N" format (32 hex digits, no hyphens) is the default, replaced by any
		/// value assigned later.
		/// </summary>
		public string Id { get; set; } = Guid.NewGuid().ToString("N");

		public string FilePath { get; set; } = string.Empty;

		public bool IsManaged { get; set; } = false;

		private string _category = "General";
		public string Category
		{
			get => _category;
			// Null or blank input is stored as "General"; other values are trimmed, so "  Memes "
			// becomes "Memes".
			set => SetField(ref _category, string.IsNullOrWhiteSpace(value) ? "General" : value.Trim());
		}

		private double _trimStartSeconds;
		public double TrimStartSeconds
		{
			get => _trimStartSeconds;
			// Negatives clamp to 0; nothing checks the value against TrimEndSeconds.
			set => SetField(ref _trimStartSeconds, Math.Max(0, value));
		}

		private double? _trimEndSeconds;
		public double? TrimEndSeconds
		{
			get => _trimEndSeconds;
			// Null is kept as null; a value such as -2 is stored as 0.
			set => SetField(ref _trimEndSeconds, value.HasValue ? Math.Max(0, value.Value) : null);
		}

		private double _fadeInSeconds;
		public double FadeInSeconds
		{
			get => _fadeInSeconds;
			set => SetField(ref _fadeInSeconds, Math.Max(0, value));
		}

		private double _fadeOutSeconds;
		public double FadeOutSeconds
		{
			get => _fadeOutSeconds;
			set => SetField(ref _fadeOutSeconds, Math.Max(0, value));
		}

		private double _volume = 1.0;
		public double Volume
		{
			get => _volume;
			// Unlike the trim and fade values, volume is stored without clamping.
			set => SetField(ref _volume, value);
		}

		/// <summary>
		/// Decoded icon reused by IconImageSource; cleared whenever IconPath changes so the new
		/// file is read.
		/// </summary>
		private ImageSource? _cachedIconImage;

		private string? _iconPath;
		/// <summary>Optional icon image file. Null/empty means no icon.</summary>
		public string? IconPath
		{
			get => _iconPath;
			set
			{
				// Only on a real change: drop the cached bitmap, then tell bindings that the image
				// and HasIcon must be re-read.
				if (SetField(ref _iconPath, value))
				{
					_cachedIconImage = null;
					OnPropertyChanged(nameof(IconImageSource));
					OnPropertyChanged(nameof(HasIcon));
				}
			}
		}

		private Key _hotkeyKey = Key.None;
		public Key HotkeyKey
		{
			get => _hotkeyKey;
			set
			{
				if (SetField(ref _hotkeyKey, value))
				{
					OnPropertyChanged(nameof(HotkeyDisplay));
					OnPropertyChanged(nameof(HasHotkey));
					OnPropertyChanged(nameof(TileStatusDisplay));
				}
			}
		}

		private ModifierKeys _hotkeyModifiers = ModifierKeys.None;
		public ModifierKeys HotkeyModifiers
		{
			get => _hotkeyModifiers;
			set
			{
				// Modifiers alone do not decide HasHotkey, so only the text properties are
				// notified here.
				if (SetField(ref _hotkeyModifiers, value))
				{
					OnPropertyChanged(nameof(HotkeyDisplay));
					OnPropertyChanged(nameof(TileStatusDisplay));
				}
			}
		}

		[JsonIgnore]
		public bool HasHotkey => HotkeyKey != Key.None;

		[JsonIgnore]
		public bool HasIcon => IconImageSource != null;

		[JsonIgnore]
		public ImageSource? IconImageSource
		{
			get
			{
				if (string.IsNullOrEmpty(IconPath))
				{
					return null;
				}
				// A failed load is never cached, so each later read tries the file again.
				if (_cachedIconImage != null)
				{
					return _cachedIconImage;
				}
				try
				{
					if (!File.Exists(IconPath))
					{
						return null;
					}
					var bi = new BitmapImage();
					bi.BeginInit();
					// OnLoad reads the whole file during EndInit, and the image is decoded at 96
					// pixels wide to save memory.
					bi.CacheOption = BitmapCacheOption.OnLoad;
					bi.DecodePixelWidth = 96;
					// A relative path makes this Uri constructor throw, which ends in the catch
					// and a null result.
					bi.UriSource = new Uri(IconPath, UriKind.Absolute);
					bi.EndInit();
					// Freezing makes the bitmap read-only and usable from threads other than the
					// one that created it.
					bi.Freeze();
					_cachedIconImage = bi;
					return _cachedIconImage;
				}
				catch
				{
					// Any load failure, such as an unreadable or non-image file, yields no icon
					// instead of an exception.
					return null;
				}
			}
		}

		[JsonIgnore]
		public string HotkeyDisplay
		{
			get
			{
				if (!HasHotkey)
				{
					return "No hotkey";
				}
				// Modifiers come in a fixed order before the key: Control|Shift with Key.F5 gives
				// "Ctrl+Shift+F5".
				List<string> parts = [];
				if (HotkeyModifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
				if (HotkeyModifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
				if (HotkeyModifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
				if (HotkeyModifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
				parts.Add(HotkeyKey.ToString());
				return string.Join("+", parts);
			}
		}

		private bool _isPlaying;
		[JsonIgnore]
		public bool IsPlaying
		{
			get => _isPlaying;
			set => SetField(ref _isPlaying, value);
		}

		private bool _isLoading;
		[JsonIgnore]
		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				if (SetField(ref _isLoading, value))
				{
					OnPropertyChanged(nameof(TileStatusDisplay));
				}
			}
		}

		private bool _isDragging;
		[JsonIgnore]
		public bool IsDragging
		{
			get => _isDragging;
			set => SetField(ref _isDragging, value);
		}

		private bool _showDropBefore;
		[JsonIgnore]
		public bool ShowDropBefore
		{
			get => _showDropBefore;
			set => SetField(ref _showDropBefore, value);
		}

		private bool _showDropAfter;
		[JsonIgnore]
		public bool ShowDropAfter
		{
			get => _showDropAfter;
			set => SetField(ref _showDropAfter, value);
		}

		private string? _loadError;
		[JsonIgnore]
		public string? LoadError
		{
			get => _loadError;
			set
			{
				if (SetField(ref _loadError, value))
				{
					OnPropertyChanged(nameof(TileStatusDisplay));
				}
			}
		}

		[JsonIgnore]
		public string TileStatusDisplay
		{
			get
			{
				// Loading takes precedence over an error, and an error hides the hotkey text.
				if (IsLoading)
				{
					return "Loading...";
				}
				return LoadError != null ? "Unavailable" : HotkeyDisplay;
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
		{
			// Equal values return false without raising PropertyChanged, which lets callers skip
			// dependent notifications.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
