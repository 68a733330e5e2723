/*
 * Dialog that loads its XAML, builds a CryptoWindowVM from the symmetric flag and binds it to the
 * window through DialogBinder.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class CryptoWindow : BrilaraDialog
{
	public CryptoWindowVM VM { get; }

	/// <summary>
	/// The parameterless form passes true for symmetric.
	/// </summary>
	public CryptoWindow() : this(true)
	{
	}

	public CryptoWindow(bool symmetric)
	{
		InitializeComponent();
		VM = new CryptoWindowVM(symmetric);
		DialogBinder.Bind(this, VM);
	}
}
