/*
 * Hosts the about dialog: creates and binds its view model, closes when the model signals, and
 * releases the model after closing.
 */
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;
using System;



namespace Brilara.DiskProfiler.Views;

public partial class AboutWindow : BrilaraDialog
{
    public AboutWindowVM VM { get; }
    public AboutWindow()
    {

        InitializeComponent();
        VM = new AboutWindowVM { Owner = this };
        this.DataContext = VM;
        VM.SignalizeClose += EvClosedSignalized;
    }

    private void EvClosedSignalized(object? sender, EventArgs e)
    {
        Close();
    }

    private void EvClosed(object? sender, EventArgs e)
    {
        // Unhooking before disposal keeps the view model from calling back into a closed window.
        VM.SignalizeClose -= EvClosedSignalized;
        VM.Dispose();
    }
}
