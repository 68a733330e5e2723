using System.Globalization;
using System.Text;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler.Classes;

/// <summary>
/// The size of a window, kept in its own .ini file. Without a file the window gets the default
/// size, never larger than the screen.
/// </summary>
public class Positions(int screenWidth, int screenHeight)
{
	/// <summary>
	/// Gets or sets the width of the window
	/// </summary>
	public int Width { get; set; } = Fit(Constants.DefaultWidth, screenWidth);

	/// <summary>
	/// Gets or sets the height of the window
	/// </summary>
	public int Height { get; set; } = Fit(Constants.DefaultHeight, screenHeight);

	/// <summary>
	/// Gets or sets whether the window is maximized
	/// </summary>
	public bool IsMaximized { get; set; }

	protected static int Fit(int size, int screen) => screen > 0 ? Math.Min(size, screen) : size;

	/// <summary>
	/// Loads the size from the file; a missing file or key keeps the default
	/// </summary>
	public void LoadFromFile(string fileName)
	{
		if (!File.Exists(fileName))
			return;

		var dict = new CobDictionary(false, true);
		dict.LoadFromFile(fileName, Encoding.UTF8);
		if (dict.KeyExists(Constants.InitialWidth))
			Width = Convert.ToInt32(dict.GetValue(Constants.InitialWidth), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialHeight))
			Height = Convert.ToInt32(dict.GetValue(Constants.InitialHeight), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialMaximized))
			IsMaximized = Convert.ToBoolean(dict.GetValue(Constants.InitialMaximized), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Saves the size to the file
	/// </summary>
	public void SaveToFile(string fileName)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
		var dict = new CobDictionary(false, true);
		dict.AddPair(Constants.InitialWidth, Width.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialHeight, Height.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialMaximized, IsMaximized.ToString(CultureInfo.InvariantCulture));
		dict.SaveToFile(fileName, Encoding.UTF8);
	}
}
