/*
 * Enumerates dialog button combinations and dialog message categories.
 */
namespace Brilara.MVVM.Classes
{
    public enum CobDialogButtons
    {
        /// <summary>
        /// Numbering starts at zero, so OkCancel is the default value.
        /// </summary>
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum CobDialogType
    {
        Question,
        Error,
        Information
    }
}
