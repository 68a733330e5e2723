/*
 * Dialog that loads its XAML, builds a KeyWindowVM for the given key folder and binds it to the
 * window through DialogBinder.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class KeyWindow : BrilaraDialog
{
	public KeyWindowVM VM { get; }

	/// <summary>
	/// The parameterless form passes an empty key folder.
	/// </summary>
	public KeyWindow() : this(string.Empty)
	{
	}

	public KeyWindow(string keyFolder)
	{
		InitializeComponent();
		VM = new KeyWindowVM(keyFolder);
		DialogBinder.Bind(this, VM);
	}
}
