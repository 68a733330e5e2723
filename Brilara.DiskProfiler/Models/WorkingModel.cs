using System.Collections.ObjectModel;
using Brilara.DiskProfiler.Classes;

namespace Brilara.DiskProfiler.Models;

/// <summary>
/// Runs one job on the Engine for the main window: starts it, gathers its partial statistics
/// and its log, pauses or resumes it, and hands out the results.
/// </summary>
public sealed class WorkingModel : IDisposable
{
	private readonly Engine engine;

	/// <summary>
	/// Prepares the Engine for the job, with copies of its filters
	/// </summary>
	public WorkingModel(JobSettings settings, CancellationToken cancellationToken)
	{
		var options = new EngineOptions
		{
			LowPriority = settings.LowPriority,
			IncludeSubdirectories = settings.IncludeSubdirectories,
			CaseType = settings.Case,
			IgnoreFileStats = settings.IgnoreFileStats,
			IgnoreLinks = settings.IgnoreReparsePoints,
			IgnoreNonFSDirectories = settings.IgnoreNonFSObjects,
		};
		// The Engine rewrites date filters in place, so it gets copies of the caller's filters.
		Filter[] filters = settings.Filters.Select(x => (Filter)x.Clone()).ToArray();
		engine = new Engine(settings.Folder ?? string.Empty, filters, options, cancellationToken);
	}

	/// <summary>
	/// The latest totals gathered; empty before the first partial statistics arrive.
	/// </summary>
	public FolderStats TotalStats { get; private set; } = new();

	/// <summary>
	/// Gets the totals of the top folder gathered so far; complete once the run is over
	/// </summary>
	public FolderStats? FinalResult => engine.FinalResult;

	/// <summary>
	/// Gets the folder being scanned
	/// </summary>
	public string? CurrentDirectory => engine.CurrentDirectory;

	/// <summary>
	/// Gets whether the run is over
	/// </summary>
	public bool IsComplete => engine.IsCompleted;

	/// <summary>
	/// Runs the job; returns when the Engine is done or cancelled
	/// </summary>
	public void Work() => engine.Work();

	/// <summary>
	/// Takes every partial snapshot the Engine has published and keeps the newest one.
	/// </summary>
	public void GatherData()
	{
		while (engine.PartialStats.Reader.TryRead(out FolderStats? stats))
			TotalStats = stats;
	}

	/// <summary>
	/// The log lines written since the last call, or null when there are none.
	/// </summary>
	public LogItem[]? GetLog()
	{
		LogItem[] items = engine.Logger.ExtractAll(out int count);
		return count == 0 ? null : items;
	}

	/// <summary>
	/// Every folder and file of the run, flat, each with the id of its folder.
	/// </summary>
	public Collection<StatItemFS> GetFSItems()
	{
		var items = new Collection<StatItemFS>();
		foreach (var x in engine.Directories)
		{
			items.Add(new StatItemFS
			{
				Name = x.Name ?? string.Empty, Id = x.Id, IsDirectory = true, Size = x.Size, Files = x.Files,
				Directories = x.Directories, Errors = x.Errors, Links = x.Links, CreationDate = x.CreationDate,
				LastModified = x.LastModified, Attributes = x.Attributes, ParentId = x.ParentId,
			});
		}
		foreach (var x in engine.Files)
		{
			items.Add(new StatItemFS
			{
				Name = x.Name, IsDirectory = false, Size = x.Size, CreationDate = x.CreationDate,
				LastModified = x.LastModified, Attributes = x.Attributes, ParentId = x.ParentId,
			});
		}
		return items;
	}

	/// <summary>
	/// Returns the biggest folders, by size or by number of files
	/// </summary>
	public Collection<StatItemFS> GetTopFolders(bool inSize, int topLimit) => engine.GetTopFolders(inSize, topLimit);

	/// <summary>
	/// Returns the biggest extensions, by size or by number of files
	/// </summary>
	public IEnumerable<StatItemExtensions> GetTopExtensions(bool inSize, int topLimit) => engine.GetTopExtensions(inSize, topLimit);

	/// <summary>
	/// Pauses the run, or resumes it
	/// </summary>
	public void SetPauseOrResume(bool pause)
	{
		if (pause)
			engine.PauseResume.Reset();
		else
			engine.PauseResume.Set();
	}

	/// <summary>
	/// Frees the Engine
	/// </summary>
	public void Dispose() => engine.Dispose();
}
