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
    #pragma warning disable CA1063 //Improper IDisposable implementation

    public abstract class BrilaraDialog : Window, IDisposable
    {
        /// <summary>
        /// The answer and output the dialog hands back to the caller.
        /// </summary>
        public CobOutputResult Result { get; } = new();

        /// <summary>
        /// Lets go of the output and of the view model once the caller has read them.
        /// </summary>
        public void Dispose()
        {
            Result.Output.Clear();
            DataContext = null;
            GC.SuppressFinalize(this);
        }
    }
}
