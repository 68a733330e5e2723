using System.Globalization;
using System.Text;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler.Classes;

/// <summary>
/// One job: the folder to scan, its options and its filters, kept in the "Latest Job" .ini file
/// for the next run.
/// </summary>
public class JobSettings
{
	private const string KeyIgnoreNonFSObjects = "Ignore non file system objects";

	/// <summary>
	/// Gets or sets the folder to scan
	/// </summary>
	public string? Folder { get; set; }

	/// <summary>
	/// Gets or sets whether subfolders are scanned
	/// </summary>
	public bool IncludeSubdirectories { get; set; } = true;

	/// <summary>
	/// Gets or sets whether the scan runs at low priority
	/// </summary>
	public bool LowPriority { get; set; }

	/// <summary>
	/// Gets or sets whether no record of single files is kept
	/// </summary>
	public bool IgnoreFileStats { get; set; }

	/// <summary>
	/// Gets or sets whether links and junctions are not followed
	/// </summary>
	public bool IgnoreReparsePoints { get; set; } = true;

	/// <summary>
	/// Gets or sets whether system folders are skipped
	/// </summary>
	public bool IgnoreNonFSObjects { get; set; } = true;

	/// <summary>
	/// Gets or sets whether the filters are kept for the next run
	/// </summary>
	public bool SaveAndLoadFilters { get; set; } = true;
	/// <summary>
	/// Zero, OsDependent, follows the system.
	/// </summary>
	public CaseSensitivity Case { get; set; }

	/// <summary>
	/// Gets the filters of the job
	/// </summary>
	public List<Filter> Filters { get; private set; } = [];

	/// <summary>
	/// Returns a copy of the job with copies of its filters
	/// </summary>
	public JobSettings Clone()
	{
		var clone = (JobSettings)MemberwiseClone();
		clone.Filters = Filters.Select(f => (Filter)f.Clone()).ToList();
		return clone;
	}

	/// <summary>
	/// Returns null when the file does not exist.
	/// </summary>
	public static JobSettings? LoadFromFile(string fileName)
	{
		if (!File.Exists(fileName))
			return null;

		var dict = new CobDictionary(true, true);
		dict.LoadFromFile(fileName, Encoding.UTF8);
		var job = new JobSettings();
		for (int i = 0; i < dict.Count; i++)
		{
			string value = dict.Values[i];
			switch (dict.Keys[i])
			{
				case Constants.InitialFolder: job.Folder = value; break;
				case Constants.InitialIncludeSubdirectories: job.IncludeSubdirectories = bool.Parse(value); break;
				case Constants.InitialLowPriority: job.LowPriority = bool.Parse(value); break;
				case Constants.InitialCaseSensitive: job.Case = (CaseSensitivity)int.Parse(value, CultureInfo.InvariantCulture); break;
				case Constants.InitialIgnoreFileStats: job.IgnoreFileStats = bool.Parse(value); break;
				case Constants.InitialIgnoreReparsePoints: job.IgnoreReparsePoints = bool.Parse(value); break;
				case KeyIgnoreNonFSObjects: job.IgnoreNonFSObjects = bool.Parse(value); break;
				case Constants.InitialLoadFilters: job.SaveAndLoadFilters = bool.Parse(value); break;
				case Constants.InitialFilter: job.Filters.Add(FilterFromText(value)); break;
			}
		}
		if (!job.SaveAndLoadFilters)
			job.Filters.Clear();
		return job;
	}

	/// <summary>
	/// Saves the job to the .ini file; the filters only when they are kept
	/// </summary>
	public void SaveToFile(string fileName)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
		var dict = new CobDictionary(true, true);
		dict.AddPair(Constants.InitialFolder, Folder ?? string.Empty);
		dict.AddPair(Constants.InitialIncludeSubdirectories, IncludeSubdirectories.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialLowPriority, LowPriority.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialCaseSensitive, ((int)Case).ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialIgnoreFileStats, IgnoreFileStats.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialIgnoreReparsePoints, IgnoreReparsePoints.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(KeyIgnoreNonFSObjects, IgnoreNonFSObjects.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialLoadFilters, SaveAndLoadFilters.ToString(CultureInfo.InvariantCulture));
		if (SaveAndLoadFilters)
		{
			foreach (var filter in Filters)
				dict.AddPair(Constants.InitialFilter, FilterToText(filter));
		}
		dict.SaveToFile(fileName, Encoding.UTF8);
	}

	/// <summary>
	/// Affinity, kind, mask, size and time stamp, as comma text; nulls as Constants.NullValue.
	/// </summary>
	private static string FilterToText(Filter filter)
	{
		var list = new CobStringList();
		list.Add(((int)filter.Affinity).ToString(CultureInfo.InvariantCulture));
		list.Add(((int)filter.FilterKind).ToString(CultureInfo.InvariantCulture));
		list.Add(filter.Mask ?? Constants.NullValue);
		list.Add(filter.Size?.ToString(CultureInfo.InvariantCulture) ?? Constants.NullValue);
		list.Add(filter.TimeStamp?.ToString(Constants.DateTimeParseFormat, CultureInfo.InvariantCulture) ?? Constants.NullValue);
		return list.CommaText;
	}

	private static Filter FilterFromText(string text)
	{
		var list = new CobStringList { CommaText = text };
		return new Filter
		{
			Affinity = (FilterAffinity)int.Parse(list[0], CultureInfo.InvariantCulture),
			FilterKind = (FilterType)int.Parse(list[1], CultureInfo.InvariantCulture),
			Mask = list[2] == Constants.NullValue ? null! : list[2],
			Size = list[3] == Constants.NullValue ? null : long.Parse(list[3], CultureInfo.InvariantCulture),
			TimeStamp = list[4] == Constants.NullValue ? null : DateTime.ParseExact(list[4], Constants.DateTimeParseFormat, CultureInfo.InvariantCulture),
		};
	}
}
