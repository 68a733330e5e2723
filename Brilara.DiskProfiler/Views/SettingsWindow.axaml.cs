/*
 * Shows a settings dialog whose view model decides when to close; the window then copies the view
 * model's result and updated settings into its own dialog result.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views;

public partial class SettingsWindow : BrilaraDialog
{
	public SettingsWindowVM VM { get; private set; }
	
	public SettingsWindow() : this(new() { }) { }

	public SettingsWindow([NotNull] Classes.Settings settings)
	{
		InitializeComponent();

		VM = new(settings) { Owner = this };
		DataContext = VM;
		VM.SignalizeClose += CloseSignalized;
	}

	private void CloseSignalized(object sender, System.EventArgs e)
	{
		Result.Result = VM.Result.Result;
		// Passthru the settings that have be updated.
		Result.Output.Add(VM.ResultSetting);
		Close();
	}

	private void EvClosed(object sender, System.EventArgs e)
	{
		// Detach before disposing so the view model no longer holds a reference back to this
		// window.
		VM.SignalizeClose -= CloseSignalized;
		VM.Dispose();
	}
}
