using System.Text;
using System.Windows.Input;
using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// Checks every language file of the language folder against English and logs the keys that
/// each one misses or has in excess.
/// </summary>
public class TranslationWindowVM : CobViewModel
{
	private readonly Translator translator = Translator.Instance;
	private string logText = string.Empty;

	/// <summary>
	/// Creates the window with its command
	/// </summary>
	public TranslationWindowVM()
	{
		CmdAction = new CobRelayCommand(_ => CheckTranslations());
	}

	/// <summary>
	/// Raised when the log text changes
	/// </summary>
	public event EventHandler? LogArrived;

	/// <summary>
	/// Gets the title of the window
	/// </summary>
	public string Title => translator["TranslationCheck"];

	/// <summary>
	/// Gets the description of the check
	/// </summary>
	public string Description => translator["TranslationDescription"];

	/// <summary>
	/// Gets the instructions for translators
	/// </summary>
	public string Instructions => translator["TranslationInstructions"];

	/// <summary>
	/// Gets the note below the instructions
	/// </summary>
	public string Note => translator["TranslationNote"];

	/// <summary>
	/// Gets the caption of the check button
	/// </summary>
	public string ActionText => translator["CheckTranslations"];

	/// <summary>
	/// Runs the check of the translations
	/// </summary>
	public ICommand CmdAction { get; }

	/// <summary>
	/// Gets the log of the last check
	/// </summary>
	public string LogText
	{
		get => logText;
		private set
		{
			logText = value;
			OnPropertyChanged();
			LogArrived?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Checks every language file against English and logs the keys that each one misses or has in
	/// excess
	/// </summary>
	public void CheckTranslations()
	{
		var log = new StringBuilder();
		string folder = ElementalToolsEx.PathLanguages;
		var english = Translator.ReadLanguageFile(Path.Combine(folder, Constants.DefaultLanguage + Constants.ExtLanguage)).Keys;
		foreach (string file in Directory.Exists(folder) ? Directory.EnumerateFiles(folder, Constants.MaskLanguages).Order() : Enumerable.Empty<string>())
		{
			string language = Path.GetFileNameWithoutExtension(file);
			if (language == Constants.DefaultLanguage)
				continue;
			var keys = Translator.ReadLanguageFile(file);
			log.AppendLine(translator.FormatString("CheckingLanguageS", language));
			foreach (string key in english.Where(k => !keys.ContainsKey(k)))
				log.AppendLine(translator.FormatString("MissingKeyS", key));
			foreach (string key in keys.Keys.Where(k => !english.Contains(k)))
				log.AppendLine(translator.FormatString("ExtraKeyS", key));
		}
		log.AppendLine(translator["TranslationCheckCompleted"]);
		LogText = log.ToString();
	}
}
