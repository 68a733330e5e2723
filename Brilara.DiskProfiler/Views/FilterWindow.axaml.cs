/*
 * Dialog window for editing a filter: when its view model signals close, the view model's result
 * and, on OK, its first output are copied into the dialog's own result before closing.
 */
using Avalonia.Controls;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Classes;
using Avalonia.Markup.Xaml;
using Brilara.MVVM.Avalonia;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Brilara.DiskProfiler.Views;

public partial class FilterWindow : BrilaraDialog
{
    private FilterWindowVM VM { get; }

    /// <inheritdoc />
    public FilterWindow() : this(null)
    {
    }


    /// <inheritdoc />
    public FilterWindow(Filter? filter)
    {
        InitializeComponent();
        VM = new FilterWindowVM(filter) { Owner = this };
        VM.SignalizeClose += EvCloseSignalized;
        DataContext = VM;
    }

    private void EvCloseSignalized(object? sender, EventArgs e)
    {
        Result.Result = VM.Result.Result;
        if( Result.Result == CobDialogResult.OK)
        {
            // Only an OK result copies an output item; any other result leaves the output
            // untouched.
            Result.Output.Add(VM.Result.Output[0]);
        }
        Close();
    }


    #region Handlers


    private void EvClosed(object? sender, EventArgs e)
    {
        // The handler is detached before the view model is disposed.
        VM.SignalizeClose -= EvCloseSignalized;
        VM.Dispose();
    }
    #endregion

    
}
