/*
 * One-way binding converter that gives a control the settable TrueEffect when the bound value is
 * true; ConvertBack always throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Brilara.DiskProfiler.Converters;

/// <summary>True gives TrueEffect, false no effect.</summary>
public class BoolToEffect : IValueConverter
{
	public IEffect? TrueEffect { get; set; }

	/// <summary>
	/// Only a boxed true matches, so false, null or any non-bool value clears the effect.
	/// </summary>
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? TrueEffect : null;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
