/*
 * Lists the answers a dialog can give; Unknown is zero, the enum's default.
 */
namespace Brilara.MVVM.Classes;

public enum CobDialogResult
{
    Unknown = 0,
    OK = 1,
    Cancel = 2,
    Yes = 3,
    YesToAll = 4,
    No = 5,
    NoToAll = 6,
    Ignore = 7,
    IgnoreAll = 8,
    GenericPositive = 9,
    GenericNegative = 10,
}
