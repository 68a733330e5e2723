using Brilara.Common.Core.Elementals;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Base of the Encryptor's dialogs: the translated captions, and closing with a result.
/// </summary>
public abstract class DialogVM : CobViewModel
{
	protected readonly Translator translator = Translator.Instance;

	/// <summary>
	/// Gets the translated text of the key, for the captions of the view
	/// </summary>
	public string this[string key] => translator[key];

	protected void CloseWith(CobDialogResult result)
	{
		Result.Result = result;
		OnSignalizeClose(System.EventArgs.Empty);
	}
}
