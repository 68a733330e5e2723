using System.Collections;
using System.Text;

namespace Brilara.Common.Core.Lists;

/// <summary>
/// Lista de cadenas con métodos para cargar/guardar en archivos y para trabajar con
/// texto separado por comas.
/// </summary>
public sealed class CobStringList : CobList, IEnumerable<string> {
    /// <summary>
    /// Every public member turns null into an empty string before storing it, so this list never
    /// holds null. The only exception is a caller adding through Strings.
    /// </summary>
    private readonly List<string> list;

    /// <summary>
    /// Número de líneas que contiene la lista.
    /// </summary>
    public override int Count {
        get {
            return GetCount();
        }
    }

    /// <summary>
    /// Cadena de caracteres que recoge todas las líneas de texto, separadas por saltos de línea.
    /// </summary>
    public override string Text {
        get {
            return GetText();
        }
        set {
            if (value == null) {
                value = string.Empty;
            }
            this.SetText(value);
        }
    }

    /// <summary>
    /// Cadena de caracteres que recoge cada línea de texto en un solo texto, separadas por comas.
    /// Si una línea incluye comillas, las comillas se duplican.
    /// </summary>
    public override string CommaText {
        get {
            return GetCommaText();
        }
        set {
            if (value == null) {
                value = string.Empty;
            }
            this.SetCommaText(value);
        }
    }

    /// <summary>
    /// Método constructor.
    /// </summary>
    public CobStringList() {
        this.list = [];
        // The base class supplies CommaSeparator. It is set here so that GetCommaText and
        // SetCommaText use a comma unless a caller changes it.
        CommaSeparator = CobListConstants.DefaultCommaSeparator;
    }

    /// <summary>
    /// Obtiene la cadena que está en un determinado índice, o la establece.
    /// </summary>
    public string this[int index] {
        get {
            return this.list[index];
        }
        set {
            if (value == null) {
                value = string.Empty;
            }
            this.list[index] = value;
        }
    }

    /// <summary>
    /// Colección de cadenas de caracteres.
    /// </summary>
    public ICollection<string> Strings {
        get {
            // This returns the inner list itself, not a copy. Changes made through it skip the
            // null-to-empty rule.
            return this.list;
        }
    }

    private int GetCount() {
        return this.list.Count;
    }

    private string GetText() {
        StringBuilder builder = new();
        for (int index = 0; index < this.list.Count; index++) {
            builder.Append(this.list[index]); // Coge la línea actual
            // No line break goes after the last line, so ["a","b"] becomes "a" + NewLine + "b".
            // SetText turns this back into the same two lines.
            if (index < this.list.Count - 1) { // Si no es la última línea, le añade el salto de línea
                builder.Append(Environment.NewLine);
            }
        }
        return builder.ToString();
    }

    private void SetText(string text) {
        Clear();
        if (string.IsNullOrEmpty(text)) {
            return; // No hay texto, no se hace nada
        }
        // Only Environment.NewLine splits the text. On Windows, "a\nb" stays one line. A trailing
        // break gives an empty last line, so "a" + NewLine becomes ["a",""].
        string[] lines = text.Split([Environment.NewLine], StringSplitOptions.None);
        for (int index = 0; index < lines.Length; index++) {
            this.list.Add(lines[index]);
        }
    }

    /// <summary>
    /// Añade una línea al final de la lista.
    /// </summary>
    /// <param name="line">Cadena a añadir.</param>
    public int Add(string line) {
        if (line == null) {
            line = string.Empty;
        }
        this.list.Add(line);
        return this.list.Count - 1;
    }

    /// <summary>
    /// Inserta una cadena de caracteres, en un lugar determinado.
    /// </summary>
    /// <param name="line">Cadena.</param>
    /// <param name="index">Posición.</param>
    public void Insert(string line, int index) {
        if (line == null) {
            line = string.Empty;
        }
        // The argument order is (line, index), the reverse of List.Insert. An index equal to Count
        // appends the line.
        this.list.Insert(index, line);
    }

    private string GetCommaText() {
        StringBuilder builder = new();
        for (int index = 0; index < this.list.Count; index++) {
            // The second argument is true only when the list has exactly one line. Inner quotes
            // are doubled before the line is surrounded.
            builder.Append(SurroundByQuotes(DoubleQuotes(this.list[index]), Count == 1));
            if (index < this.list.Count - 1) { // Si no es la última línea, le añade el separador
                builder.Append(CommaSeparator);
            }
        }
        return builder.ToString();
    }

