using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>The program's name, version and copyright, with its links.</summary>
public class AboutWindowVM : DialogVM
{
	public const string WebSite = "https://www.vendor.example/product.html";

	/// <summary>
	/// Creates the about box with its commands
	/// </summary>
	public AboutWindowVM()
	{
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
		CmdWeb = new CobRelayCommandAsync(async _ =>
		{
			if (Avalonia.Controls.TopLevel.GetTopLevel(Owner as Avalonia.Visual) is { } topLevel)
				await topLevel.Launcher.LaunchUriAsync(new Uri(WebSite)).ConfigureAwait(true);
		});
	}

	/// <summary>
	/// Gets the title of the about box
	/// </summary>
	public string Title => translator.FormatString("AboutS", AssemblyCore.ApplicationName);

	/// <summary>
	/// Gets the name of the program
	/// </summary>
	public string AppName => AssemblyCore.ApplicationName;

	/// <summary>
	/// Gets the version of the program
	/// </summary>
	public string Version => translator.FormatString("VersionS", AssemblyCore.ApplicationVersion);

	/// <summary>
	/// Gets the copyright line
	/// </summary>
	public string Copyright => translator.FormatString("CopyrightS", "2025", "Jane Roe, ZalraVel");

	/// <summary>
	/// Gets the address of the program's web site
	/// </summary>
	public string Site => WebSite;

	/// <summary>
	/// Closes the about box
	/// </summary>
	public ICommand CmdClose { get; }

	/// <summary>
	/// Opens the program's web site in the browser
	/// </summary>
	public ICommand CmdWeb { get; }
}
