using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brilara.Common.Core.Elementals;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler.Models;

/// <summary>
/// Handles the history purge and statistics view operations.
/// </summary>
public static class HistoryModel
{
	/// <summary>
	/// Deletes all files of the given history items.
	/// </summary>
	/// <param name="ids">List of IDs of items to warrant deletion.</param>
	/// <returns>Task.</returns>
	public static async Task DeleteHistoryItemsAsync(string[] ids) =>
		await Task.Run(() => DeleteHistoryItems(ids)).ConfigureAwait(true);

	/// <summary>
	/// Deletes all files of the given history items.
	/// </summary>
	/// <param name="ids">List of IDs of items to warrant deletion.</param>
    public static void DeleteHistoryItems(string[] ids)
    {
	    // A null array is ignored. An empty array still loads the index and writes it back
	    // unchanged, minus any blank lines.
	    if (ids is null)
		    return;

		// The index file lists every history entry, one per line. It is rewritten below without
		// the deleted ids.
		var localFile = Path.Combine(ElementalToolsEx.PathLocalHistory, Constants.FnHistory);
		if (File.Exists(localFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(localFile);

			var items = new List<HistoryItem>();
			foreach (string line in list)
			{
				// Blank lines in the index are skipped here and are not written back.
				if (string.IsNullOrWhiteSpace(line))
					continue;

				var item = new HistoryItem();
				item.FromString(line);

				items.Add(item);
			}

			foreach (string id in ids)
			{
				// Path.ChangeExtension replaces anything after the last dot in the id, so an id
				// containing a dot maps to a different file name.
				var path = Path.Combine(ElementalToolsEx.PathLocalHistory, Path.ChangeExtension(id, Constants.ExtHistory));
				if (File.Exists(path))
					File.Delete(path);

				path = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
				if (File.Exists(path))
					File.Delete(path);

				path = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));
				if (File.Exists(path))
					File.Delete(path);

				path = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
				if (File.Exists(path))
					File.Delete(path);

				// Only the first index entry with an exactly matching id (ordinal comparison) is
				// removed per id.
				var entry = items.Where(x => x.HistoryId.Equals(id, StringComparison.Ordinal)).FirstOrDefault();
				if (entry is not null)
					items.Remove(entry);

			}

			list.Clear();
			foreach (var x in items)
				list.Add(x.ToString());

			// The index is written in UTF-8 only if it existed. When it is absent, no data files
			// are deleted either, because the whole loop sits inside this check.
			list.SaveToFile(localFile, Encoding.UTF8);
		}
    }

	/// <summary>
	/// Retrieves up to 10 extensions (of 10 sorted by size) to generate the returning list item.
	/// </summary>
    public static async Task<Collection<StatItemExtensions>> GetExtChartAsync(string id, bool caseSensitive, bool bySize) => 
	    await Task.Run(() => GetExtChart(id, caseSensitive, bySize)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves up to 10 extensions (of 10 sorted by size) to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item.</param>
	/// <param name="bySize">When <b>true</b>, results represent sorting by size, otherwise, they represent sorting by count.</param>
	/// <returns>Tasked enumeration of <see cref="StatItemExtensions"/> to represent the extensions list.</returns>
    public static Collection<StatItemExtensions> GetExtChart(string id, bool caseSensitive, bool bySize)
    {
	    var extensionStats = new Collection<ExtensionStats>();

	    var extensionsFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
	    if (File.Exists(extensionsFile))
	    {
		    var list = new CobStringList();
		    list.LoadFromFile(extensionsFile, Encoding.UTF8);
		    foreach (string line in list)
		    {
			    var item = new ExtensionStats();
			    item.FromString(line);
			    extensionStats.Add(item);
		    }
	    }

	    // Grouping key folds case with ToUpperInvariant only when caseSensitive is false, so
	    // ".JPG" and ".jpg" merge into one entry. The displayed Name comes from the first member
	    // of each group, so its casing follows the file order rather than the key.
	    var items = extensionStats.GroupBy(x => (caseSensitive) ? x.Extension : x.Extension?.ToUpperInvariant())
				.Select(x => new StatItemExtensions { Name = x.First().Extension, Size = x.Sum(a => a.Size), Count = x.Count() })
				.OrderByDescending(x => (bySize) ? x.Size : x.Count)
				.Take(Constants.TopLimitWorkingStats);

	    var stats = new Collection<StatItemExtensions>();
	    foreach (var item in items)
		    stats.Add(item);

		return stats;
	}

	/// <summary>
	/// Retrieves all extensions to generate the returning list item.
	/// </summary>
    public static async Task<Collection<StatItemExtensions>> GetExtensionsAsync(string id, bool caseSensitive, long? driveSize, long? driveFreeSize) =>
	    await Task.Run(() => GetExtensions(id, caseSensitive, driveSize, driveFreeSize)).ConfigureAwait(true);

    /// <summary>
    /// Retrieves all extensions to generate the returning list item.
    /// </summary>
    /// <param name="id">Id of the history item.</param>
    /// <param name="driveSize">Total disk capacity, in bytes.</param>
    /// <param name="driveFreeSize">Total disk free capacity, in bytes.</param>
    /// <returns>Tasked enumeration of <see cref="StatItemExtensions"/> to represent the extensions list.</returns>
    private static Collection<StatItemExtensions> GetExtensions(string id, bool caseSensitive, long? driveSize, long? driveFreeSize)
    {
	    var extensionStats = new Collection<ExtensionStats>();

	    var extensionsFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
	    if (File.Exists(extensionsFile))
	    {
		    var list = new CobStringList();
		    list.LoadFromFile(extensionsFile, Encoding.UTF8);
		    foreach (string line in list)
		    {
			    var item = new ExtensionStats();
			    item.FromString(line);
			    extensionStats.Add(item);
		    }
	    }

	    // Same grouping as GetExtChart, but all groups are kept and always sorted by size, because
	    // this feeds the full list rather than the chart.
	    var extensions = extensionStats.GroupBy(x => (caseSensitive) ? x.Extension : x.Extension?.ToUpperInvariant())
			.Select(x => new StatItemExtensions
				{ Name = x.First().Extension, Size = x.Sum(a => a.Size), Count = x.Count() })
			.OrderByDescending(x => x.Size)
		    .ToArray();

	    // A missing capacity becomes 0, which turns the percentages into NaN instead of dividing
	    // by zero.
	    var total = driveSize ?? 0;
	    var free = driveFreeSize ?? 0;
		foreach (var item in extensions)
		{
			// For example, with a 500 GB disk, 100 GB free and a 50 GB group, this gives 10% of
			// the disk and 12.5% of the used space (50 / 400).
			item.TotalDiskPercent = (total == 0) ? double.NaN : (double)item.Size / total * 100.0;
			// Used space is total minus free. When the disk is reported as completely free, this
			// is zero and the result is NaN.
			item.TotalNonFreeDiskPercent = ((total - free) == 0) ? double.NaN : (double)item.Size / (total - free) * 100.0;
		}

		var stats = new Collection<StatItemExtensions>();
		foreach (var extension in extensions)
			stats.Add(extension);

		return stats;
	}

	/// <summary>
	/// Retrieves all directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item.</param>
	/// <param name="driveSize">Total disk capacity, in bytes</param>
	/// <param name="driveFreeSize">Total disk free capacity, in bytes</param>
	/// <returns>A completed enumeration with directories</returns>
	public static async Task<Collection<StatItemFS>> GetDirectoriesAsync(string id, long? driveSize, long? driveFreeSize) =>
	    await Task.Run(() => GetDirectories(id, driveSize, driveFreeSize)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves all directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item.</param>
	/// <param name="driveSize">Total disk capacity, in bytes</param>
	/// <param name="driveFreeSize">Total disk free capacity, in bytes</param>
	/// <returns>A completed enumeration with directories</returns>
	public static Collection<StatItemFS> GetDirectories(string id, long? driveSize, long? driveFreeSize)
	{
		var folderStats = new Collection<FolderStats>();

		var directoriesFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		if (File.Exists(directoriesFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(directoriesFile, Encoding.UTF8);
			foreach (string line in list)
			{
				var item = new FolderStats();
				item.FromString(line);
				folderStats.Add(item);
			}
		}

		var folders = folderStats.Select(x => new StatItemFS
			{
				Name = x.Name ?? string.Empty,
				Id = x.Id,
				Size = x.Size,
				IsDirectory = true,
				Files = x.Files,
				Directories = x.Directories,
				Errors = x.Errors,
				Links = x.Links,
				CreationDate = x.CreationDate,
				LastModified = x.LastModified,
				Attributes = x.Attributes,
				ParentId = x.ParentId
			})
			.OrderByDescending(x => x.Size)
			.ToArray();

		var total = driveSize ?? 0;
		var free = driveFreeSize ?? 0;
		foreach (StatItemFS folder in folders)
		{
			// Percentages are set on the flat array before the tree is built, so every node
			// carries its own share of the disk.
			folder.TotalDiskPercent = (total == 0) ? double.NaN : (double)folder.Size / total * 100.0;
			folder.TotalNonFreeDiskPercent = ((total - free) == 0) ? double.NaN : (double)folder.Size / (total - free) * 100.0;
		}

		var stats = new Collection<StatItemFS>();
		foreach (var folder in folders)
			stats.Add(folder);

		// The flat list is in size order, but CreateTree groups it by parent and returns only the
		// top-level nodes. SortChildren then orders every level again by size.
		var tree = CreateTree(stats);
		SortChildren(tree);

		return tree;
	}

	/// <summary>
	/// Retrieves up to 10 directories to generate the returning list item. This list items are generated to form the chart.
	/// </summary>
	/// <returns>Tasked enumeration of <see cref="StatItemFS"/> to represent the folders/directories list.</returns>
	public static async Task<Collection<StatItemFS>> GetFSChartItemsAsync(string id, bool bySize) =>
		await Task.Run(() => GetFSChartItems(id, bySize)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves up to 10 directories to generate the returning list item. This list items are generated to form the chart.
	/// </summary>
	/// <param name="id">Id of the history item this item belongs to.</param>
	/// <param name="bySize">Indicates if the items sorts by size or by count.</param>
	/// <returns>Enumeration of <see cref="StatItemFS"/> to represent the folders/directories list.</returns>
	public static Collection<StatItemFS> GetFSChartItems(string id, bool bySize)
	{
		var directoriesFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));

		var folderStats = new Collection<FolderStats>();
		if (File.Exists(directoriesFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(directoriesFile, Encoding.UTF8);
			foreach (string line in list)
			{
				var item = new FolderStats();
				item.FromString(line);
				folderStats.Add(item);
			}
		}

		// With bySize false, folders are ranked by their Files value. Unlike GetDirectories, these
		// items get no percentages and no tree.
		var folders = folderStats.OrderByDescending(x => (bySize) ? x.Size : x.Files)
			.Take(Constants.TopLimitWorkingStats);

		var stats = new Collection<StatItemFS>();
		foreach (var folder in folders)
		{
			var statItem = new StatItemFS
			{
				Attributes = folder.Attributes,
				CreationDate = folder.CreationDate,
				Directories = folder.Directories,
				Errors = folder.Errors,
				Files = folder.Files,
				Id = folder.Id,
				IsDirectory = true,
				LastModified = folder.LastModified,
				Links = folder.Links,
				Name = folder.Name ?? string.Empty,
				ParentId = folder.ParentId,
				Size = folder.Size
			};

			stats.Add(statItem);
		}

		return stats;
	}

	/// <summary>
	/// Retrieves all files and directories to generate the returning list item.
	/// </summary>
	public static async Task<Collection<StatItemFS>> GetFSItemsAsync(string id, long? driveSize, long? driveFreeSize) =>
		await Task.Run(() => GetFSItems(id, driveSize, driveFreeSize)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves all files and directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item this item belongs to.</param>
	/// <param name="driveSize">Total disk capacity, in bytes.</param>
	/// <param name="driveFreeSize">Total disk free capacity, in bytes.</param>
	/// <returns>Enumeration of <see cref="StatItemFS"/> to represent the folders/directories list.</returns>
	public static Collection<StatItemFS> GetFSItems(string id, long? driveSize, long? driveFreeSize)
	{
		var directoriesFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		var filesFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));

		var folderStats = new Collection<FolderStats>();
		if (File.Exists(directoriesFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(directoriesFile, Encoding.UTF8);
			foreach (string line in list)
			{
				var item = new FolderStats();
				item.FromString(line);
				folderStats.Add(item);
			}
		}

		var fileStats = new Collection<FileStats>();
		if (File.Exists(filesFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(filesFile, Encoding.UTF8);
			foreach (string line in list)
			{
				var file = new FileStats();
				file.FromString(line);
				fileStats.Add(file);
			}
		}

		var total = driveSize ?? 0;
		var free = driveFreeSize ?? 0;

		var items = new Collection<StatItemFS>();
		// Folders are added first and files after them, unsorted, so callers see all directories
		// before any file.
		foreach (var folder in folderStats)
		{
			var statItem = new StatItemFS
			{
				Attributes = folder.Attributes,
				CreationDate = folder.CreationDate,
				Directories = folder.Directories,
				Errors = folder.Errors,
				Files = folder.Files,
				Id = folder.Id,
				IsDirectory = true,
				LastModified = folder.LastModified,
				Links = folder.Links,
				Name = folder.Name ?? string.Empty,
				ParentId = folder.ParentId,
				Size = folder.Size,
				TotalDiskPercent = (total == 0) ? double.NaN : (double)folder.Size / total * 100.0,
				TotalNonFreeDiskPercent = ((total - free) == 0) ? double.NaN : (double)folder.Size / (total - free) * 100.0
			};

			items.Add(statItem);
		}

		foreach (FileStats file in fileStats)
		{
			// Files carry no Id, Files, Directories, Errors or Links, and are marked as
			// non-directories.
			var statItem = new StatItemFS
			{
				Attributes = file.Attributes,
				CreationDate = file.CreationDate,
				IsDirectory = false,
				LastModified = file.LastModified,
				Name = file.Name ?? string.Empty,
				ParentId = file.ParentId,
				Size = file.Size,
				TotalDiskPercent = (total == 0) ? double.NaN : (double)file.Size / total * 100.0,
				TotalNonFreeDiskPercent = ((total - free) == 0) ? double.NaN : (double)file.Size / (total - free) * 100.0
			};

			items.Add(statItem);
		}

		return items;
	}

    /// <summary>
    /// Sorts each level by size, largest first, and recurses into every child. Children must not be
    /// null on any node.
    /// </summary>
    private static void SortChildren(Collection<StatItemFS> children)
    {
	    if (children.Count == 0)
		    return;

		// The order is copied before the collection is cleared, because the query reads from the
		// same collection it would otherwise modify.
		var list = children.OrderByDescending(c => c.Size).ToList();
		children.Clear();

		foreach (var child in list)
		{
			children.Add(child);
			SortChildren(child.Children);
		}
	}

	private static Collection<StatItemFS> CreateTree(Collection<StatItemFS> folders)
	{
		if (folders is null || folders.Count == 0)
			return new Collection<StatItemFS>();

		var roots = new Collection<StatItemFS>();
		// ToDictionary throws ArgumentException if two folders share the same Id, so Ids in the
		// .ddata file must be unique.
		var lookup = folders.ToDictionary(f => f.Id);

		foreach (var folder in folders)
		{
			// A null ParentId marks a top-level folder.
			if (folder.ParentId is null)
			{
				roots.Add(folder);
				continue;
			}

			if (lookup.TryGetValue(folder.ParentId.Value, out var parent))
			{
				// Children are attached by reference, so the same objects appear inside the tree
				// and are reachable only through their root.
				parent.Children.Add(folder);

			}
			else
			{
				// A folder whose parent is not in the list is kept as a root, so it is not dropped
				// from the tree.
				roots.Add(folder);
			}
		}

		return roots;
	}

    /// <summary>
    /// Retrieves all history files and iterates them, deleting them as appropriate.
    /// </summary>
    /// <returns>Task.</returns>
    public static async Task ClearHistoryAsync() => 
		await Task.Run(ClearHistory).ConfigureAwait(true);

    /// <summary>
    /// Retrieves all history files and iterates them, deleting them as appropriate.
    /// </summary>
    private static void ClearHistory()
    {
	    // Before the first finished run neither folder exists, and there is nothing to clear.
	    if (!Directory.Exists(ElementalToolsEx.PathLocalHistoryData))
		    return;

	    // The index file history.history matches this pattern too, so the list of entries is
	    // removed together with the data files.
	    foreach (var file in Directory.EnumerateFiles(ElementalToolsEx.PathLocalHistory, Constants.MaskHistory))
		    File.Delete(file);

	    foreach (var file in Directory.EnumerateFiles(ElementalToolsEx.PathLocalHistoryData, Constants.MaskDirectories))
		    File.Delete(file);

	    foreach (var file in Directory.EnumerateFiles(ElementalToolsEx.PathLocalHistoryData, Constants.MaskFiles))
		    File.Delete(file);

	    foreach (var file in Directory.EnumerateFiles(ElementalToolsEx.PathLocalHistoryData, Constants.MaskExtensions))
		    File.Delete(file);
    }

	/// <summary>
	/// Loads the history for the list.
	/// </summary>
    public static async Task<Collection<HistoryItem>> LoadHistoryListAsync() => 
		await Task.Run(LoadHistoryList).ConfigureAwait(true);

    /// <summary>
    /// Loads the history for the list.
    /// </summary>
    private static Collection<HistoryItem> LoadHistoryList()
    {
	    var localFile = Path.Combine(ElementalToolsEx.PathLocalHistory, Constants.FnHistory);
		var list = new List<HistoryItem>();
		if (File.Exists(localFile))
		{
			var lines = new CobStringList();
			lines.LoadFromFile(localFile, Encoding.UTF8);
			foreach (var line in lines)
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				var historyItem = new HistoryItem();
				historyItem.FromString(line);
				list.Add(historyItem);
			}
		}

		// Newest entries come first. Entries with the same timestamp are ordered by name.
		var sortedList = from items in list
			orderby items.HistoryTimeStamp descending, items.Name
			select items;

	    var collection = new Collection<HistoryItem>();
		foreach (var item in sortedList.ToArray())
			collection.Add(item);

		return collection;
    }

	/// <summary>
	/// Loads the directories of the specific history Id.
	/// </summary>
	public static async Task<Collection<FolderStats>> LoadDirectoriesAsync(string id) => 
		await Task.Run(() => LoadDirectories(id)).ConfigureAwait(true);

	/// <summary>
	/// Loads the directories of the specific history Id.
	/// </summary>
	private static Collection<FolderStats> LoadDirectories(string id)
	{
		var dataFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		if (File.Exists(dataFile))
		{
			var folderStats = new List<FolderStats>();
			var list = new CobStringList();
			list.LoadFromFile(dataFile, Encoding.UTF8);
			foreach (string line in list)
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				var folder = new FolderStats();
				folder.FromString(line);
				folderStats.Add(folder);
			}

			// Sorted by size, largest first, then by name, so equal sizes keep a stable, readable
			// order.
			var folders = (from items in folderStats
						  orderby items.Size descending, items.Name ascending
						  select items).ToArray();

			var collection = new Collection<FolderStats>();
			foreach(var item in folders)
				collection.Add(item);

			return collection;
		}

		// A missing .ddata file gives an empty collection rather than null.
		return new Collection<FolderStats>();
	}

	/// <summary>
	/// Loads the files of the specific history item.
	/// </summary>
	public static async Task<Collection<FileStats>> LoadFilesAsync(string id) => 
		await Task.Run(() => LoadFiles(id)).ConfigureAwait(true);

	/// <summary>
	/// Loads the files of the specific history item.
	/// </summary>
	private static Collection<FileStats> LoadFiles(string id)
	{
		var dataFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));
		if (File.Exists(dataFile))
		{
			var fileStats = new List<FileStats>();
			var list = new CobStringList();
			list.LoadFromFile(dataFile, Encoding.UTF8);
			foreach (string line in list)
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				var file = new FileStats();
				file.FromString(line);
				fileStats.Add(file);
			}

			var files = (from items in fileStats
						 orderby items.Size descending, items.Name ascending
						 select items).ToArray();

			var collection = new Collection<FileStats>();
			foreach(var item in files)
				collection.Add(item);

			return collection;
		}

		return new Collection<FileStats>();
	}

	/// <summary>
	/// Loads the extensions of the specific history item.
	/// </summary>
	public static async Task<Collection<ExtensionStats>> LoadExtensionsAsync(string id) => 
		await Task.Run(() => LoadExtensions(id)).ConfigureAwait(true);

	/// <summary>
	/// Loads the extensions of the specific history item.
	/// </summary>
	private static Collection<ExtensionStats> LoadExtensions(string id)
	{
		var dataFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
		if (File.Exists(dataFile))
		{
			var extensionStats = new List<ExtensionStats>();
			var list = new CobStringList();
			list.LoadFromFile(dataFile, Encoding.UTF8);
			foreach (string line in list)
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				var ext = new ExtensionStats();
				ext.FromString(line);
				extensionStats.Add(ext);
			}

			var extensions = (from items in extensionStats
							  orderby items.Size descending, items.Extension ascending
					select items).ToArray();

			var collection = new Collection<ExtensionStats>();
			foreach(var item in extensions)
				collection.Add(item);

			return collection;
		}

		return new Collection<ExtensionStats>();
	}
}
