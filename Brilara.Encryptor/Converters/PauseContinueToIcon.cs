/*
 * Avalonia value converter that maps a boolean to an application icon resource: true gives ImgPlay
 * and false gives ImgPause.
 */
using System.Globalization;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Data.Converters;

namespace Brilara.Encryptor.Converters;

public class PauseContinueToIcon : IValueConverter
{
	public object? Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture)
	{
		// Null or non-boolean input, or a resource key that is not found, yields null; ConvertBack
		// always throws NotSupportedException.
		if (value == null) return null;

		string resourceKey = string.Empty;

		if (value is bool flag)
		{
			if (flag)
				resourceKey = "ImgPlay";
			else
				resourceKey = "ImgPause";
		}
		else
			return null;

		if (string.IsNullOrEmpty(resourceKey)) return null;

		Application.Current!.TryFindResource(resourceKey, out object? resourceValue);
		return resourceValue;
	}

	public object ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture) => throw new System.NotSupportedException();

}
