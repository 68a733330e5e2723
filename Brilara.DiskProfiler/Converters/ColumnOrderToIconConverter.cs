using System.Globalization;
using Avalonia.Data.Converters;

namespace Brilara.DiskProfiler.Converters;

/// <summary>
/// The sort button of a column: an arrow up or down on the sorted column, the arrange icon on
/// the others. Values: the sorted column and whether it sorts descending; parameter: the column.
/// </summary>
public class ColumnOrderToIconConverter : IMultiValueConverter
{
	public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
	{
		if (values.Count < 2 || values[0] is not string column || !column.Equals(parameter as string, StringComparison.Ordinal))
			return BoolToIcon.FindIcon("ImgArrange");
		return BoolToIcon.FindIcon(values[1] is true ? "ImgDown" : "ImgUp");
	}
}
