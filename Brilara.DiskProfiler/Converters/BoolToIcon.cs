using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Brilara.DiskProfiler.Converters;

/// <summary>
/// Base of the converters that show one of two icons of the application's resources.
/// </summary>
public abstract class BoolToIcon(string trueKey, string falseKey) : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is bool flag ? FindIcon(flag ? trueKey : falseKey) : null;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

	internal static object? FindIcon(string key)
	{
		Application.Current!.TryFindResource(key, out object? icon);
		return icon;
	}
}
