using System.Globalization;
using Avalonia.Data.Converters;

namespace Brilara.DiskProfiler.Converters;

/// <summary>The number of files of a folder; nothing for a file.</summary>
public class DirOnlyConverterLong : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is StatItemFS { IsDirectory: true } item ? item.Files.ToString(culture) : string.Empty;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
