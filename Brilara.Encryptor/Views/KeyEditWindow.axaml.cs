/*
 * Key editing dialog that loads its XAML, creates a KeyEditWindowVM and joins the two through
 * DialogBinder.Bind.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class KeyEditWindow : BrilaraDialog
{
	public KeyEditWindowVM VM { get; }

	public KeyEditWindow()
	{
		InitializeComponent();
		VM = new KeyEditWindowVM();
		DialogBinder.Bind(this, VM);
	}
}
