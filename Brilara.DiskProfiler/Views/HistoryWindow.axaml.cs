using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.Converters;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.Views
{
	/// <summary>
	/// view of HistoryWindow
	/// </summary>
	public partial class HistoryWindow: BrilaraDialog
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryWindow"/> class.
		/// </summary>
		public HistoryWindow()
		{
			InitializeComponent();

#if !DEBUG
			// Are we in design mode?
			if (!Design.IsDesignMode)
#endif
			{
				LoadPositions();
			}

			VM = new()
			{
				Owner = this
			};
			VM.SignalizeClose += EvSignalizeClosed;

			// Set the data context of the view as the back of the view
			DataContext	= VM;
		}

		/// <summary>
		/// View's ViewModel
		/// </summary>
		public HistoryWindowVM VM { get; }


		#region Private methods

		#region Persistence

		/// <summary>
		/// Load window position and size from file or set to default
		/// </summary>
		private void LoadPositions()
		{
			PositionsHistory	positions;
			string				loadPath;

			// Try to load positions custom file
			loadPath	= Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsHistoryFn, Constants.AppName), Constants.ExtSettings));
			positions			= new();
			positions.LoadFromFile(loadPath);

			// Apply parameters
			Width	= positions.Width;
			Height	= positions.Height;
			if (positions.IsMaximized)
			{
				WindowState = WindowState.Maximized;
			}
		}

		/// <summary>
		/// Save window position and size on default file
		/// </summary>
		private void SavePositions()
		{
			if (WindowState != WindowState.Minimized)
			{
				PositionsHistory	positions;
				string				savePath;

				savePath	= Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsHistoryFn, Constants.AppName), Constants.ExtSettings));
				positions = new()
				{
					Width			= (int)Width,
					Height			= (int)Height,
					IsMaximized		= WindowState == WindowState.Maximized
				};

				if (positions.IsMaximized)
				{
					positions.Width		-= 100;
					positions.Height		-= 160;
				}
				positions.SaveToFile(savePath);
			}
		}

		#endregion



		/// <summary>
		/// Signalization of close
		/// </summary>
		private void EvSignalizeClosed(object? sender, EventArgs e)
		{
			Close();
		}

		#endregion


		#region Event handlers

		/// <summary>
		/// Gets fired when the window gets closed
		/// </summary>
		private void EvClosed(object? sender, EventArgs e)
		{
			// Just copy the VM's result
			Result.Result = VM.Result.Result;
			if (VM.Result.Output.Count > 0)
			{
				Result.Output.Add(VM.Result.Output[0]);
			}

			// Unflag close
			VM.SignalizeClose	-= EvSignalizeClosed;

			// And dispose
			VM.Dispose();

			// Settings
			SavePositions();
		}

		/// <summary>
		/// Double tap executes the show command
		/// </summary>
		private async void EvDoubleTapped(object sender, TappedEventArgs e)
		{
			await ((CobRelayCommandAsync)VM.CmdShow).ExecuteAsync(null).ConfigureAwait(true);
		}

		#endregion
	}
}
