using System.Globalization;
using System.Windows.Input;
using Brilara.Encryptor.Classes;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Checks for a newer version and shows the outcome: checking, a newer version with its date and
/// details, up to date, or the error.
/// </summary>
public class UpdateWindowVM : DialogVM
{
	private bool working = true;
	private UpdateResult? update;

	/// <summary>
	/// Creates the window; manual tells whether the user asked for the check
	/// </summary>
	public UpdateWindowVM(bool manual)
	{
		Manual = manual;
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK), _ => !Working);
		CmdWebsite = new CobRelayCommandAsync(async _ =>
		{
			if (Avalonia.Controls.TopLevel.GetTopLevel(Owner as Avalonia.Visual) is { } top)
				await top.Launcher.LaunchUriAsync(new Uri(AboutWindowVM.WebSite)).ConfigureAwait(true);
		}, _ => FlagNewVersion);
	}

	/// <summary>True when the user asked for the check.</summary>
	public bool Manual { get; }

	/// <summary>
	/// Gets the title of the window
	/// </summary>
	public string Title => translator["UpdateTitle"];

	/// <summary>
	/// Closes the window once the check is over
	/// </summary>
	public ICommand CmdClose { get; }

	/// <summary>
	/// Opens the program's web site when a newer version was found
	/// </summary>
	public ICommand CmdWebsite { get; }

	/// <summary>
	/// Gets whether the check is running
	/// </summary>
	public bool Working
	{
		get => working;
		private set
		{
			working = value;
			OnPropertyChanged();
			OnPropertyChanged(nameof(FlagError));
			OnPropertyChanged(nameof(FlagNoNewVersion));
			OnPropertyChanged(nameof(FlagNewVersion));
			((CobRelayCommand)CmdClose).OnRaiseCanExecuteChanged();
			((CobRelayCommandAsync)CmdWebsite).OnRaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// Gets whether the check failed
	/// </summary>
	public bool FlagError => !Working && update is { Result: false };

	/// <summary>
	/// Gets whether the program is up to date
	/// </summary>
	public bool FlagNoNewVersion => !Working && update is { Result: true, NewVersionFound: false };

	/// <summary>
	/// Gets whether a newer version was found
	/// </summary>
	public bool FlagNewVersion => !Working && update is { Result: true, NewVersionFound: true };

	/// <summary>
	/// Gets the message of a failed check
	/// </summary>
	public string ErrorMessage => translator.FormatString("UpdateFailedS", update?.ErrorMessage ?? string.Empty);

	/// <summary>
	/// Gets the text that names the newer version
	/// </summary>
	public string NewVersion => translator.FormatString("NewVersionS", update?.Version ?? string.Empty);

	/// <summary>
	/// Gets the text that gives the release date of the newer version
	/// </summary>
	public string VersionDate => translator.FormatString("ReleasedOnS", update?.TimeStamp?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty);

	/// <summary>
	/// Gets what the newer version brings
	/// </summary>
	public string VersionDetails => update?.VersionDetails ?? string.Empty;

	/// <summary>Runs the check; the window starts it once it is shown.</summary>
	public async Task CheckAsync()
	{
		Working = true;
		update = await new UpdateChecker().CheckForUpdates().ConfigureAwait(true);
		OnPropertyChanged(nameof(ErrorMessage));
		OnPropertyChanged(nameof(NewVersion));
		OnPropertyChanged(nameof(VersionDate));
		OnPropertyChanged(nameof(VersionDetails));
		Working = false;
	}
}
