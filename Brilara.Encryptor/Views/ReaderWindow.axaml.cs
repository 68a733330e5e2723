/*
 * Dialog that shows a file read by its view model, bound so both close together.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class ReaderWindow : BrilaraDialog
{
	public ReaderWindowVM VM { get; }

	/// <summary>
	/// An empty path shows the read error as the text.
	/// </summary>
	public ReaderWindow() : this(string.Empty)
	{
	}

	public ReaderWindow(string path)
	{
		InitializeComponent();
		VM = new ReaderWindowVM(path);
		DialogBinder.Bind(this, VM);
	}
}
