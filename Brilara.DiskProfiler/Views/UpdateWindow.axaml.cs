using System;

using Avalonia.Controls;

using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views
{
    /// <summary>
    /// Interaction logic for UpdateWindow.axaml
    /// </summary>
    public partial class UpdateWindow : BrilaraDialog
    {
        #region -Properties-
        public UpdateWindowVM VM { get; }
        #endregion

        #region -Constructors-
        public UpdateWindow() : this(null)
        {

        }

        public UpdateWindow(UpdateResult? update)
        {
            InitializeComponent();

            // Create VM
            VM = new UpdateWindowVM(update)
            {
                Owner = this
            };
            VM.SignalizeClose += this.EvCloseSignalized;

            // Assigned only after the VM is fully built, because OneTime bindings such as Title
            // read it just once.
            this.DataContext = VM;
        }
        #endregion

        #region -Events-
        /// <summary>
        /// Closes the dialog
        /// </summary>
        private void EvCloseSignalized(object? sender, EventArgs e)
        {
            // This passes through EvClosing, so a close signalled while the VM is working is
            // cancelled.
            this.Close();
        }

        /// <summary>
        /// The window has closed, finalize the VM and window
        /// </summary>
        private void EvClosed(object? sender, EventArgs e)
        {
            VM.SignalizeClose -= this.EvCloseSignalized;
            VM.Dispose();
        }

        /// <summary>
        /// Always avoid the window from being closed while the VM is working
        /// </summary>
        private void EvClosing(object? sender, WindowClosingEventArgs e)
        {
            // Evaluated on every close attempt, so the window closes only once VM.Working is
            // false.
            e.Cancel = VM.Working;
        }
        #endregion
    }
}
