using System;
using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels
{
	/// <summary>
	/// Implements the ViewModel for the DialogBox. Implements the View's interface
    /// Created on 02/01/2010
	/// </summary>
	public class DialogBoxVM : CobViewModel
    {
        /// <summary>
        /// Builds the instance
        /// </summary>
        public DialogBoxVM(string title, string prompt, string buttonYes, string buttonNo)
        {
            // The button captions are passed in by the caller, so the same dialog can show Yes/No
            // or OK/Cancel.
            Title = title;
            Prompt = prompt;
            ButtonOK = buttonYes;
            ButtonCancel = buttonNo;
            CmdOK = new CobRelayCommand(OKYesPressed);
            CmdCancel = new CobRelayCommand(CancelNoPressed);
        }

        /// <summary>
        /// The window title
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// The question or prompt of the dialog
        /// </summary>
        public string Prompt { get; }
        /// <summary>
        /// The Ok button title
        /// </summary>
        public string ButtonOK { get; }
        /// <summary>
        /// The cancel button title
        /// </summary>
        public string ButtonCancel { get; }
        /// <summary>
        /// Gets the OK command
        /// </summary>
        public ICommand CmdOK { get; }
        /// <summary>
        /// Gets the cancel command
        /// </summary>
        public ICommand CmdCancel { get; }

        private void OKYesPressed(object arg)
        {
            // Say to anyone that could be waiting the dialog result
            Result.Result = CobDialogResult.OK;
            OnSignalizeClose(EventArgs.Empty);
        }
        private void CancelNoPressed(object arg)
        {
            // Say to anyone that could be waiting the dialog result
            Result.Result = CobDialogResult.Cancel;
            OnSignalizeClose(EventArgs.Empty);
        }
    }
}
