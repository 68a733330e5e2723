/*
 * Dialog that loads its XAML, builds a DecryptoWindowVM from the symmetric flag and binds it to
 * the window through DialogBinder.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class DecryptoWindow : BrilaraDialog
{
	public DecryptoWindowVM VM { get; }

	/// <summary>
	/// The parameterless form passes true for symmetric.
	/// </summary>
	public DecryptoWindow() : this(true)
	{
	}

	public DecryptoWindow(bool symmetric)
	{
		InitializeComponent();
		VM = new DecryptoWindowVM(symmetric);
		DialogBinder.Bind(this, VM);
	}
}
