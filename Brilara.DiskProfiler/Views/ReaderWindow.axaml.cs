/*
 * A dialog window that builds its own view model, with or without a file name, sets itself as that
 * view model's owner and binding context, and closes itself when the view model raises its close
 * signal; when closed, it detaches that handler and disposes the view model.
 */
using System;

using Brilara.MVVM.Avalonia;

using Avalonia;
using Avalonia.Markup.Xaml;

using Brilara.DiskProfiler.ViewModels;

namespace Brilara.DiskProfiler.Views;

public partial class ReaderWindow : BrilaraDialog
    {
        public ReaderWindowVM VM { get; private set; }

        public ReaderWindow()
        {
            this.InitializeComponent();

            this.VM = new ReaderWindowVM( null ) { Owner = this };
            // Lets the view model close this window through EvCloseSignalized.
            this.VM.SignalizeClose += this.EvCloseSignalized;

            this.DataContext = this.VM;
        }

        public ReaderWindow( string fileName )
        {
            this.InitializeComponent();

            this.VM = new ReaderWindowVM( fileName ) { Owner = this };
            this.VM.SignalizeClose += this.EvCloseSignalized;

            this.DataContext = this.VM;
        }

        private void EvCloseSignalized( object sender, EventArgs e )
        {
            this.Close();
        }

        private void EvClosed(object sender, EventArgs e)
        {
            // Detaches before Dispose so the disposed view model no longer references this window.
            this.VM.SignalizeClose -= this.EvCloseSignalized;

            this.VM.Dispose();
        }
    }
