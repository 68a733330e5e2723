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

	public TranslationWindowVM()
	{
		CmdAction = new CobRelayCommand(_ => CheckTranslations());
	}

	public event EventHandler? LogArrived;

	public string Title => translator["TranslationCheck"];
	public string Description => translator["TranslationDescription"];
	public string Instructions => translator["TranslationInstructions"];
	public string Note => translator["TranslationNote"];
	public string ActionText => translator["CheckTranslations"];
	public ICommand CmdAction { get; }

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
