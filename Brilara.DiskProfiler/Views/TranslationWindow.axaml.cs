/*
 * Dialog code-behind that creates its view model, closes when the view model signals, and copies
 * the view model's log text into Logger; EvClosed detaches both handlers and disposes the view
 * model.
 */
using System;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views
{
	public partial class TranslationWindow:
		BrilaraDialog
	{
		public TranslationWindowVM VM { get; }

		public TranslationWindow():
			base()
		{
			InitializeComponent();

			VM = new()
			{
				Owner = this,
			};

			VM.SignalizeClose += EvClosedSignalized;
			VM.LogArrived += EvLogArrived;

			DataContext = VM;
		}

		private void EvClosedSignalized(object? sender, EventArgs e)
		{
			Close();
		}

		private void EvLogArrived(object? sender, EventArgs e)
		{
			// Posting to the UI dispatcher lets LogArrived be raised from any thread.
			Dispatcher.UIThread.InvokeAsync(() =>
			{
				Logger.Text = VM.LogText;
				// Scrolls to the last line (zero-based) so the newest log output stays visible.
				Logger.ScrollTo(Logger.LineCount - 1, 0);
				});
		}

		private void EvClosed(object? sender, EventArgs e)
		{
			VM.SignalizeClose -= EvClosedSignalized;
			VM.LogArrived -= EvLogArrived;

			VM.Dispose();
		}
	}
}
