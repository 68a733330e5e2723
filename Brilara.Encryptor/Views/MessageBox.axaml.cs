/*
 * Message dialog that loads its XAML and passes the title, prompt and single button caption
 * straight into a MessageBoxVM, which DialogBinder binds to the window.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class MessageBox : BrilaraDialog
{
	public MessageBoxVM VM { get; }

	/// <summary>
	/// The parameterless form passes empty strings for all three texts.
	/// </summary>
	public MessageBox() : this(string.Empty, string.Empty, string.Empty)
	{
	}

	public MessageBox(string title, string prompt, string buttonCaption)
	{
		InitializeComponent();
		VM = new MessageBoxVM(title, prompt, buttonCaption);
		DialogBinder.Bind(this, VM);
	}
}
