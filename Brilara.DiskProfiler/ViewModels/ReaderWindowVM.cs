using System.Globalization;
using System.Text;
using System.Windows.Input;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// Shows a text file, such as the readme or the licence.
/// </summary>
public class ReaderWindowVM : CobViewModel
{
	private readonly Translator translator = Translator.Instance;

	/// <summary>
	/// Reads the file; without a file the text is empty, and a file that can't be read gives the
	/// reason
	/// </summary>
	public ReaderWindowVM(string? fileName)
	{
		Title = fileName is null ? Constants.AppName : string.Format(CultureInfo.InvariantCulture, "{0} - {1}", Constants.AppName, Path.GetFileName(fileName));
		try
		{
			Text = fileName is null ? string.Empty : File.ReadAllText(fileName, Encoding.UTF8);
		}
		catch (Exception ex)
		{
			Text = translator.FormatString("TheFileCouldNotBeReadS", ex.Message);
		}
		CmdClose = new CobRelayCommand(_ => OnSignalizeClose(EventArgs.Empty));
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
	/// Gets the caption of the close button
	/// </summary>
	public string CloseCaption => translator["Close"];

	/// <summary>
	/// Closes the window
	/// </summary>
	public ICommand CmdClose { get; }
}
