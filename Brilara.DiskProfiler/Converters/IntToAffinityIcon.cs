using System.Globalization;
using Avalonia.Data.Converters;

namespace Brilara.DiskProfiler.Converters;

/// <summary>An include filter shows the plus icon, an exclude filter the minus icon.</summary>
public class IntToAffinityIcon : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is int affinity ? BoolToIcon.FindIcon(affinity == (int)FilterAffinity.IncludeOnly ? "ImgAdd" : "ImgDelete") : null;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
