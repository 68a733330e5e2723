/*
 * Message dialog showing a title, a prompt and one button caption through a MessageBoxVM, which it
 * creates, uses as DataContext and owns. When the view model signals close, the dialog copies the
 * view model's result and closes. On closing it unsubscribes and disposes the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views
{
    public partial class MessageBox : BrilaraDialog
    {
        #region Private Properties

        private MessageBoxVM VM { get; }

        #endregion Private Properties

        #region Constructors

        public MessageBox() : this(string.Empty, string.Empty, string.Empty) { }

        public MessageBox(string title, string prompt, string buttonCaption)
        {
            InitializeComponent();
            VM = new(title, prompt, buttonCaption)
            {
                Owner = this
            };
            VM.SignalizeClose += EvClosedSignalized;
            DataContext = VM;
        }

        #endregion Constructors

        #region Event Methods

        private void EvClosedSignalized(object? sender, EventArgs e)
        {
            // The result is copied before Close so it is already set when the window closes.
            Result.Result = VM.Result.Result;
            Close();
        }

        private void EvClosed(object? sender, EventArgs e)
        {
            // Unsubscribing before disposal releases the view model's reference to this window's
            // handler.
            VM.SignalizeClose -= EvClosedSignalized;
            VM.Dispose();
        }

        #endregion Event Methods
    }
}
