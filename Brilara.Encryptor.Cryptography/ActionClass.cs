using Brilara.Encryptor.Enums;

namespace Brilara.Encryptor.Cryptography;

/// <summary>
///     Estructura que almacena todos los datos de cada archivo ha operar.
/// </summary>
public class ActionClass
{
    /// <summary>
    ///     Agrega un archivo a la cola de operaciones.
    /// </summary>
    public ActionClass(string source, string target, long size, long progress) : this(ActionOperation.FileBegins,
        source, target, false, size, progress)
    {
    }

    /// <summary>
    /// Every constructor ends up assigning Source, so the empty default only shows up if a caller
    /// passes an empty string.
    /// </summary>
    public string Source { get; } = string.Empty;

    private readonly string _target = string.Empty;

    /// <summary>
    ///     Construye el objeto indicando todos los datos actuales de un archivo en la cola.
    /// </summary>
    public ActionClass(ActionOperation action, string source, string target, bool exists, long size, long progress)
    {
        // Status, paths, size, progress and existence are fixed here. A changed progress or state
        // needs a new instance; only Cancel and IsPaused can change afterwards.
        Status = action;
        Source = source;
        _target = target;
        Size = size;
        Progress = progress;
        // The four-argument constructor always passes false here, so queued additions start out
        // marked as not existing.
        FileExists = exists;
    }


    /// <summary>
    ///     Acción a realizar.
    /// </summary>
    public ActionOperation Status { get; }

    /// <summary>
    ///     Tamaño del archivo en bytes.
    /// </summary>
    public long Size { get; }

    /// <summary>
    ///     Progreso de la operación sobre el archivo.
    /// </summary>
    public long Progress { get; }

    /// <summary>
    ///     Nos informa si el archivo existe.
    /// </summary>
    public bool FileExists { get; }

    /// <summary>
    ///     Nos informa sobre la cancelación de la operación.
    /// </summary>
    public bool Cancel { get; set; }

    /// <summary>
    ///     Nos informa si el proceso actual está en pausa.
    /// </summary>
    public bool IsPaused { get; set; }


}
