/*
 * Update dialog whose check starts once the window has opened.
 */
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.Encryptor.Views;

public partial class UpdateWindow : BrilaraDialog
{
	public UpdateWindowVM VM { get; }

	/// <summary>
	/// Without arguments, the check counts as asked for by the user.
	/// </summary>
	public UpdateWindow() : this(true)
	{
	}

	public UpdateWindow(bool manual)
	{
		InitializeComponent();
		VM = new UpdateWindowVM(manual);
		DialogBinder.Bind(this, VM);
		Opened += async (_, _) => await VM.CheckAsync().ConfigureAwait(true);
	}
}
