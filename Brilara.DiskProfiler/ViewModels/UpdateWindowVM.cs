using Avalonia.Controls;
using Avalonia.Threading;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// A class that allows to check for updates
/// </summary>
public class UpdateWindowVM : CobViewModel
{
	// Fields
	private readonly Translator polyglot = Translator.Instance;

	/// <summary>
	/// Starts true so Close stays disabled and no result panel shows until a check has finished.
	/// </summary>
	private bool working = true;
	/// <summary>
	/// Gates all four Flag panels; it stays false during the one-second start delay, so the window
	/// shows nothing until the check really begins.
	/// </summary>
	private bool realWorkStarted = false;
	private bool isError = false;
	private bool newVersionFound = false;
	private string newVersion = string.Empty;
	private string versionDate = string.Empty;
	private string releaseNotes = string.Empty;
	private string errorMessage = string.Empty;
	private Timer? timer;

	/// <summary>
	/// Determines if the times allowed to check for updates as passed
	/// </summary>
	private bool RealWorkStarted
	{
		get => realWorkStarted;
		// The Flag properties and both commands are computed from this value, so each change must
		// re-raise all of them.
		set
		{
			if (value != realWorkStarted)
			{
				realWorkStarted = value;
				OnPropertyChanged(nameof(RealWorkStarted));
				OnPropertyChanged(nameof(FlagShowHeader));
				OnPropertyChanged(nameof(FlagError));
				OnPropertyChanged(nameof(FlagNoNewVersion));
				OnPropertyChanged(nameof(FlagNewVersion));
				((CobRelayCommand)CmdClose).OnRaiseCanExecuteChanged();
				((CobRelayCommandAsync)CmdWebsite).OnRaiseCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Property to retrieve strings in the language of the UI
	/// </summary>
	/// <param name="key">A numeric key to locate the desired string</param>
	/// <returns>The string if found, otherwise an empty string</returns>
	public string this[string key]
	{
		get => polyglot[key];
		private set => OnPropertyChanged(Constants.MagicIndexerPropertyName);
	}

	/// <summary>
	/// Determines if the backend is running or not
	/// </summary>
	public bool Working
	{
		// Every Flag property and CanExecute reads this value, so any change re-raises them.
		get => working;
		set
		{
			if (working != value)
			{
				working = value;
				OnPropertyChanged(nameof(Working));
				OnPropertyChanged(nameof(FlagShowHeader));
				OnPropertyChanged(nameof(FlagError));
				OnPropertyChanged(nameof(FlagNoNewVersion));
				OnPropertyChanged(nameof(FlagNewVersion));
				((CobRelayCommand)CmdClose).OnRaiseCanExecuteChanged();
				((CobRelayCommandAsync)CmdWebsite).OnRaiseCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Determines if an error is compromising the update check
	/// </summary>
	public bool IsError
	{
		get => isError;
		set
		{
			if (value != isError)
			{
				isError = value;
				OnPropertyChanged(nameof(IsError));
				OnPropertyChanged(nameof(FlagError));
				OnPropertyChanged(nameof(FlagNoNewVersion));
				OnPropertyChanged(nameof(FlagNewVersion));
				((CobRelayCommand)CmdClose).OnRaiseCanExecuteChanged();
				((CobRelayCommandAsync)CmdWebsite).OnRaiseCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Determines if a new version has been found
	/// </summary>
	public bool NewVersionFound
	{
		get => newVersionFound;
		set
		{
			if (newVersionFound != value)
			{
				newVersionFound = value;
				OnPropertyChanged(nameof(NewVersionFound));
				OnPropertyChanged(nameof(FlagNoNewVersion));
				OnPropertyChanged(nameof(FlagNewVersion));
				((CobRelayCommand)CmdClose).OnRaiseCanExecuteChanged();
				((CobRelayCommandAsync)CmdWebsite).OnRaiseCanExecuteChanged();
			}
		}
	}

	/// <summary>
	/// Determines the new version found
	/// </summary>
	public string NewVersion
	{
		get => newVersion;
		set
		{
			if (newVersion != value)
			{
				newVersion = value;
				OnPropertyChanged(nameof(NewVersion));
			}
		}
	}

	/// <summary>
	/// Determines the date of version checked
	/// </summary>
	public string VersionDate
	{
		get => versionDate;
		set
		{
			if (versionDate != value)
			{
				versionDate = value;
				OnPropertyChanged(nameof(VersionDate));
			}
		}
	}

	/// <summary>
	/// Determines the release notes of the version
	/// </summary>
	public string ReleaseNotes
	{
		get => releaseNotes;
		set
		{
			if (value != releaseNotes)
			{
				releaseNotes = value;
				OnPropertyChanged(nameof(ReleaseNotes));
			}
		}
	}

	/// <summary>
	/// Determines the error message shown in case of failure
	/// </summary>
	public string ErrorMessage
	{
		get => errorMessage;
		set
		{
			if (value != errorMessage)
			{
				errorMessage = value;
				OnPropertyChanged(nameof(ErrorMessage));
			}
		}
	}

	/// <summary>
	/// Determines if upper banner must be shown
	/// </summary>
	public bool FlagShowHeader => RealWorkStarted && Working;

	/// <summary>
	/// Determines if panel to show error must be shown
	/// </summary>
	public bool FlagError => RealWorkStarted && IsError && !Working;

	/// <summary>
	/// Determines if panel to show no new version must be shown
	/// </summary>
	public bool FlagNoNewVersion
		=> RealWorkStarted && !Working && !IsError && !NewVersionFound;

	/// <summary>
	/// Determines if panel to show new version must be shown
	/// </summary>
	public bool FlagNewVersion
		=> RealWorkStarted && !Working && !IsError && NewVersionFound;

	/// <summary>
	/// Command, bound to the corresponding button, for visiting the website
	/// </summary>
	public ICommand CmdWebsite { get; }

	/// <summary>
	/// Command, bound to the corresponding button, for closing the window
	/// </summary>
	public ICommand CmdClose { get; }

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="update">The result of the check for updates</param>
	public UpdateWindowVM(UpdateResult? update)
	{
		// Binds commands with methods
		CmdWebsite = new CobRelayCommandAsync(VisitWebsiteAsync, (_) => FlagNewVersion);
		// Close is enabled only while no check is running.
		CmdClose = new CobRelayCommand(CloseNow, (_) => !Working);

		// A result with a value means the check already ran elsewhere and only needs showing. A
		// null argument or a null Result starts a fresh check in this window instead.
		if (update is not null && update.Result.HasValue)
		{
			// User has requested this check and has an update to show
			Working = false;
			RealWorkStarted = true;
			NewVersionFound = update.Result.Value;
			IsError = false;
			// Here the version and date are wrapped in localized format strings. CheckUpdatesAsync
			// assigns them raw.
			NewVersion = polyglot.FormatString(467, update.CurrentVersion ?? string.Empty);
			VersionDate = polyglot.FormatString(468,
				(update.TimeStamp ?? DateTime.Now).Date.ToString(CultureInfo.CurrentCulture));
			ReleaseNotes = update.Description ?? string.Empty;
		}
		else
		{
			// Start working
			Working = true;
			NewVersionFound = false;
			IsError = false;

			// Introduce a delay to allow the UI to show
			timer = new Timer(TimerCallbackAsync, null, TimeSpan.FromSeconds(Constants.AutoCheckUpdatesDelayManualSec), Timeout.InfiniteTimeSpan);
		}
	}

	/// <summary>
	/// Method called when the Timer expires
	/// </summary>
	/// <param name="arg">An object to differentiate between calls</param>
	private async void TimerCallbackAsync(object? arg)
	{
		// Destroy the timer
		timer?.Dispose();
		// The callback runs on a thread-pool thread. The timer is disposed first so it fires only
		// once. The work is then moved to the UI thread because the properties raise change
		// notifications bound to the view.
		timer = null;

		// Check for updates
		await Dispatcher.UIThread
			.InvokeAsync(() => CheckUpdatesAsync().ConfigureAwait(true));
	}

	/// <summary>
	/// Method that allows to check for updates
	/// </summary>
	private async Task CheckUpdatesAsync()
	{
		// Start to check for updates
		RealWorkStarted = true;
		// Resets every state flag so a repeated check starts from a clean state.
		Working = true;
		NewVersionFound = false;
		IsError = false;
		UpdateResult? update = await UpdateChecker.CheckForUpdatesAsync()
			.ConfigureAwait(true);

		// A null result is treated as a cancelled check.
		if (update is null)
		{
			// Process has ended with cancellation
			Working = false;
			NewVersionFound = false;
			IsError = true;
			ErrorMessage = polyglot[457];
			return;
		}

		// A result whose Result is null means the check failed; its Error text goes into the
		// message.
		if (update.Result == null)
		{
			// Process has ended with an error
			Working = false;
			NewVersionFound = false;
			IsError = true;
			ErrorMessage = polyglot.FormatString(458,
				update.Error ?? string.Empty);
			return;
		}

		// Process has ended successfully
		// Save last time the update was checked
		UpdateChecker.SaveLastAutoCheck();

		// Only successful checks reach this point, so the last-check time is saved for both the
		// no-update and the new-version outcome.
		if (update.Result == false)
		{
			// Process has ended because no new version was found
			Working = false;
			NewVersionFound = false;
			IsError = false;
			return;
		}

		// Process has ended because a new version was found
		Working = false;
		NewVersionFound = true;
		IsError = false;
		// A missing version or time stamp falls back to an empty string or today.
		NewVersion = update.CurrentVersion ?? string.Empty;
		VersionDate = (update.TimeStamp ?? DateTime.Now).Date
			.ToString(CultureInfo.CurrentCulture);
		ReleaseNotes = update.Description ?? string.Empty;
	}

	/// <summary>
	/// Method invoked when the Close button is clicked
	/// </summary>
	/// <param name="args">Event arguments</param>
	private void CloseNow(object args) => OnSignalizeClose(EventArgs.Empty);

	/// <summary>
	/// Method invoked when the Website button is clicked
	/// </summary>
	/// <param name="args">Event arguments</param>
	/// <returns>A <see cref="Task"/> object</returns>
	private async Task VisitWebsiteAsync(object args)
	{
		// If the owner window has no TopLevel or Launcher, nothing is launched and the window just
		// closes.
		if (TopLevel.GetTopLevel((Window)Owner)is TopLevel top && top.Launcher is not null)
		{
			// We can launch the Uri, try it
			if(!await top.Launcher.LaunchUriAsync(new Uri("https://www.softhouse.example/diskprofiler.html"))
				.ConfigureAwait(true))
			{
				// Launch not possible, show info message
				await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgMessageBox, (Window)Owner,
					Constants.AppName,
					polyglot.FormatString(473,
						"https://www.softhouse.example/diskprofiler.html"),
					polyglot[50]).ConfigureAwait(true);
			}
		}

		// The window closes whether the launch succeeded, failed with a message, or was skipped.
		OnSignalizeClose(EventArgs.Empty);
	}

	/// <summary>
	/// Releases the unmanaged resources used by the object and optionally releases
	/// the managed resources
	/// </summary>
	/// <param name="disposing">true to release both managed and unmanaged resources;
	/// false to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing)
	{
		// Disposing here stops the pending callback when the window closes within the first
		// second.
		timer?.Dispose();
		timer = null;
		base.Dispose(disposing);
	}
}
