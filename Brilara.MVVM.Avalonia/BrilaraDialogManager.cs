using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Brilara.MVVM.Classes;
using Brilara.MVVM.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brilara.MVVM.Avalonia
{
    public static class BrilaraDialogManager
    {
        private static readonly Dictionary<string, Type> register = [];

        /// <summary>
        /// Registers a dialog if it doesn't exist yet.
        /// </summary>
        /// <param name="name">The dialog name to register.</param>
        /// <param name="dialogType">The dialog type to register.</param>
        /// <exception cref="CobDialogAlreadyRegisteredException"></exception>
        /// <exception cref="CobDialogCannotRegisterException"></exception>
        public static void RegisterDialog(string name, Type dialogType)
        {
            // Names are unique; a second registration under the same name is rejected rather than
            // replacing the first.
            if (register.ContainsKey(name))
            {
                throw new CobDialogAlreadyRegisteredException("The manager already contains the name '" + name + "'.");
            }

            if (!typeof(BrilaraDialog).IsAssignableFrom(dialogType))
            {
                throw new CobDialogCannotRegisterException("Type must be of type BrilaraDialog.");
            }

            register[name] = dialogType;
        }

        /// <summary>
        /// Executes a registered dialog.
        /// </summary>
        /// <param name="name">The dialog name to open.</param>
        /// <param name="parameters">The parameters to pass to the dialog constructor.</param>
        /// <exception cref="CobDialogNotRegisteredException"></exception>
        /// <exception cref="CobDialogFailedException"></exception>
        public static async Task<CobOutputResult> ExecuteDialogAsync(string name, params object?[]? parameters)
        {
            return await ExecuteDialogAsync(name, ActiveWindow(), parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// The active window of the program, which owns the dialogs called without an owner.
        /// SingleOrDefault throws InvalidOperationException if more than one window reports
        /// IsActive. Without a window manager no window is ever active; the main window is used
        /// then, and with neither the dialog is never shown.
        /// </summary>
        private static Window? ActiveWindow()
        {
            ClassicDesktopStyleApplicationLifetime lifetime = (ClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
            return lifetime.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive) ?? lifetime.MainWindow;
        }

        /// <summary>
        /// Executes a registered dialog over the given owner window.
        /// </summary>
        public static async Task<CobOutputResult> ExecuteDialogAsync(string name, Window? activeWindow, params object?[]? parameters)
        {
            if (!register.TryGetValue(name, out Type? type))
            {
                throw new CobDialogNotRegisteredException("The manager doesn't contain the name '" + name + "'.");
            }

            // Activator picks the constructor matching the parameter types; a missing match throws
            // MissingMethodException rather than the manager's own exception.
            object instance = Activator.CreateInstance(type, parameters) ?? throw new CobDialogFailedException("Couldn't create the dialog registered as '" + name + "'.");

            CobOutputResult result = new CobOutputResult();

            // The cast cannot fail for registered names, because RegisterDialog only accepts types
            // assignable to BrilaraDialog.
            BrilaraDialog dialog = (BrilaraDialog)instance;

            // Without an owner window the dialog is not shown and a default result comes back, so
            // callers cannot tell this apart from a dialog that returned nothing.
            if (activeWindow == null)
            {
                return new CobOutputResult();
            }

            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, which the Result
                // reads and Dispose below rely on.
                await dialog.ShowDialog(activeWindow).ConfigureAwait(true);

                // Output values are copied into a new result so the returned object does not share
                // the dialog's collection after disposal.
                foreach (var output in dialog.Result.Output)
                {
                    result.Output.Add(output);
                }

                result.Result = dialog.Result.Result;

                return result;
            }
            finally
            {
                // The dialog is disposed even when showing it or reading its result throws.
                dialog.Dispose();
            }
        }

        public static async Task<string[]> SelectFolderDialogAsync(string title)
        {
            return await SelectFolderDialogAsync(title, null, false).ConfigureAwait(true);
        }

        public static async Task<string[]> SelectFolderDialogAsync(string title, string? initialDirectory, bool allowMultiple)
        {
            return await SelectFolderDialogAsync(ActiveWindow(), title, initialDirectory, allowMultiple).ConfigureAwait(true);
        }

        public static async Task<string[]> SelectFolderDialogAsync(Window? activeWindow, string title)
        {
            return await SelectFolderDialogAsync(activeWindow, title, null, false).ConfigureAwait(true);
        }

        public static async Task<string[]> SelectFolderDialogAsync(Window? activeWindow, string title, string? initialDirectory, bool allowMultiple)
        {
            if (activeWindow == null)
            {
                return [];
            }

            var storageProvider = activeWindow.StorageProvider;

            FolderPickerOpenOptions pickerOptions = new()
            {
                Title = title,
                AllowMultiple = allowMultiple,
                SuggestedStartLocation = initialDirectory == null ? null : await activeWindow.StorageProvider.TryGetFolderFromPathAsync(initialDirectory).ConfigureAwait(true),
                SuggestedFileName = null
            };

            IReadOnlyList<IStorageFolder> folders = await storageProvider.OpenFolderPickerAsync(pickerOptions).ConfigureAwait(true);

            // A cancelled picker yields an empty array, never null.
            if (folders.Count <= 0)
            {
                return [];
            }
            else
            {
                string[] array = new string[folders.Count];

                int count = 0;

                foreach (var item in folders)
                {
                    // Folders without a local file system path fall back to their display name, so
                    // entries are not always usable as paths.
                    array[count] = item.TryGetLocalPath() ?? item.Name;

                    count++;
                }

                return array;
            }
        }

        /// <summary>
        /// Asks for a file to save; returns its path, or null when the user cancels.
        /// </summary>
        public static async Task<string?> FileSaveDialogAsync(Window? owner, string title, string? initialFile, string extensionWithoutDot, bool showOverwritePrompt)
        {
            if (owner == null)
            {
                return null;
            }

            IStorageFile? file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = initialFile,
                DefaultExtension = extensionWithoutDot,
                ShowOverwritePrompt = showOverwritePrompt,
                FileTypeChoices = [new FilePickerFileType(extensionWithoutDot) { Patterns = ["*." + extensionWithoutDot] }]
            }).ConfigureAwait(true);

            return file == null ? null : file.TryGetLocalPath() ?? file.Name;
        }
    }
}
