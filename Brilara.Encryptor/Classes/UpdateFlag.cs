/*
 * Writes and reads the time of the last update check as one yyyy-MM-dd HH:mm:ss line in a UTF-8
 * .ini file under the local settings folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using Brilara.Common.Core.Lists;

namespace Brilara.Encryptor.Classes;

public static class UpdateFlag
{
	private static string fileName = Path.ChangeExtension(Path.Combine(ElementalPaths.PathLocalSettings, string.Format(CultureInfo.InvariantCulture, "{0} Last Update", AssemblyCore.ApplicationName)), ".ini");

	/// <summary>
	/// Returns null when the file is missing or when its first line is absent or does not parse.
	/// </summary>
	public static Nullable<DateTime> GetLastUpdate()
	{
		if (!File.Exists(fileName)) return default;

		CobStringList list = new CobStringList();
		list.LoadFromFile(fileName, Encoding.UTF8);
		try
		{
			return DateTime.ParseExact(list[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
		catch
		{
			return default;
		}
	}

	public static void SetLastUpdate()
	{
		var list = new CobStringList();
		// Local time is stored, not UTC.
		list.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		Directory.CreateDirectory(ElementalPaths.PathLocalSettings);
		list.SaveToFile(fileName, Encoding.UTF8);
	}

}
