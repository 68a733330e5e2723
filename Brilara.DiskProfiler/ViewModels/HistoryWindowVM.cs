/*
 * Holds the state behind a history window: it loads saved history items after a startup delay,
 * lets the user sort, delete, clear or pick one, and hands the picked item back through its dialog
 * result. A one-shot timer fires once after Constants.HistoryDelay seconds, disposes itself and
 * runs GetHistory on the UI thread. After that first load, deleting or clearing reloads the list.
 * GetHistory refills HistoryData and empties SelectedItems, and the collection-changed handlers
 * re-evaluate the commands whose availability depends on those counts. Sorting reorders the items
 * already loaded and does not reload them.
 */
namespace Brilara.DiskProfiler.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using AvaloniaEdit.Utils;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

using Brilara.DiskProfiler.Models;

public class HistoryWindowVM : CobViewModel
{
    private readonly Translator polyglot = Translator.Instance;
    private Timer? timer;
    /// <summary>
    /// Starts true so the window shows as busy until the delayed first load finishes.
    /// </summary>
    private bool working = true;
    private bool sortingOrderDescending = true;
    /// <summary>
    /// Must match one of the cases in PopulateLogic; other values fall through to timestamp
    /// ordering.
    /// </summary>
    private string sortingColumn = "HistoryTimeStamp";

    public bool SortingOrderDescending
    {
        get => sortingOrderDescending;
        set
        {
            if (sortingOrderDescending != value)
            {
                sortingOrderDescending = value;
                OnPropertyChanged(nameof(SortingOrderDescending));
            }
        }
    }

    public string SortingColumn
    {
        get => sortingColumn;
        set
        {
            if (value != sortingColumn)
            {
                sortingColumn = value;
                OnPropertyChanged(nameof(SortingColumn));
            }
        }
    }

    /// <summary>
    /// The history window, owner of its message boxes.
    /// </summary>
    public new Avalonia.Controls.Window? Owner { get; set; }

    public ICommand CmdClose { get; }
    public ICommand CmdShow { get; }
    public ICommand CmdDelete { get; }
    public ICommand CmdClear { get; }
    public ICommand CmdOrder { get; }
    public bool Working
    {
        get => working;
        set
        {
            if (working != value)
            {
                working = value;
                this.OnPropertyChanged(nameof(this.Working));
            }
        }
    }

    public ObservableCollection<HistoryItem> HistoryData { get; } = [];
    public ObservableCollection<HistoryItem> SelectedItems { get; } = [];
    public string this[string key]
    {
        get => this.polyglot.GetString(key);
        // The assigned value is ignored; raising the indexer property name makes bindings re-read
        // every translated string.
        set => this.OnPropertyChanged(Constants.MagicIndexerPropertyName);
    }

    public HistoryWindowVM()
    {
        // Stays Cancel unless a confirmed Show sets OK, so closing any other way reports Cancel.
        this.Result.Result = CobDialogResult.Cancel;

        // The period disables repeats, so the callback runs once after the delay.
        this.timer = new Timer(this.Callback, null, new TimeSpan(0, 0, Constants.HistoryDelay), new TimeSpan(-1));

        // These predicates read collection counts, so they only refresh when the handlers below
        // raise CanExecuteChanged.
        this.CmdClear = new CobRelayCommandAsync(this.ClearHistory, _ => this.HistoryData.Count > 0);
        this.CmdDelete = new CobRelayCommandAsync(this.DeleteSelectedAsync, _ => this.SelectedItems.Count > 0);
        this.CmdClose = new CobRelayCommand(this.Close);
        this.CmdShow = new CobRelayCommandAsync(this.ShowSelectedAsync, _ => this.SelectedItems.Count == 1);
        this.CmdOrder = new CobRelayCommandAsync(this.PopulateAsync);

        this.SelectedItems.CollectionChanged += this.OnSelectedItemsChanged;
        this.HistoryData.CollectionChanged += this.OnHistoryItemsChanged;
    }

