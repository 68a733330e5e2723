using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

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
