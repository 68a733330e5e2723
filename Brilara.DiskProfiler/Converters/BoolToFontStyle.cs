/*
 * One-way binding converter from a bool to a font style; ConvertBack always throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Brilara.DiskProfiler.Converters;

/// <summary>True gives italic text.</summary>
public class BoolToFontStyle : IValueConverter
{
	/// <summary>
	/// Anything but a boxed true, including null, yields Normal.
	/// </summary>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? FontStyle.Italic : FontStyle.Normal;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