    private void OnSelectedItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Show needs exactly one selected item and Delete at least one. Raising through the UI
        // dispatcher keeps the bound buttons updated on the UI thread.
        Dispatcher.UIThread.Invoke(() => ((CobRelayCommandAsync)this.CmdShow).RaiseCanExecuteChanged());
        Dispatcher.UIThread.Invoke(() => ((CobRelayCommandAsync)this.CmdDelete).RaiseCanExecuteChanged());
    }

    private void OnHistoryItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Dispatcher.UIThread.Invoke(() => ((CobRelayCommandAsync)this.CmdClear).RaiseCanExecuteChanged());
    }

    /// <summary>
    /// Deletes only after the user confirms. The prompt and button texts come from the translator
    /// by numeric key.
    /// </summary>
    private async Task DeleteSelectedAsync(object? args)
    {
        var res = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox,
                                                                this.Owner,
                                                                Constants.AppName,
                                                                this.polyglot[506],
                                                                this.polyglot[52], this.polyglot[53]).ConfigureAwait(true);

        if (res.Result == CobDialogResult.OK)
        {
            // The IDs are copied out first because the reload in GetHistory clears SelectedItems.
            string[] ids = new string[this.SelectedItems.Count];

            for (int i = 0; i < this.SelectedItems.Count; i++)
            {
                ids[i] = this.SelectedItems[i].HistoryId;
            }
            await HistoryModel.DeleteHistoryItemsAsync(ids).ConfigureAwait(true);

            // The reload also empties the selection, which disables Show and Delete again.
            await this.GetHistory().ConfigureAwait(true);
        }
    }

    private async Task ShowSelectedAsync(object? args)
    {
        // Repeats the can-execute check so a direct Execute call with another selection count does
        // nothing.
        if (this.SelectedItems.Count != 1)
        {
            return;
        }

        var res = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox,
                                                                this.Owner,
                                                                Constants.AppName,
                                                                this.polyglot[508],
                                                                this.polyglot[52], this.polyglot[53]).ConfigureAwait(true);

        if (res.Result == CobDialogResult.OK)
        {
            // Result and Output are filled before the close signal so the owner can read the
            // chosen item when the window closes.
            this.Result.Result = CobDialogResult.OK;
            this.Result.Output.Add(this.SelectedItems[0]);
            this.OnSignalizeClose(EventArgs.Empty);
        }
    }

    private void Close(object? args)
    {
        this.OnSignalizeClose(EventArgs.Empty);
    }

    private async Task ClearHistory(object? args)
    {
        var res = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox,
                                                                    this.Owner,
                                                                   Constants.AppName,
                                                                   this.polyglot[505],
                                                                   this.polyglot[52], this.polyglot[53]).ConfigureAwait(true);

        if (res.Result == CobDialogResult.OK)
        {
            await HistoryModel.ClearHistoryAsync().ConfigureAwait(true);

            await this.GetHistory().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Uses async void to fit the timer callback signature and runs on a thread-pool thread. The
    /// timer is disposed first so it cannot fire again, and the load is marshalled to the UI thread
    /// because it changes bound collections.
    /// </summary>
    private async void Callback(object? args)
    {
        this.timer?.Dispose();
        this.timer = null;

        await Dispatcher.UIThread.InvokeAsync(() => this.GetHistory().ConfigureAwait(true));
    }

    private async Task GetHistory()
    {
        this.Working = true;

        // A null result leaves the list empty after the clear below.
        Collection<HistoryItem>? historyData = await HistoryModel.LoadHistoryListAsync().ConfigureAwait(true);

        // The old list is cleared only after loading finishes, so it stays visible while the load
        // is pending.
        this.HistoryData.Clear();

        if (historyData != null)
        {
            foreach (var item in historyData)
            {
                this.HistoryData.Add(item);
            }
        }
        // Raised in addition to the collection events so bindings to the property itself refresh.
        this.OnPropertyChanged(nameof(this.HistoryData));

        this.SelectedItems.Clear();

        this.Working = false;
    }

    /// <summary>
    /// The argument is the column name passed as the command parameter. Choosing the same column
    /// flips the direction, while a new column keeps the current direction. For example, if the
    /// list is sorted by HistoryTimeStamp descending, choosing Size sorts by Size descending, and
    /// choosing Size again sorts it ascending.
    /// </summary>
    private async Task PopulateAsync(object? arg)
    {
        if (arg is not string column)
        {
            return;
        }

        if (column.Equals(this.SortingColumn, StringComparison.Ordinal))
        {
            this.SortingOrderDescending = !this.SortingOrderDescending;
        }
        else
        {
            this.SortingColumn = column;
        }

        // The bound collection is refilled on the UI thread the command runs on.
        this.PopulateLogic();
    }

    /// <summary>
    /// Runs on the UI thread. It snapshots the items first because the
    /// collection is cleared before the sorted copy is added back.
    /// </summary>
    private void PopulateLogic()
    {
        HistoryItem[] items = [.. this.HistoryData];

        switch (this.SortingColumn)
        {
            case "Name":
                {
                    // Items with equal names are ordered largest Size first in both directions.
                    var sorted = this.SortingOrderDescending ? items.OrderByDescending(x => x.Name).ThenByDescending(x => x.Size) : items.OrderBy(x => x.Name).ThenByDescending(x => x.Size);
                    this.HistoryData.Clear();
                    this.HistoryData.AddRange(sorted);
                }
                break;
            case "HistoryTimeStamp":
                {
                    var sorted = this.SortingOrderDescending ? items.OrderByDescending(x => x.HistoryTimeStamp).ThenByDescending(x => x.Size) : items.OrderBy(x => x.HistoryTimeStamp).ThenByDescending(x => x.Size);
                    this.HistoryData.Clear();
                    this.HistoryData.AddRange(sorted);
                }
                break;
            case "Size":
                {
                    // Items with equal sizes are ordered by Name ascending in both directions.
                    var sorted = this.SortingOrderDescending ? items.OrderByDescending(x => x.Size).ThenBy(x => x.Name) : items.OrderBy(x => x.Size).ThenBy(x => x.Name);
                    this.HistoryData.Clear();
                    this.HistoryData.AddRange(sorted);
                }
                break;
            // For an unknown column the list is ordered like HistoryTimeStamp, but SortingColumn
            // keeps the unknown name, so choosing it again only flips the direction.
            default:
                {
                    var sorted = this.SortingOrderDescending ? items.OrderByDescending(x => x.HistoryTimeStamp).ThenByDescending(x => x.Size) : items.OrderBy(x => x.HistoryTimeStamp).ThenByDescending(x => x.Size);
                    this.HistoryData.Clear();
                    this.HistoryData.AddRange(sorted);
                }
                break;
        }
    }

    /// <summary>
    /// Disposes the timer in case the window closes before the first load fires, and unhooks the
    /// handlers the constructor attached.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        this.timer?.Dispose();
        this.timer = null;

        this.SelectedItems.CollectionChanged -= this.OnSelectedItemsChanged;
        this.HistoryData.CollectionChanged -= this.OnHistoryItemsChanged;

        base.Dispose(disposing);
    }
}
