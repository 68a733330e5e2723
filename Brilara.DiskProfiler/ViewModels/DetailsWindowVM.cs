/*
 * Shows the direct children of one folder taken from a flat list of scanned items, and lets the
 * user step into subfolders and back to the parent. The constructor builds the grid columns once
 * and then fills the observable collection behind the grid. Each navigation sets CurrentItem first
 * and then calls Populate, which clears and refills that same collection. Children are found by
 * matching ParentId to the current Id, and the parent by matching Id to the current ParentId. The
 * sort column and direction are kept in two fields that Populate reads.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;
using Brilara.Common.Core;
using AvaloniaEdit.Utils;
using Brilara.DiskProfiler.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// Implements the ViewModel for the Details window
/// Created on 29/12/2010
/// </summary>
public class DetailsWindowVM : CobViewModel
{
	/// <summary>
	/// The getter returns the translated text for a key. The setter ignores the value and only
	/// raises a change notice under the shared indexer name, so bindings that use the indexer read
	/// their strings again.
	/// </summary>
	public string this[string key]
	{
		get
		{
			return translator.GetString(key);
		}

		set
		{
			OnPropertyChanged(Constants.MagicIndexerPropertyName);
		}
	}

	private readonly Translator translator = Translator.Instance;
	/// <summary>
	/// Recomputed only through the CurrentItem setter.
	/// </summary>
	private bool parentFound = false;
	/// <summary>
	/// Starts as Size, descending, which Populate uses until SortingChanged is first called.
	/// </summary>
	private string sortingColumn = "Size";
	private bool sortingOrderDescending = true;
	/// <summary>
	/// This collection is handed once to the grid source, so Populate clears and refills it instead
	/// of replacing it, and the grid keeps its reference.
	/// </summary>
	private readonly ObservableCollection<StatItemFS> fsData = [];
	private StatItemFS currentItem;
	/// <summary>
	/// Searched again on every Populate and BackToParent call, so lookups cost one pass over all
	/// scanned items.
	/// </summary>
	private readonly IEnumerable<StatItemFS> fsItems;

	/// <summary>
	/// Built in constructor, requires the files found in the given folder
	/// </summary>
	public DetailsWindowVM(StatItemFS item, IEnumerable<StatItemFS> fsItems)
	{
		// Only the starting item is checked for null; fsItems is used as given.
		if (item == null)
			throw new ArgumentNullException(nameof(item));

		currentItem = item;
		this.fsItems = fsItems;

		#region Commands
		CmdBackToParent = new CobRelayCommand(BackToParent);
		CmdClose = new CobRelayCommand(Close);
		#endregion

		CreateColumns();
		Populate();
	}


	/// <summary>
	/// Detects if Back button must be enabled
	/// </summary>
	public bool ParentFound
    {
        get { return parentFound; }
        set
        {
			if (value != parentFound)
			{
				parentFound = value;
                OnPropertyChanged(nameof(ParentFound));
			}
        }
    }
    /// <summary>
    /// Gets or sets the data being shown
    /// </summary>
    public FlatTreeDataGridSource<StatItemFS> FSData	{ get; private set; }

    /// <summary>
    /// Gets or sets the currently selected item
    /// </summary>
    public StatItemFS CurrentItem
    {
        get { return currentItem; }
        private set
        {
			if (value != currentItem)
			{
				currentItem = value;
                // A null ParentId marks a top-level item, which turns ParentFound off and the Back
                // button with it.
                ParentFound = currentItem.ParentId != null;
                OnPropertyChanged(nameof(CurrentItem));
			}
        }
    }
    
    /// <summary>
    /// Gets the command to go to the parent folder
    /// </summary>
    public ICommand CmdBackToParent { get; }
    /// <summary>
    /// Gets the command to close the window
    /// </summary>
    public ICommand CmdClose { get; }

	TemplateColumn<StatItemFS> _nameTemplateCol;
	TextColumn<StatItemFS, long> _colSize;
	TextColumn<StatItemFS, string> _colHumanSize;
	TextColumn<StatItemFS, long> _colDirectories;
    TextColumn<StatItemFS, long> _colFiles;
	TextColumn<StatItemFS, long> _colLinks;
	TextColumn<StatItemFS, long> _colErrors;
	TextColumn<StatItemFS, DateTime?> _colCreationDate;
	TextColumn<StatItemFS, DateTime?> _colLastModified;
	TextColumn<StatItemFS, string> _colAttributes;
	TextColumn<StatItemFS, string> _colDiskPercent;

    private void CreateColumns()
    {
        // Null names go last when ascending and first when descending, and equal names, both null
        // included, compare as 0. For example, ascending with a null name and "x" returns 1, so
        // the null moves after "x".
        this._nameTemplateCol = new TemplateColumn<StatItemFS>(translator[(int)Strings.STR_NAME], Constants.TreeTemplateName,
			null, new GridLength(400), new TemplateColumnOptions<StatItemFS>
            {
                CanUserSortColumn = true,
                CompareAscending = (a, b) => a?.Name == b?.Name ? 0 : (a?.Name == null ? 1 : (b?.Name == null ? -1 : StringComparer.CurrentCultureIgnoreCase.Compare(a.Name, b.Name))),
                CompareDescending = (a, b) => a?.Name == b?.Name ? 0 : (a?.Name == null ? -1 : (b?.Name == null ? 1 : -StringComparer.CurrentCultureIgnoreCase.Compare(a.Name, b.Name))),
            });
        this._colSize = new TextColumn<StatItemFS, long>(translator[(int)Strings.STR_SIZE], x => x.Size);
        // The readable size column sorts by the raw byte count rather than by its formatted text,
        // and a null row goes last in both directions.
        this._colHumanSize = new TextColumn<StatItemFS, string>(translator[(int)Strings.STR_SIZE_FMT], x => CobTools.SizeToHuman(x.Size, System.Globalization.CultureInfo.CurrentCulture), null, new TextColumnOptions<StatItemFS>
        {
	        CompareAscending = (a, b) => a == b ? 0 : (a == null ? 1 : (b == null ? -1 : a.Size.CompareTo(b.Size))),
	        CompareDescending = (a, b) => a == b ? 0 : (a == null ? 1 : (b == null ? -1 : b.Size.CompareTo(a.Size))),
        });
        this._colDirectories = new TextColumn<StatItemFS, long>(translator[(int)Strings.STR_DIRECTORIES], x => x.Directories);
        this._colFiles = new TextColumn<StatItemFS, long>(translator[(int)Strings.STR_FILES], x => x.Files);
        this._colLinks = new TextColumn<StatItemFS, long>(translator[(int)Strings.STR_LINKS], x => x.Links);
        this._colErrors = new TextColumn<StatItemFS, long>(translator[(int)Strings.STR_ERRORS], x => x.Errors);
        this._colCreationDate = new TextColumn<StatItemFS, DateTime?>(translator[(int)Strings.STR_CREATION_DATE], x => x.CreationDate);
		this._colLastModified = new TextColumn<StatItemFS, DateTime?>(translator[(int)Strings.STR_LAST_MODIFIED], x => x.LastModified);
        this._colAttributes = new TextColumn<StatItemFS, string>(translator[(int)Strings.STR_ATTRIBUTES], x => UICommon.AttributeToTextShort(x.Attributes));
        this._colDiskPercent = new TextColumn<StatItemFS, string>(translator[(int)Strings.STR_DISKPERCENTAGE], x => UICommon.FormatDouble(x.TotalDiskPercent));

        // The grid shows the columns in this list order, not in the order they were created above.
        FSData = new FlatTreeDataGridSource<StatItemFS>(fsData)
        {
            Columns =
            {
	            _nameTemplateCol,
	            _colSize,_colHumanSize, _colAttributes,
	            _colCreationDate, _colLastModified, _colDiskPercent, _colDirectories, _colFiles, _colLinks, _colErrors
            },
        };
        OnPropertyChanged(nameof(FSData));
    }

    private void Close(object args)
    {
        // Raises the close signal; closing the window is left to whoever listens for it.
        OnSignalizeClose(EventArgs.Empty);
    }
    private void BackToParent(object args)
    {
        // If no item has the current ParentId as its Id, nothing changes and the current listing
        // stays.
        StatItemFS parent = fsItems.Where(x => x.Id == CurrentItem.ParentId).FirstOrDefault();
        if (parent != null)
        {
            CurrentItem = parent;
            Populate();
        }
    }
    private void Populate()
    {
        fsData.Clear();
        // Lazy, so the filter and sort run only when AddRange enumerates the result.
        IEnumerable<StatItemFS> items = fsItems.Where(x => x.ParentId == CurrentItem.Id);
        IOrderedEnumerable<StatItemFS> orderedItems;
        switch (sortingColumn)
        {
            case "Name":
				// Every named case first orders by IsDirectory descending, which puts folders
				// before files, and only then applies the chosen key in the chosen direction. For
				// example, Name ascending with folders "b" and "a" and a file "c" gives a, b, c.
				orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Name) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Name);
				break;
            case "Size":
            // The formatted-size column sorts by the same byte count as the raw size column.
            case "SizeStr":
				orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Size) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Size);
				break;
            case "Attributes":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Attributes) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Attributes);
				break;
            case "CreationDate":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.CreationDate) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.CreationDate);
				break;
			case "LastModified":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.LastModified) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.LastModified);
				break;
			case "Directories":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Directories) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Directories);
				break;
			case "Files":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Files) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Files);
				break;
			case "Links":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Links) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Links);
				break;
			case "Errors":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Errors) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Errors);
				break;
			case "TotalDiskPercent":
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.TotalDiskPercent) : items.OrderByDescending(x => x.IsDirectory).ThenBy(x => x.TotalDiskPercent);
				break;
			default:
                // An unknown column name sorts by size alone, without grouping folders first.
                orderedItems = (sortingOrderDescending) ? items.OrderByDescending(x => x.Size) : items.OrderBy(x => x.Size);
				break;
        }
        fsData.AddRange(orderedItems);
    }
    /// <summary>
    /// Opens the indicated folder or file
    /// </summary>
    public void SelectNewFolder(StatItemFS item)
    {
        // A null selection is ignored, and so is a file (see below), so only folders change the
        // listing.
        if (item== null)
            return;
        if (item.IsDirectory)
        {
            CurrentItem= item;
            Populate();
        }
    }
    /// <summary>
    /// Changes the sorting of the file list
    /// </summary>
    public void SortingChanged(string sortingColumn)
    {
        // The direction flips on every call, even when the column changes. For example, from the
        // starting Size descending, choosing Name gives Name ascending, and choosing Name again
        // gives Name descending.
        this.sortingOrderDescending = !sortingOrderDescending;
        this.sortingColumn = sortingColumn;
        Populate();
    }
}
