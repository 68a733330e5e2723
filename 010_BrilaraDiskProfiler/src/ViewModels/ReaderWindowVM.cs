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

	public string Title { get; }
	public string Text { get; }
	public string CloseCaption => translator["Close"];
	public ICommand CmdClose { get; }
}
