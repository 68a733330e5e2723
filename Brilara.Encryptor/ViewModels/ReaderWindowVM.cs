using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>Shows a text file, such as the readme or the licence.</summary>
public class ReaderWindowVM : DialogVM
{
	/// <summary>
	/// Reads the file; when it can't be read, the text tells why
	/// </summary>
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

	/// <summary>
	/// Gets the title: the program's name and the file's name
	/// </summary>
	public string Title { get; }

	/// <summary>
	/// Gets the text of the file
	/// </summary>
	public string Text { get; }

	/// <summary>
	/// Closes the window
	/// </summary>
	public ICommand CmdClose { get; }
}
