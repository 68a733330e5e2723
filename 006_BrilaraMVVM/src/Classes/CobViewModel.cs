using System.ComponentModel;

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

  protected void OnPropertyChanged(string propertyName)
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
