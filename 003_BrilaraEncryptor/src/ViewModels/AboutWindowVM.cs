using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>The program's name, version and copyright, with its links.</summary>
public class AboutWindowVM : DialogVM
{
	public const string WebSite = "https://www.vendor.example/product.html";

	public AboutWindowVM()
	{
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
		CmdWeb = new CobRelayCommandAsync(async _ =>
		{
			if (Avalonia.Controls.TopLevel.GetTopLevel(Owner as Avalonia.Visual) is { } topLevel)
				await topLevel.Launcher.LaunchUriAsync(new Uri(WebSite)).ConfigureAwait(true);
		});
	}

	public string Title => translator.FormatString("AboutS", AssemblyCore.ApplicationName);
	public string AppName => AssemblyCore.ApplicationName;
	public string Version => translator.FormatString("VersionS", AssemblyCore.ApplicationVersion);
	public string Copyright => translator.FormatString("CopyrightS", "2025", "Jane Roe, ZalraVel");
	public string Site => WebSite;
	public ICommand CmdClose { get; }
	public ICommand CmdWeb { get; }
}
