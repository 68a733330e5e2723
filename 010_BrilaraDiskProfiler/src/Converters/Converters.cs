using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Brilara.DiskProfiler.Classes;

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

/// <summary>Paused shows the play icon, running shows the pause icon.</summary>
public class BoolToPauseIcon() : BoolToIcon("ImgPlay", "ImgPause");

/// <summary>A folder shows the folder icon, a file the file icon.</summary>
public class BoolToFSIcon() : BoolToIcon("ImgFolder", "ImgFile");

/// <summary>An include filter shows the plus icon, an exclude filter the minus icon.</summary>
public class IntToAffinityIcon : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is int affinity ? BoolToIcon.FindIcon(affinity == (int)FilterAffinity.IncludeOnly ? "ImgAdd" : "ImgDelete") : null;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True gives TrueEffect, false no effect.</summary>
public class BoolToEffect : IValueConverter
{
	public IEffect? TrueEffect { get; set; }

	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? TrueEffect : null;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True gives bold text.</summary>
public class BoolToFontWeight : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? FontWeight.Bold : FontWeight.Normal;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True gives italic text.</summary>
public class BoolToFontStyle : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? FontStyle.Italic : FontStyle.Normal;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>File attributes in their short form, such as "d-h".</summary>
public class FileAttributesToString : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is FileAttributes attributes ? UICommon.AttributeToTextShort(attributes) : string.Empty;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>The number of files of a folder; nothing for a file.</summary>
public class DirOnlyConverterLong : IValueConverter
{
	public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		=> value is StatItemFS { IsDirectory: true } item ? item.Files.ToString(culture) : string.Empty;

	public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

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
