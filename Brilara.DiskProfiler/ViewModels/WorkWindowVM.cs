using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Avalonia.Controls;
using Brilara.Common.Core;
using Brilara.Common.Core.Elementals;
using Brilara.Common.Core.Lists;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;
using Brilara.DiskProfiler.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// The class that is the view model for the setup window
/// </summary>
public class WorkWindowVM : CobViewModel
{
	// Fields
	private readonly string fileName = Path.Combine(ElementalToolsEx.PathLocalSettings,
		Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture,
			Constants.LatestSettingsFn, Constants.AppName),
			Constants.ExtSettings));
	private readonly Translator translator = Translator.Instance;
	/// <summary>
	/// The properties write straight into this object. Cancel neither saves nor returns it, so
	/// edits reach the program only through AcceptOperation.
	/// </summary>
	private readonly JobSettings jobSettings;

	/// <summary>
	/// Gets the cases for comparing
	/// </summary>
	public Collection<CobListItem> Cases { get; } = [];
	
	/// <summary>
	/// Gets the filters defined
	/// </summary>
	public ObservableCollection<CobListItem> Filters { get; } = [];

	/// <summary>
	/// Gets the filters currently selected
	/// </summary>
	public ObservableCollection<CobListItem> SelectedFilters { get; } = [];

	/// <summary>
	/// Property used to retrieve a tooltip based on index
	/// </summary>
	/// <param name="index">A numeric index for the tooltip</param>
	/// <returns>The tooltip if succeeded, else an empty string</returns>
	public string this[string key] => translator.GetString(key);

	/// <summary>
	/// Determines the folder to analyze
	/// </summary>
	public string? Folder
	{
		get => jobSettings.Folder;
		set
		{
			// There is no equality check, so every assignment raises a change notification.
			jobSettings.Folder = value;
			OnPropertyChanged(nameof(Folder));
		}
	}

	/// <summary>
	/// Determines if subfolders should be analyzed
	/// </summary>
	public bool IncludeSubdirectories
	{
		get => jobSettings.IncludeSubdirectories;
		set
		{
			jobSettings.IncludeSubdirectories = value;
			OnPropertyChanged(nameof(IncludeSubdirectories));
		}
	}

	/// <summary>
	/// Determines if the OS is Windows
	/// </summary>
	public bool IsWindows { get; private set; }

	/// <summary>
	/// Indicates if process priority should be always low
	/// </summary>
	public bool LowPriority
	{
		get => jobSettings.LowPriority;
		set
		{
			jobSettings.LowPriority = value;
			OnPropertyChanged(nameof(LowPriority));
		}
	}

	/// <summary>
	/// Indicates if the File Statistics should be ignored
	/// </summary>
	public bool IgnoreFileStats
	{
		get => jobSettings.IgnoreFileStats;
		set
		{
			jobSettings.IgnoreFileStats = value;
			OnPropertyChanged(nameof(IgnoreFileStats));
		}
	}

	/// <summary>
	/// Indicates if Reparse Points should not be analyzed
	/// </summary>
	public bool IgnoreReparsePoints
	{
		get => jobSettings.IgnoreReparsePoints;
		set
		{
			jobSettings.IgnoreReparsePoints = value;
			OnPropertyChanged(nameof(IgnoreReparsePoints));

			// Only turning the option off raises the event, and the new value is already stored
			// when listeners run.
			if (!value)
			{
				// User has disable Reparse Points ignored, ask if this is what he wants
				OnConfirmReparsePointsIgnoreDisabled?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Indicates if non-File System objects should not be analyzed
	/// </summary>
	public bool IgnoreNonFileSystemObjects
	{
		get => jobSettings.IgnoreNonFSObjects;
		set
		{
			jobSettings.IgnoreNonFSObjects = value;
			OnPropertyChanged(nameof(IgnoreNonFileSystemObjects));
		}
	}

	/// <summary>
	/// Indicates if filters should be loaded to compare
	/// </summary>
	public bool LoadFilters
	{
		get => jobSettings.SaveAndLoadFilters;
		set
		{
			jobSettings.SaveAndLoadFilters = value;
			OnPropertyChanged(nameof(LoadFilters));
		}
	}

	/// <summary>
	/// Returns or configures the case used for comparing
	/// </summary>
	public CobListItem? SelectedCase
	{
		// Matches on the stored CaseSensitivity value. It returns null when the stored value is
		// none of the three listed cases.
		get => Cases.Where(x => x.GenericValue as CaseSensitivity?
			== jobSettings.Case).FirstOrDefault();
		set
		{
			if (value is null)
			{
				// A cleared selection stores the enum's zero value.
				jobSettings.Case = CaseSensitivity.OsDependent;
			}
			else
			{
				jobSettings.Case = value.GenericValue as CaseSensitivity? ?? CaseSensitivity.OsDependent;
			}

			OnPropertyChanged(nameof(SelectedCase));
		}
	}

	/// <summary>
	/// Command, attached to UI, for browsing for folders
	/// </summary>
	public ICommand CmdBrowse { get; }

	/// <summary>
	/// Command, attached to UI, for cancel changes
	/// </summary>
	public ICommand CmdCancel { get; }

	/// <summary>
	/// Command, attached to UI, for apply changes
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Command, attached to UI, for adding a new filter
	/// </summary>
	public ICommand CmdAddFilter { get; }

	/// <summary>
	/// Command, attached to UI, for editing a filter
	/// </summary>
	public ICommand CmdEditFilter { get; }

	/// <summary>
	/// Command, attached to UI, for deleting filters
	/// </summary>
	public ICommand CmdDeleteFilters { get; }

	/// <summary>
	/// Command, attached to UI, for clearing filters
	/// </summary>
	public ICommand CmdClearFilters { get; }

	/// <summary>
	/// Command, attached to UI, for rearranging filters
	/// </summary>
	public ICommand CmdArrangeFilters { get; }

	/// <summary>
	/// Command, attached to UI, for moving a filter up
	/// </summary>
	public ICommand CmdFilterUp { get; }

	/// <summary>
	/// Command, attached to UI, for moving a filter down
	/// </summary>
	public ICommand CmdFilterDown { get; }

	/// <summary>
	/// An event to fire when the saved setting for ignoring Reparse Points
	/// is disabled
	/// </summary>
	public event EventHandler<EventArgs>? OnConfirmReparsePointsIgnoreDisabled;

	/// <summary>
	/// Constructor
	/// </summary>
	public WorkWindowVM()
	{
		// Initializes properties
		IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		// Settings must be loaded before PopulateCases and FiltersForward, which read them.
		jobSettings = LoadJobSettings();
		PopulateCases();

		// Translates filters to a presentation-compatible structure
		FiltersForward();

		// Observes the selected filters
		SelectedFilters.CollectionChanged += EvSelectedFiltersChanged;

		// Populates UI commands
		CmdBrowse = new CobRelayCommand(BrowseAsync);
		CmdCancel = new CobRelayCommand(CancelOperation);
		CmdOK = new CobRelayCommand(AcceptOperation);
		CmdAddFilter = new CobRelayCommand(AddFilterAsync);
		// Edit needs exactly one selected filter, and delete needs at least one.
		CmdEditFilter = new CobRelayCommand(EditFilterAsync, _ => SelectedFilters.Count == 1);
		CmdDeleteFilters = new CobRelayCommand(DeleteFiltersAsync, _ => SelectedFilters.Count > 0);
		CmdClearFilters = new CobRelayCommand(ClearFiltersAsync);
		CmdArrangeFilters = new CobRelayCommand(ArrangeFilters);
		// Up is enabled only for a single selection that is not first, and down only for one that
		// is not last. The move methods rely on this for valid indexes.
		CmdFilterUp = new CobRelayCommand(MoveFilterUp, _ => SelectedFilters.Count == 1 &&
			Filters.IndexOf(SelectedFilters[0]) > 0);
		CmdFilterDown = new CobRelayCommand(MoveFilterDown, _ => SelectedFilters.Count == 1 &&
			Filters.IndexOf(SelectedFilters[0]) < Filters.Count - 1);
	}

	/// <summary>
	/// Even handler executed when the selected filters change
	/// </summary>
	/// <param name="sender">Event sender</param>
	/// <param name="e">Event arguments</param>
	private void EvSelectedFiltersChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		((CobRelayCommand)CmdEditFilter).OnRaiseCanExecuteChanged();
		((CobRelayCommand)CmdDeleteFilters).OnRaiseCanExecuteChanged();
		((CobRelayCommand)CmdFilterUp).OnRaiseCanExecuteChanged();
		((CobRelayCommand)CmdFilterDown).OnRaiseCanExecuteChanged();
		// CanExecute depends on the selection, so every selection change re-raises it for the four
		// selection commands.
		OnPropertyChanged(nameof(SelectedFilters));
	}

	/// <summary>
	/// Moves a filter up the order predence
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private void MoveFilterUp(object? arg)
	{
		if (SelectedFilters.Count != 1)
		{
			return;
		}

		// For example, index 2 is removed and the item is reinserted at 1. The CanExecute guard
		// keeps index above 0.
		int index = Filters.IndexOf(SelectedFilters[0]);
		CobListItem moved = Filters[index];
		Filters.RemoveAt(index);
		Filters.Insert(index - 1, moved);
		// The moved item is added to the selection again after the remove and insert.
		SelectedFilters.Add(moved);
		((CobRelayCommand)CmdFilterUp).OnRaiseCanExecuteChanged();
		((CobRelayCommand)CmdFilterDown).OnRaiseCanExecuteChanged();
	}

	/// <summary>
	/// Moves a filter down the order precedence
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private void MoveFilterDown(object? arg)
	{
		if (SelectedFilters.Count != 1)
		{
			return;
		}

		// The CanExecute guard keeps index below the last position, so index + 1 stays in range.
		int index = Filters.IndexOf(SelectedFilters[0]);
		CobListItem moved = Filters[index];
		Filters.RemoveAt(index);
		Filters.Insert(index + 1, moved);
		SelectedFilters.Add(moved);
		((CobRelayCommand)CmdFilterUp).OnRaiseCanExecuteChanged();
		((CobRelayCommand)CmdFilterDown).OnRaiseCanExecuteChanged();
	}

	/// <summary>
	/// Arranges all the defined filters in order precedence
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private void ArrangeFilters(object? arg)
	{
		if (Filters.Count == 0)
		{
			return;
		}

		// Sorts by Affinity descending, then by FilterKind. Items with equal keys keep their
		// relative order because the sort is stable.
		var filters = Filters.OrderByDescending(x => ((Filter)x.GenericValue!).Affinity)
			.ThenBy(x => ((Filter)x.GenericValue!).FilterKind).ToList();
		Filters.Clear();

		foreach (var filter in filters)
		{
			Filters.Add(filter);
		}
	}

	/// <summary>
	/// Deletes all the filters defined, asking to confirm
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private async void ClearFiltersAsync(object? arg)
	{
		var output = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox,
			(Window)Owner, Constants.AppName, translator[390],
			translator[52], translator[53]).ConfigureAwait(true);

		if (output.Result == CobDialogResult.OK)
		{
			Filters.Clear();
		}
	}

	/// <summary>
	/// Deletes the selected filters, asking to confirm
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private async void DeleteFiltersAsync(object? arg)
	{
		var output = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox,
			(Window)Owner, Constants.AppName, translator[388],
			translator[52], translator[53]).ConfigureAwait(true);

		if (output.Result == CobDialogResult.OK)
		{
			// A snapshot is taken so the removal loop doesn't enumerate a collection that may
			// change while items are removed.
			List<CobListItem> filters = [];

			foreach (var item in SelectedFilters)
			{
				filters.Add(item);
			}

			foreach (var filter in filters)
			{
				Filters.Remove(filter);
			}
		}
	}

	/// <summary>
	/// Edits a current filter
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private async void EditFilterAsync(object? arg)
	{
		if (SelectedFilters.Count != 1)
		{
			return;
		}

		CobListItem? selected = SelectedFilters[0];
		// If the item is no longer in Filters, the index is -1 and the edited filter is appended.
		int index = Filters.IndexOf(selected);
		var filter = (Filter)selected.GenericValue!;

		var output = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgFilterWindow, (Window)Owner,
			filter).ConfigureAwait(true);

		if (output.Result == CobDialogResult.OK)
		{
			var result = (Filter)output.Output[0]!;
			// A new list item replaces the old one, carrying the filter object the dialog
			// returned.
			var item = new CobListItem
			{
				Caption = GetFilterCaption(result),
				Value = (int)result.Affinity,
				GenericValue = result,
			};

			if (index >= 0)
			{
				Filters.RemoveAt(index);
				Filters.Insert(index, item);
			}
			else
			{
				Filters.Add(item);
			}
		}
	}

	/// <summary>
	/// Adds a new filter
	/// </summary>
	/// <param name="args">An object to differentiate between calls</param>
	private async void AddFilterAsync(object? args)
	{
		// An array holding a single null asks the dialog for a new, empty filter.
		var output = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgFilterWindow, (Window)Owner,
			new object?[1]).ConfigureAwait(true);

		if (output.Result == CobDialogResult.OK)
		{
			var result = (Filter)output.Output[0]!;
			var item = new CobListItem
			{
				Caption = GetFilterCaption(result),
				GenericValue = result,
				Value = (int)result.Affinity,
			};

			Filters.Add(item);
		}
	}

	/// <summary>
	/// Creates the caption of a filter for the presentation
	/// </summary>
	/// <param name="filter">The filter to convert</param>
	/// <returns>A string with the desired presentation</returns>
	private string GetFilterCaption(Filter filter) => string.Format(CultureInfo.InvariantCulture,
		Constants.FilterCaption, GetFilterType(filter), GetFilterArgument(filter));

	/// <summary>
	/// Closes the window accepting all the new settings applied
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private void AcceptOperation(object? arg)
	{
		// Translate the filters for the rest of the program
		FiltersBackward();

		// FiltersBackward runs first so both the returned clone and the saved file contain the
		// edited filter list.
		Result.Result = CobDialogResult.OK;
		// A clone is returned so the caller's copy is separate from the object this view model
		// keeps.
		Result.Output.Add(jobSettings.Clone());
		SaveJobSettings();
		OnSignalizeClose(EventArgs.Empty);
	}

	/// <summary>
	/// Closes the window discarding the changes made
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private void CancelOperation(object? arg)
	{
		Result.Result = CobDialogResult.Cancel;
		OnSignalizeClose(EventArgs.Empty);
	}

	/// <summary>
	/// Opens a browser to find folders
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private async void BrowseAsync(object? arg)
	{
		var folders = await BrilaraDialogManager.SelectFolderDialogAsync((Window)Owner,
			translator[325]).ConfigureAwait(true);

		// An empty array means the user picked no folder, and the current folder is kept.
		if (folders.Length > 0)
		{
			Folder = folders[0];
		}
	}

	/// <summary>
	/// Brings the filters to a work structure for display and easy manage
	/// </summary>
	private void FiltersForward()
	{
		Filters.Clear();

		foreach (var filter in jobSettings.Filters)
		{
			var item = new CobListItem
			{
				Caption = GetFilterCaption(filter),
				GenericValue = filter,
				Value = (int)filter.Affinity,
			};

			Filters.Add(item);
		}
	}

	/// <summary>
	/// Brings the filters modified back to the original state for saving
	/// </summary>
	private void FiltersBackward()
	{
		// Delete previous filters
		jobSettings.Filters.Clear();

		foreach (CobListItem item in Filters)
		{
			// A list item without a Filter becomes a default Filter, so the filter count is kept.
			jobSettings.Filters.Add(item.GenericValue as Filter ?? new Filter());
		}
	}

	/// <summary>
	/// Gets the affinity of a filter
	/// </summary>
	/// <param name="f">The filter to convert its affinity to text</param>
	/// <returns>A text with the corresponding affinity</returns>
	private string GetFilterAffinity(Filter filter) => filter.Affinity == FilterAffinity.Exclude
		? translator[377]
		: translator[378];

	/// <summary>
	/// Gets the type of a filter
	/// </summary>
	/// <param name="f">The filter to convert its type to text</param>
	/// <returns>A text with the corresponding type</returns>
	private string GetFilterType(Filter filter) => filter.FilterKind switch
	{
		FilterType.Mask=> translator[355],
		FilterType.RegularExpression=> translator[356],
		FilterType.SizeLargerThan=> translator[379],
		FilterType.ModifyDateNewerThan=> translator[380],
		FilterType.ModifyDateOlderThan=> translator[381],
		FilterType.SizeEqualTo=> translator[382],
		FilterType.SizeSmallerThan=> translator[383],
		FilterType.CreateDateEqualTo=> translator[384],
		FilterType.CreateDateNewerThan=> translator[385],
		FilterType.CreateDateOlderThan=> translator[386],
		FilterType.ModifyDateEqualTo=> translator[387],
		FilterType.WholeDirectory=> translator[577],

		_=> string.Empty,
	};

	/// <summary>
	/// Gets the descripción of the argument of a filter
	/// </summary>
	/// <param name="filter">The filter to convert its argument to text</param>
	/// <returns>A text with the corresponding argument</returns>
	private string GetFilterArgument(Filter filter) => filter switch
	{
		_ when filter.IsSizeFilter()=> (filter.Size ?? 0).SizeToHuman(CultureInfo.CurrentCulture),
		// The special dates are shown by the names the filter dialog gives them.
		_ when filter.IsTimeStampFilter() && filter.TimeStamp < Constants.LastYear.AddDays(1)=> translator[367 + (filter.TimeStamp!.Value - Constants.Today).Days],
		_ when filter.IsTimeStampFilter()=> (filter.TimeStamp ?? DateTime.Today).ToShortDateString(),

		_=> filter.Mask ?? string.Empty,
	};

	/// <summary>
	/// Populates the Cases available
	/// </summary>
	private void PopulateCases()
	{
		Cases.Clear();

		CobListItem item = new() { Caption = translator[374],
			GenericValue = CaseSensitivity.CaseSensitive };
		Cases.Add(item);

		item = new() { Caption = translator[375],
			GenericValue = CaseSensitivity.CaseInsensitive };
		Cases.Add(item);

		item = new() { Caption = translator[376],
			GenericValue = CaseSensitivity.OsDependent };
		Cases.Add(item);
	}

	/// <summary>
	/// Loads the Latest Job settings
	/// </summary>
	/// <returns>A <see cref="JobSettings"/> object with the data</returns>
	private JobSettings LoadJobSettings()
	{
		// A null result, such as when no file exists, falls back to default settings.
		var settings = JobSettings.LoadFromFile(fileName);

		return settings ?? new JobSettings();
	}

	/// <summary>
	/// Saves the Latest Job settings
	/// </summary>
	private void SaveJobSettings() => jobSettings.SaveToFile(fileName);

	/// <summary>
	/// Releases the unmanaged resources used by the object and optionally releases
	/// the managed resources
	/// </summary>
	/// <param name="disposing">true to release both managed and unmanaged resources;
	/// false to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (disposing)
		{
			// Unsubscribes the handler attached in the constructor.
			SelectedFilters.CollectionChanged -= EvSelectedFiltersChanged;
		}
	}
}
