using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brilara.MVVM.Classes;

public abstract class CobViewModel : INotifyPropertyChanged, IDisposable
{
  private bool disposedValue;
  /// <summary>
  /// Starts with an Unknown result and an empty output collection.
  /// </summary>
  private CobOutputResult _outputResult = 
    new() { Result = CobDialogResult.Unknown };


  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>
  /// Raised when the view model asks its window to close.
  /// </summary>
  public event EventHandler? SignalizeClose;

  /// <summary>
  /// The window that shows this view model.
  /// </summary>
  public object? Owner { get; set; }

  /// <summary>
  /// The answer and output that the dialog hands back.
  /// </summary>
  public CobOutputResult Result => _outputResult;

  protected void OnSignalizeClose(EventArgs e)
  {
    SignalizeClose?.Invoke(this, e);
  }

  protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  protected virtual void Dispose(bool disposing)
  {
    // The flag makes every call after the first do nothing.
    if (!disposedValue)
    {
      disposedValue = true;
    }
  }

  public void Dispose()
  {
    Dispose(disposing: true);
    // Finalization is suppressed because Dispose(bool) has already run.
    GC.SuppressFinalize(this);
  }
}
