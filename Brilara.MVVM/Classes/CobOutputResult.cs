/*
 * Pairs a dialog answer with an initially empty collection of output objects.
 */
using System.Collections.ObjectModel;

namespace Brilara.MVVM.Classes;

public class CobOutputResult
{
    public CobDialogResult Result { get; set; }

    public Collection<object> Output { get; } = [];
}
