/*
 * About dialog that loads its XAML, creates an AboutWindowVM and joins the two through
 * DialogBinder.Bind.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class AboutWindow : BrilaraDialog
{
	public AboutWindowVM VM { get; }

	public AboutWindow()
	{
		InitializeComponent();
		VM = new AboutWindowVM();
		DialogBinder.Bind(this, VM);
	}
}
