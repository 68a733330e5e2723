using System;
using System.Globalization;
using System.Windows.Input;
using Avalonia.Controls;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels
{
    /// <summary>
    /// Holds the ViewModel used for the AboutWindow's view.
    /// </summary>
    public class AboutWindowVM : CobViewModel
    {
        /// <summary>
        /// Shared singleton from which every text property is built.
        /// </summary>
        private readonly Translator translator = Translator.Instance;

        public AboutWindowVM()
        {
            // Commands are created once here, so the get-only command properties keep returning
            // the same instances.
            this.CmdClose = new CobRelayCommand(this.Close);
            this.CmdWeb = new CobRelayCommand(this.ExecuteWebSiteAsync);
            this.CmdMail = new CobRelayCommand(this.ExecuteMailAsync);
        }

        /// <summary>
        /// An indexer provided to ease the access of the translated strings
        /// in the View.
        /// </summary>
        public string this[string key]
        {
            get => this.translator.GetString(key);
            // The assigned value is ignored; setting any key only raises the indexer change
            // notification, so bindings re-read their translated strings.
            set => this.OnPropertyChanged(Constants.MagicIndexerPropertyName);
        }

        /// <summary>
        /// Title passes its key as an invariant-culture string, while the other properties pass the
        /// integer key directly.
        /// </summary>
        public string Title => this.translator.FormatString(
            ((int)TransStrings.tsTitle).ToString(CultureInfo.InvariantCulture), AppName);

        public static string AppName => Constants.AppName;

        public string Version => this.translator.FormatString((int)TransStrings.tsVersion,
            Constants.Version);

        public string Copyright => this.translator.FormatString((int)TransStrings.tsCopyright, [
            Constants.Year, "Jane Doe, Example Software"
        ]);

        public static string WebSite => "https://www.diskprofiler.example/diskprofiler.html";

        public static string EMail => "admin@diskprofiler.example";

        public string CurrentLanguage => this.translator
            .FormatString((int)TransStrings.tsCurrentLanguage, this.translator[1]);

        public string TranslatorName => this.translator
            .FormatString((int)TransStrings.tsCurrentTranslator, this.translator[2]);

        public string TranslatorMail => this.translator
            .FormatString((int)TransStrings.tsCurrentTranslatorMail, this.translator[3]);

        public string TranslatorInfo => this.translator
            .FormatString((int)TransStrings.tsCurrentLanguage, this.translator[1]);

        public ICommand CmdClose { get; }

        public ICommand CmdWeb { get; }

        public ICommand CmdMail { get;  }

        public async void ExecuteWebSiteAsync(object arg)
        {
            // Owner is cast to Window, so it must be set to one before the command runs; when no
            // top level is found, the launch is skipped.
            TopLevel? topLevel = TopLevel.GetTopLevel((Window)this.Owner);

            if (topLevel != null)
                await topLevel.Launcher
                    .LaunchUriAsync(new Uri(WebSite))
                    .ConfigureAwait(true);
        }

        public async void ExecuteMailAsync(object arg)
        {
            TopLevel? topLevel = TopLevel.GetTopLevel((Window)this.Owner);

            // The mailto URI comes from formatting EmailMailTo with the address, and
            // ConfigureAwait(true) resumes on the captured context.
            if (topLevel != null)
                await topLevel.Launcher
                    .LaunchUriAsync(new Uri(string.Format(CultureInfo.InvariantCulture, Constants.EmailMailTo, EMail)))
                    .ConfigureAwait(true);
        }

        /// <summary>
        /// Closing is only signalled, with empty args; whatever listens to the signal closes the
        /// window.
        /// </summary>
        public void Close(object arg) => this.OnSignalizeClose(EventArgs.Empty);
    }
}