    private void SetCommaText(string text) {
        Clear();
        if (string.IsNullOrEmpty(text)) {
            return; // No hay texto, no se hace nada
        }
        List<string> lines = [];
        int index = 0;
        while (index < text.Length) {
            // SplitCommaString moves index past each value it reads. The loop ends once the whole
            // text has been consumed.
            lines.Add(SplitCommaString(text, ref index));
        }
        // A separator at the very end leaves no text for the loop to read. Without this step "a,"
        // would load as ["a"] instead of ["a",""].
        if (text[^1] == CommaSeparator) { // Si el último carácter es el separador, hay una línea vacía al final
            lines.Add(string.Empty); // Añade una línea con cadena vacía
        }
        for (int i = 0; i < lines.Count; i++) {
            // Steps run in the reverse order of GetCommaText: the outer quotes come off first,
            // then doubled quotes are restored.
            this.list.Add(UnDoubleQuotes(UnSurroundByQuotes(lines[i])));
        }
    }

    /// <summary>
    /// Elimina el contenido de la colección.
    /// </summary>
    public override void Clear() {
        this.list.Clear();
    }

    /// <summary>
    /// Elimina una cadena de caracteres, en un lugar determinado.
    /// </summary>
    /// <param name="index">Posición.</param>
    public override void Delete(int index) {
        this.list.RemoveAt(index);
    }

    /// <summary>
    /// Carga el contenido de la lista desde un fichero.
    /// </summary>
    /// <param name="fileName">Ruta al fichero.</param>
    public override void LoadFromFile(string fileName) {
        LoadFromFile(fileName, Encoding.UTF8);
    }

    /// <summary>
    /// Carga el contenido de la lista desde un fichero usando una codificación determinada.
    /// </summary>
    /// <param name="fileName">Ruta al fichero.</param>
    /// <param name="encoding">Codificación.</param>
    public override void LoadFromFile(string fileName, Encoding encoding) {
        // The list is emptied before the file is opened. If opening or reading fails, the list
        // stays empty or holds only the lines read so far.
        Clear();
        using FileStream stream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        using TextReader reader = new StreamReader(stream, encoding);
        string? line;
        while ((line = reader.ReadLine()) != null) {
            // ReadLine accepts \n, \r or \r\n and drops them. A final line break does not add an
            // empty line.
            this.list.Add(line);
        }
    }

    /// <summary>
    /// Guarda el contenido de la lista en un fichero.
    /// </summary>
    /// <param name="fileName">Ruta al fichero.</param>
    public override void SaveToFile(string fileName) {
        // The default save encoding is UTF-16 with a byte order mark, while the default load
        // encoding is UTF-8. StreamReader detects the mark by default, so a saved file still loads
        // correctly.
        SaveToFile(fileName, Encoding.Unicode);
    }

    /// <summary>
    /// Guarda el contenido de la lista en un fichero usando una codificación determinada.
    /// </summary>
    /// <param name="fileName">Ruta al fichero.</param>
    /// <param name="encoding">Codificación.</param>
    public override void SaveToFile(string fileName, Encoding encoding) {
        using FileStream stream = new(fileName, FileMode.Create, FileAccess.Write);
        using TextWriter writer = new StreamWriter(stream, encoding);
        for (int index = 0; index < this.list.Count; index++) {
            // WriteLine puts a line break after every line, including the last. Loading the file
            // back gives the same number of lines.
            writer.WriteLine(this.list[index]);
        }
        // Flushing here writes any buffered text before the writer and the stream are disposed.
        writer.Flush();
    }

    /// <summary>
    /// Obtiene un interator con los elementos de la lista.
    /// Es necesario para que funcionen objetos como foreach.
    /// </summary>
    public IEnumerator<string> GetEnumerator() {
        // This returns the List enumerator. Changing the list during a foreach throws
        // InvalidOperationException.
        return this.list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    /// <summary>
    /// Devuelve el contenido textual de la lista.
    /// </summary>
    /// <returns>Contenido textual de la lista.</returns>
    public override string ToString() {
        return Text;
    }
}
