/*
 * Two-choice message dialog that loads its XAML and passes the title, prompt and yes and no
 * captions into a MessageDialogVM, which DialogBinder binds to the window.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class MessageDialog : BrilaraDialog
{
	public MessageDialogVM VM { get; }

	/// <summary>
	/// The parameterless form leaves all four texts empty.
	/// </summary>
	public MessageDialog() : this(string.Empty, string.Empty, string.Empty, string.Empty)
	{
	}

	public MessageDialog(string title, string prompt, string yes, string no)
	{
		InitializeComponent();
		VM = new MessageDialogVM(title, prompt, yes, no);
		DialogBinder.Bind(this, VM);
	}
}
