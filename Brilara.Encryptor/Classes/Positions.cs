/*
 * Holds a window's width, height and maximized state and stores them as key/value pairs in a UTF-8
 * .ini file under the local settings folder. The constructor keeps the optional screen dimensions
 * that drive the fallback size and then applies the defaults, so the usual order is construct,
 * LoadFromFile, and later SaveToFile. A missing file or a missing key falls back to the defaults
 * instead of failing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using Brilara.Common.Core.Lists;

namespace Brilara.Encryptor.Classes;

public class Positions
{
	private int? _screenWidth;
	private int? _screenHeight;

	public int Width { get; set; }
	public int Height { get; set; }
	public bool IsMaximized { get; set; }

	/// <summary>
	/// The name is built from the application name, giving "&lt;ApplicationName&gt; Positions.ini",
	/// and is fixed once for each instance.
	/// </summary>
	private readonly string fileName = Path.Combine(ElementalPaths.PathLocalSettings, Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, "{0} Positions", AssemblyCore.ApplicationName), ".ini"));

	public Positions(int? screenWidth, int? screenHeight)
	{
		_screenWidth = screenWidth;
		_screenHeight = screenHeight;
		SetDefault();
	}

	/// <summary>
	/// Each key is read on its own, so a file that lacks Height still keeps a stored Width; a
	/// malformed value throws from Convert to the caller.
	/// </summary>
	public void LoadFromFile()
	{
		if (File.Exists(fileName))
		{
			var dict = new CobDictionary(false, true);
			dict.LoadFromFile(fileName, Encoding.UTF8);
			if (dict.KeyExists("Width"))
				this.Width = Convert.ToInt32(dict.GetValue("Width"), CultureInfo.InvariantCulture);
			else
				this.Width = DefaultWidth;

			if (dict.KeyExists("Height"))
				this.Height = Convert.ToInt32(dict.GetValue("Height"), CultureInfo.InvariantCulture);
			else
				this.Height = DefaultHeight;

			if (dict.KeyExists("IsMaximized"))
				this.IsMaximized = Convert.ToBoolean(dict.GetValue("IsMaximized"), CultureInfo.InvariantCulture);
			else
				this.IsMaximized = false;
		}
		else
			SetDefault();
	}

	public void SaveToFile()
	{
		if (!Directory.Exists(ElementalPaths.PathLocalSettings))
			Directory.CreateDirectory(ElementalPaths.PathLocalSettings);

		var dict = new CobDictionary(false, true);
		dict.AddPair("Width", this.Width.ToString(CultureInfo.InvariantCulture));
		dict.AddPair("Height", this.Height.ToString(CultureInfo.InvariantCulture));
		dict.AddPair("IsMaximized", this.IsMaximized.ToString(CultureInfo.InvariantCulture));
		dict.SaveToFile(fileName, Encoding.UTF8);
	}

	/// <summary>
	/// Example: a screen 1920 pixels wide gives 1800; with no known screen width it is 800.
	/// </summary>
	public int DefaultWidth
	{
		get
		{
			if (_screenWidth.HasValue)
				return _screenWidth.Value - 120;
			else
				return 800;
		}
	}

	public int DefaultHeight
	{
		get
		{
			if (_screenHeight.HasValue)
				return _screenHeight.Value - 120;
			else
				return 600;
		}
	}

	public void SetDefault()
	{
		this.Width = this.DefaultWidth;
		this.Height = this.DefaultHeight;
		this.IsMaximized = false;
	}

}
