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
	public string Title => translator["UpdateTitle"];
	public ICommand CmdClose { get; }
	public ICommand CmdWebsite { get; }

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

	public bool FlagError => !Working && update is { Result: false };
	public bool FlagNoNewVersion => !Working && update is { Result: true, NewVersionFound: false };
	public bool FlagNewVersion => !Working && update is { Result: true, NewVersionFound: true };
	public string ErrorMessage => translator.FormatString("UpdateFailedS", update?.ErrorMessage ?? string.Empty);
	public string NewVersion => translator.FormatString("NewVersionS", update?.Version ?? string.Empty);
	public string VersionDate => translator.FormatString("ReleasedOnS", update?.TimeStamp?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty);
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
