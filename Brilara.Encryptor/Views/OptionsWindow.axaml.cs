/*
 * Options dialog that loads its XAML, creates an OptionsWindowVM and joins the two through
 * DialogBinder.Bind.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class OptionsWindow : BrilaraDialog
{
	public OptionsWindowVM VM { get; }

	public OptionsWindow()
	{
		InitializeComponent();
		VM = new OptionsWindowVM();
		DialogBinder.Bind(this, VM);
	}
}
