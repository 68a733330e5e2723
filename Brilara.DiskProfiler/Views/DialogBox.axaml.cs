using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views;

public partial class DialogBox : BrilaraDialog
{
    private DialogBoxVM VM { get; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public DialogBox() : this(string.Empty, string.Empty, string.Empty, string.Empty)
    { }

    /// <summary>
    /// Parameterised constructor
    /// </summary>
    /// <param name="title">The title to display</param>
    /// <param name="prompt">The text to display in the window</param>
    /// <param name="buttonYes">The caption to show on the button that represents YES</param>
    /// <param name="buttonNo">The caption to show in the button that represents NO</param>
    public DialogBox(string title, string prompt, string buttonYes, string buttonNo)
    {
        // The XAML bindings are OneTime, so the view model must be complete before becoming
        // DataContext.
        InitializeComponent();

        //VM
        VM = new DialogBoxVM(title, prompt, buttonYes, buttonNo)
        {
            Owner = this
        };

        VM.SignalizeClose += EvClosedSignalized;

        //Set up the view
        DataContext = VM;
    }

    /// <summary>
    /// Copy the answer before closing, because the caller reads Result once the dialog returns.
    /// </summary>
    private void EvClosedSignalized(object? sender, EventArgs e)
    {
        //Set the result
        Result.Result = VM.Result.Result;

        //Close the window
        Close();
    }

    /// <summary>
    /// Wired to Closed in the XAML, so it runs however the window is closed. It unhooks the signal
    /// before disposing the view model.
    /// </summary>
    private void EvClosed(object? sender, EventArgs e)
    {
        //Unbind the event
        VM.SignalizeClose -= EvClosedSignalized;

        //Release the view model
        VM.Dispose();
    }
}
