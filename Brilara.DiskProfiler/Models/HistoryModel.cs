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
			foreach (string s in list)
			{
				// Blank lines in the index are skipped here and are not written back.
				if (string.IsNullOrWhiteSpace(s))
					continue;

				var item = new HistoryItem();
				item.FromString(s);

				items.Add(item);
			}

			foreach (string id in ids)
			{
				// Path.ChangeExtension replaces anything after the last dot in the id, so an id
				// containing a dot maps to a different file name.
				var s = Path.Combine(ElementalToolsEx.PathLocalHistory, Path.ChangeExtension(id, Constants.ExtHistory));
				if (File.Exists(s))
					File.Delete(s);

				s = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
				if (File.Exists(s))
					File.Delete(s);

				s = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));
				if (File.Exists(s))
					File.Delete(s);

				s = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
				if (File.Exists(s))
					File.Delete(s);

				// Only the first index entry with an exactly matching id (ordinal comparison) is
				// removed per id.
				var h = items.Where(x => x.HistoryId.Equals(id, StringComparison.Ordinal)).FirstOrDefault();
				if (h is not null)
					items.Remove(h);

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
	    var LE = new Collection<ExtensionStats>();

	    var eFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
	    if (File.Exists(eFile))
	    {
		    var list = new CobStringList();
		    list.LoadFromFile(eFile, Encoding.UTF8);
		    foreach (string l in list)
		    {
			    var item = new ExtensionStats();
			    item.FromString(l);
			    LE.Add(item);
		    }
	    }

	    // Grouping key folds case with ToUpperInvariant only when caseSensitive is false, so
	    // ".JPG" and ".jpg" merge into one entry. The displayed Name comes from the first member
	    // of each group, so its casing follows the file order rather than the key.
	    var items = LE.GroupBy(x => (caseSensitive) ? x.Extension : x.Extension?.ToUpperInvariant())
				.Select(x => new StatItemExtensions { Name = x.First().Extension, Size = x.Sum(a => a.Size), Count = x.Count() })
				.OrderByDescending(x => (bySize) ? x.Size : x.Count)
				.Take(10);

	    var stats = new Collection<StatItemExtensions>();
	    foreach (var item in items)
		    stats.Add(item);

		return stats;
	}

	/// <summary>
	/// Retrieves all extensions to generate the returning list item.
	/// </summary>
    public static async Task<Collection<StatItemExtensions>> GetExtensionsAsync(string id, bool caseSensitive, long? dc, long? dfc) =>
	    await Task.Run(() => GetExtensions(id, caseSensitive, dc, dfc)).ConfigureAwait(true);

    /// <summary>
    /// Retrieves all extensions to generate the returning list item.
    /// </summary>
    /// <param name="id">Id of the history item.</param>
    /// <param name="dc">Total disk capacity, in bytes.</param>
    /// <param name="dfc">Total disk free capacity, in bytes.</param>
    /// <returns>Tasked enumeration of <see cref="StatItemExtensions"/> to represent the extensions list.</returns>
    private static Collection<StatItemExtensions> GetExtensions(string id, bool caseSensitive, long? dc, long? dfc)
    {
	    var LE = new Collection<ExtensionStats>();

	    var eFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
	    if (File.Exists(eFile))
	    {
		    var list = new CobStringList();
		    list.LoadFromFile(eFile, Encoding.UTF8);
		    foreach (string l in list)
		    {
			    var item = new ExtensionStats();
			    item.FromString(l);
			    LE.Add(item);
		    }
	    }

	    // Same grouping as GetExtChart, but all groups are kept and always sorted by size, because
	    // this feeds the full list rather than the chart.
	    var itemsa = LE.GroupBy(x => (caseSensitive) ? x.Extension : x.Extension?.ToUpperInvariant())
			.Select(x => new StatItemExtensions
				{ Name = x.First().Extension, Size = x.Sum(a => a.Size), Count = x.Count() })
			.OrderByDescending(x => x.Size)
		    .ToArray();

	    // A missing capacity becomes 0, which turns the percentages into NaN instead of dividing
	    // by zero.
	    var total = dc ?? 0;
	    var freeT = dfc ?? 0;
		foreach (var item in itemsa)
		{
			// For example, with a 500 GB disk, 100 GB free and a 50 GB group, this gives 10% of
			// the disk and 12.5% of the used space (50 / 400).
			item.TotalDiskPercent = (total == 0) ? double.NaN : (double)item.Size / total * 100.0;
			// Used space is total minus free. When the disk is reported as completely free, this
			// is zero and the result is NaN.
			item.TotalNonFreeDiskPercent = ((total - freeT) == 0) ? double.NaN : (double)item.Size / (total - freeT) * 100.0;
		}

		var stats = new Collection<StatItemExtensions>();
		foreach (var itema in itemsa)
			stats.Add(itema);

		return stats;
	}

	/// <summary>
	/// Retrieves all directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item.</param>
	/// <param name="dc">Total disk capacity, in bytes</param>
	/// <param name="dfc">Total disk free capacity, in bytes</param>
	/// <returns>A completed enumeration with directories</returns>
	public static async Task<Collection<StatItemFS>> GetDirectoriesAsync(string id, long? dc, long? dfc) =>
	    await Task.Run(() => GetDirectories(id, dc, dfc)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves all directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item.</param>
	/// <param name="dc">Total disk capacity, in bytes</param>
	/// <param name="dfc">Total disk free capacity, in bytes</param>
	/// <returns>A completed enumeration with directories</returns>
	public static Collection<StatItemFS> GetDirectories(string id, long? dc, long? dfc)
	{
		var LB = new Collection<FolderStats>();

		var dFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		if (File.Exists(dFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(dFile, Encoding.UTF8);
			foreach (string l in list)
			{
				var item = new FolderStats();
				item.FromString(l);
				LB.Add(item);
			}
		}

		var itemsb = LB.Select(x => new StatItemFS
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

		var total = dc ?? 0;
		var freeT = dfc ?? 0;
		foreach (StatItemFS itemb in itemsb)
		{
			// Percentages are set on the flat array before the tree is built, so every node
			// carries its own share of the disk.
			itemb.TotalDiskPercent = (total == 0) ? double.NaN : (double)itemb.Size / total * 100.0;
			itemb.TotalNonFreeDiskPercent = ((total - freeT) == 0) ? double.NaN : (double)itemb.Size / (total - freeT) * 100.0;
		}

		var statsd = new Collection<StatItemFS>();
		foreach (var itemb in itemsb)
			statsd.Add(itemb);

		// The flat list is in size order, but CreateTree groups it by parent and returns only the
		// top-level nodes. SortChildren then orders every level again by size.
		var df = CreateTree(statsd);
		SortChildren(df);

		return df;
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
		var dFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));

		var LB = new Collection<FolderStats>();
		if (File.Exists(dFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(dFile, Encoding.UTF8);
			foreach (string l in list)
			{
				var item = new FolderStats();
				item.FromString(l);
				LB.Add(item);
			}
		}

		// With bySize false, folders are ranked by their Files value. Unlike GetDirectories, these
		// items get no percentages and no tree.
		var itemsb = LB.OrderByDescending(x => (bySize) ? x.Size : x.Files)
			.Take(10);

		var statsd = new Collection<StatItemFS>();
		foreach (var itemb in itemsb)
		{
			var statItem = new StatItemFS
			{
				Attributes = itemb.Attributes,
				CreationDate = itemb.CreationDate,
				Directories = itemb.Directories,
				Errors = itemb.Errors,
				Files = itemb.Files,
				Id = itemb.Id,
				IsDirectory = true,
				LastModified = itemb.LastModified,
				Links = itemb.Links,
				Name = itemb.Name ?? string.Empty,
				ParentId = itemb.ParentId,
				Size = itemb.Size
			};

			statsd.Add(statItem);
		}

		return statsd;
	}

	/// <summary>
	/// Retrieves all files and directories to generate the returning list item.
	/// </summary>
	public static async Task<Collection<StatItemFS>> GetFSItemsAsync(string id, long? dc, long? dfc) =>
		await Task.Run(() => GetFSItems(id, dc, dfc)).ConfigureAwait(true);

	/// <summary>
	/// Retrieves all files and directories to generate the returning list item.
	/// </summary>
	/// <param name="id">ID of the history item this item belongs to.</param>
	/// <param name="dc">Total disk capacity, in bytes.</param>
	/// <param name="dfc">Total disk free capacity, in bytes.</param>
	/// <returns>Enumeration of <see cref="StatItemFS"/> to represent the folders/directories list.</returns>
	public static Collection<StatItemFS> GetFSItems(string id, long? dc, long? dfc)
	{
		var dFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		var fFile = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));

		var LB = new Collection<FolderStats>();
		if (File.Exists(dFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(dFile, Encoding.UTF8);
			foreach (string l in list)
			{
				var item = new FolderStats();
				item.FromString(l);
				LB.Add(item);
			}
		}

		var LF = new Collection<FileStats>();
		if (File.Exists(fFile))
		{
			var list = new CobStringList();
			list.LoadFromFile(fFile, Encoding.UTF8);
			foreach (string l in list)
			{
				var fItem = new FileStats();
				fItem.FromString(l);
				LF.Add(fItem);
			}
		}

		var total = dc ?? 0;
		var freeT = dfc ?? 0;

		var items = new Collection<StatItemFS>();
		// Folders are added first and files after them, unsorted, so callers see all directories
		// before any file.
		foreach (var itemb in LB)
		{
			var statItem = new StatItemFS
			{
				Attributes = itemb.Attributes,
				CreationDate = itemb.CreationDate,
				Directories = itemb.Directories,
				Errors = itemb.Errors,
				Files = itemb.Files,
				Id = itemb.Id,
				IsDirectory = true,
				LastModified = itemb.LastModified,
				Links = itemb.Links,
				Name = itemb.Name ?? string.Empty,
				ParentId = itemb.ParentId,
				Size = itemb.Size,
				TotalDiskPercent = (total == 0) ? double.NaN : (double)itemb.Size / total * 100.0,
				TotalNonFreeDiskPercent = ((total - freeT) == 0) ? double.NaN : (double)itemb.Size / (total - freeT) * 100.0
			};

			items.Add(statItem);
		}

		foreach (FileStats itemb in LF)
		{
			// Files carry no Id, Files, Directories, Errors or Links, and are marked as
			// non-directories.
			var statItem = new StatItemFS
			{
				Attributes = itemb.Attributes,
				CreationDate = itemb.CreationDate,
				IsDirectory = false,
				LastModified = itemb.LastModified,
				Name = itemb.Name ?? string.Empty,
				ParentId = itemb.ParentId,
				Size = itemb.Size,
				TotalDiskPercent = (total == 0) ? double.NaN : (double)itemb.Size / total * 100.0,
				TotalNonFreeDiskPercent = ((total - freeT) == 0) ? double.NaN : (double)itemb.Size / (total - freeT) * 100.0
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
			var f = new CobStringList();
			f.LoadFromFile(localFile, Encoding.UTF8);
			foreach (var item in f)
			{
				if (string.IsNullOrWhiteSpace(item))
					continue;

				var l = new HistoryItem();
				l.FromString(item);
				list.Add(l);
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
		var fData = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories));
		if (File.Exists(fData))
		{
			var LB = new List<FolderStats>();
			var list = new CobStringList();
			list.LoadFromFile(fData, Encoding.UTF8);
			foreach (string s in list)
			{
				if (string.IsNullOrWhiteSpace(s))
					continue;

				var folder = new FolderStats();
				folder.FromString(s);
				LB.Add(folder);
			}

			// Sorted by size, largest first, then by name, so equal sizes keep a stable, readable
			// order.
			var folders = (from items in LB
						  orderby items.Size descending, items.Name ascending
						  select items).ToArray();

			var coll = new Collection<FolderStats>();
			foreach(var f in folders)
				coll.Add(f);

			return coll;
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
		var fData = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles));
		if (File.Exists(fData))
		{
			var LB = new List<FileStats>();
			var list = new CobStringList();
			list.LoadFromFile(fData, Encoding.UTF8);
			foreach (string s in list)
			{
				if (string.IsNullOrWhiteSpace(s))
					continue;

				var file = new FileStats();
				file.FromString(s);
				LB.Add(file);
			}

			var files = (from items in LB
						 orderby items.Size descending, items.Name ascending
						 select items).ToArray();

			var coll = new Collection<FileStats>();
			foreach(var f in files)
				coll.Add(f);

			return coll;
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
		var fData = Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions));
		if (File.Exists(fData))
		{
			var LB = new List<ExtensionStats>();
			var list = new CobStringList();
			list.LoadFromFile(fData, Encoding.UTF8);
			foreach (string s in list)
			{
				if (string.IsNullOrWhiteSpace(s))
					continue;

				var ext = new ExtensionStats();
				ext.FromString(s);
				LB.Add(ext);
			}

			var extensions = (from items in LB
							  orderby items.Size descending, items.Extension ascending
					select items).ToArray();

			var coll = new Collection<ExtensionStats>();
			foreach(var f in extensions)
				coll.Add(f);

			return coll;
		}

		return new Collection<ExtensionStats>();
	}
}
