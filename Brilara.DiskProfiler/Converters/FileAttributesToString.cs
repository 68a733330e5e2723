/*
 * One-way binding converter that formats a FileAttributes value through
 * UICommon.AttributeToTextShort for display; ConvertBack always throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Brilara.DiskProfiler.Classes;

namespace Brilara.DiskProfiler.Converters;

/// <summary>File attributes in their short form, such as "d-h".</summary>
public class FileAttributesToString : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is FileAttributes attributes ? UICommon.AttributeToTextShort(attributes) : string.Empty;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
