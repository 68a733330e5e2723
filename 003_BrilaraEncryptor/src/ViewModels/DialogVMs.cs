using System.Windows.Input;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Base of the Encryptor's dialogs: the translated captions, and closing with a result.
/// </summary>
public abstract class DialogVM : CobViewModel
{
	protected readonly Translator translator = Translator.Instance;

	public string this[string key] => translator[key];

	protected void CloseWith(CobDialogResult result)
	{
		Result.Result = result;
		OnSignalizeClose(System.EventArgs.Empty);
	}
}

/// <summary>A message with one button.</summary>
public class MessageBoxVM : DialogVM
{
	public MessageBoxVM(string title, string prompt, string buttonCaption)
	{
		(Title, Prompt, ButtonCaption) = (title, prompt, buttonCaption);
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
	}

	public string Title { get; }
	public string Prompt { get; }
	public string ButtonCaption { get; }
	public ICommand CmdClose { get; }
}

/// <summary>A question answered Yes or No.</summary>
public class MessageDialogVM : DialogVM
{
	public MessageDialogVM(string title, string prompt, string yes, string no)
	{
		(Title, Prompt, ButtonYes, ButtonNo) = (title, prompt, yes, no);
		CmdYes = new CobRelayCommand(_ => CloseWith(CobDialogResult.Yes));
		CmdNo = new CobRelayCommand(_ => CloseWith(CobDialogResult.No));
	}

	public string Title { get; }
	public string Prompt { get; }
	public string ButtonYes { get; }
	public string ButtonNo { get; }
	public ICommand CmdYes { get; }
	public ICommand CmdNo { get; }
}

/// <summary>Shows a text file, such as the readme or the licence.</summary>
public class ReaderWindowVM : DialogVM
{
	public ReaderWindowVM(string path)
	{
		Title = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - {1}", AssemblyCore.ApplicationName, Path.GetFileName(path));
		try
		{
			Text = File.ReadAllText(path);
		}
		catch (Exception ex)
		{
			Text = translator.FormatString("FileCouldNotBeReadS", ex.Message);
		}
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
	}

	public string Title { get; }
	public string Text { get; }
	public ICommand CmdClose { get; }
}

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
