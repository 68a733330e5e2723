using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Brilara.Common.Core.Lists;

/// <summary>
///     Represents a list of key/value pairs. The value can be another dictionary.
/// </summary>
/// <remarks>
///     When querying a "complex value", the subdictionary can be requested indexed by name.
///     Serialization requires unique names for all subdictionaries (including the root one), so
///     it gives a new name to a subdictionary whose name is blank or already taken.
/// </remarks>
public sealed class CobComplexDictionary : CobList, ICobDictionary
{
    /// <summary>
    /// Holds the pairs in order; a complex value is stored here as a pointer string built by
    /// EncodeComplexPointer. It is replaced whenever AllowDuplicatedKeys or CaseSensitiveKey is
    /// set, so no reference to it should be kept outside this class.
    /// </summary>
    private CobDictionary dictionary;

    /// <summary>
    /// Parallel to dictionary: index i holds the nested dictionary for pair i, or null for a simple
    /// value. Every add, insert, replace and delete changes both lists at the same index so that
    /// the counts stay equal.
    /// </summary>
    private readonly List<CobComplexDictionary> objects;
    /// <summary>
    /// Maps each header name in the text being parsed to its line number, so that lookups can start
    /// scanning at that header and not at the top. It takes no duplicate names, so two dictionaries
    /// with the same Name make IndexHeaders throw.
    /// </summary>
    private readonly CobDictionary indexer;

    /// <summary>
    ///     Indicates if the keys of the dictionary are case sensitive or not.
    /// </summary>
    public bool CaseSensitiveKey
    {
        get => dictionary.CaseSensitiveKey;
        private set
        {
            // Setting the option builds a new, empty inner dictionary, so all pairs are lost and
            // the objects list is cleared to match. PopulateObject relies on this and sets the
            // options only after Clear.
            dictionary = new CobDictionary(AllowDuplicatedKeys, value);
            // The null check covers the case where the setter runs before the constructor has
            // created objects.
            objects?.Clear();
        }
    }

    /// <summary>
    ///     Indicates if the keys can be repeated or not.
    /// </summary>
    public bool AllowDuplicatedKeys
    {
        get => dictionary.AllowDuplicatedKeys;
        private set
        {
            // Like the CaseSensitiveKey setter, this empties the dictionary. The new inner
            // dictionary keeps the current case option, which is read from the old dictionary
            // before it is replaced.
            dictionary = new CobDictionary(value, CaseSensitiveKey);
            objects?.Clear();
        }
    }

    /// <summary>
    /// Defines the character that will be used to separate key/value pairs.
    /// </summary>
    /// <exception cref="FormatException">When the value is a separator used for document format</exception>
    public char PairSeparator
    {
        get => dictionary.PairSeparator;
        set {
            // § marks headers, footers, property lines and complex pointers in the serialized
            // text, so a separator equal to it would make those lines impossible to tell apart.
            if (value == CobListConstants.ReservedChar)
                throw new FormatException("The reserved character § cannot be used as a separator");
            dictionary.PairSeparator = value;
        } 
    }

    /// <summary>
    ///     Constructor. Defaults the options to allow duplicated keys and case sensitive key searching.
    /// </summary>
    public CobComplexDictionary()
        : this(true, true)
    {
    }

    /// <summary>
    ///     Number of key/value pairs on the list
    /// </summary>
    public override int Count => dictionary.Count;

    /// <summary>
    ///     The name of the current dictionary
    /// </summary>
    /// <remarks>
    ///     It can be used to track a "Complex value" on the whole Document
    /// </remarks>
    public string Name { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="allowDuplicatedKeys">Indicates if the keys can be repeated or not.</param>
    /// <param name="caseSensitiveKeys">Indicates if the keys of the dictionary are case sensitive or not.</param>
    public CobComplexDictionary(bool allowDuplicatedKeys, bool caseSensitiveKeys)
    {
        // The default constructor passes true, true, matching CobDictionary's own defaults.
        dictionary = new CobDictionary(allowDuplicatedKeys, caseSensitiveKeys);
        objects = new List<CobComplexDictionary>();
        // This is case-sensitive and takes no duplicates, because header names must match exactly
        // and each one may appear only once.
        indexer = new CobDictionary(false, true);
    }

    /// <summary>
    ///     Finds a key on the list and returns if it exists or not.
    /// </summary>
    /// <param name="key">The key you want to check if exists.</param>
    public bool KeyExists(string key)
    {
        return dictionary.KeyExists(key);
    }

    /// <summary>
    ///     Checks if a given key is valid.
    /// </summary>
    /// <param name="key">The key that will be checked.</param>
    /// <exception cref="ArgumentNullException">Raised when the key is empty.</exception>
    /// <exception cref="ArgumentException">Raised when the key contains an invalid character.</exception>
    public void CheckKey(string key)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException(nameof(key), "The key cannot be empty");

        // A key holding the separator would split at the wrong place when the serialized line is
        // read back, because DecodeKeyValue cuts at the first separator.
        if (key.IndexOf(PairSeparator, StringComparison.Ordinal) > -1)
            throw new ArgumentException("The key cannot contain a pair separator", nameof(key));

        // This check is stricter than the one in CobDictionary. Any § in a key is refused, so a
        // key line can never look like a header, footer or property line.
        if (key.IndexOf(CobListConstants.ReservedChar, StringComparison.Ordinal) > -1)
            throw new ArgumentException("The key cannot contain the reserved character §", nameof(key));
    }


    /// <summary>
    ///     Adds a key/value pair to the list of pairs.
    /// </summary>
    /// <param name="key">The key about the value.</param>
    /// <param name="value">The value of the key/value pair.</param>
    public void AddPair(string key, string value)
    {
        CheckKey(key);

        dictionary.AddPair(key, value);
        // This null is the slot that marks pair i as simple. It must be added even for simple
        // values so the two lists stay aligned.
        objects.Add(null);
    }

    /// <summary>
    ///     Adds a key with a new complex value to the list of pairs.
    /// </summary>
    /// <param name="key">The key about the complex value.</param>
    /// <param name="value">The defined dictionary.</param>
    public void AddPair(string key, CobComplexDictionary value)
    {
        CheckKey(key);

        // This overload throws FormatException, while InsertPair and ReplaceValue throw
        // ArgumentNullException for the same null input.
        if (value == null)
            throw new FormatException("The value of a complex value cannot be null");

        // The pair's value is the pointer text, so Values returns this pointer and not the nested
        // content. The nested object itself is kept only in objects.
        dictionary.AddPair(key, EncodeComplexPointer(value.Name));
        objects.Add(value);
    }

    /// <summary>
    ///     Adds a key/value pair to the list of pairs defining if the value is
    ///     a simple one or a complex one.
    /// </summary>
    /// <param name="key">The key about the value.</param>
    /// <param name="value">The value of the key/value pair.</param>
    /// <param name="complex">Indicates if the "value" is a complex value or a simple one.</param>
    /// <remarks>
    ///     In the case that the value is a complex one, it shall be serialized first.
    /// </remarks>
    public void AddPair(string key, string value, bool complex)
    {
        if (!complex)
        {
            AddPair(key, value);
        }
        else
        {
            // The string is parsed as full serialized text. Its root header name becomes the Name
            // of the new nested dictionary.
            var complexValue = new CobComplexDictionary { Text = value };
            AddPair(key, complexValue);
        }
    }

    /// <summary>
    ///     Inserts a key/value pair to the list of keys at the indicated position.
    /// </summary>
    /// <param name="key">The key about the value.</param>
    /// <param name="value">The value of the key/value pair.</param>
    /// <param name="index">The index of the key/value pair</param>
    public void InsertPair(string key, string value, int index)
    {
        CheckKey(key);

        dictionary.InsertPair(key, value, index);
        // If dictionary.InsertPair throws, for example on an index out of range, objects is not
        // changed, so the two lists stay aligned.
        objects.Insert(index, null);
    }

    /// <summary>
    ///     Inserts a key with a new complex value to the list of pairs at the indicated position.
    /// </summary>
    /// <param name="key">The key about the complex value.</param>
    /// <param name="value">The defined dictionary.</param>
    /// <param name="index">The index of the key/value pair</param>
    public void InsertPair(string key, CobComplexDictionary value, int index)
    {
        CheckKey(key);

        if (value == null)
            throw new ArgumentNullException(nameof(value), "The value of a complex value cannot be null");

        dictionary.InsertPair(key, EncodeComplexPointer(value.Name), index);
        objects.Insert(index, value);
    }

    /// <summary>
    ///     Inserts a key/value pair to the list of pairs defining if the value is
    ///     a simple one or a complex one.
    /// </summary>
    /// <param name="key">The key about the value.</param>
    /// <param name="value">The value of the key/value pair.</param>
    /// <param name="complex">Indicates if the "value" is a complex value or a simple one.</param>
    /// <param name="index">The index of the key/value pair</param>
    /// <remarks>
    ///     In the case that the value is a complex one, it shall be serialized first.
    /// </remarks>
    public void InsertPair(string key, string value, bool complex, int index)
    {
        if (!complex)
        {
            InsertPair(key, value, index);
        }
        else
        {
            var complexValue = new CobComplexDictionary { Text = value };
            InsertPair(key, complexValue, index);
        }
    }

    /// <summary>
    ///     Returns the index of a given key on the list, in case it doesn't exist it returns -1.
    /// </summary>
    /// <param name="key">The key about you want the index to.</param>
    /// <returns>Returns the index of the key. If this doesn't exist, returns -1.</returns>
    public int GetKeyIndex(string key)
    {
        return dictionary.GetKeyIndex(key);
    }

    /// <summary>
    ///     Replaces the value of an existing key with a new one.
    /// </summary>
    /// <param name="key">The key that will be replaced.</param>
    /// <param name="value">The new value for that key.</param>
    public void ReplaceValue(string key, string value)
    {
        CheckKey(key);

        int indexInList = GetKeyIndex(key);
        if (indexInList == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(key), "Key doesn't exist");

        // The objects slot is cleared before the value is replaced, so IsKeyComplex reports false
        // for the new simple value.
        objects[indexInList] = null;
        dictionary.ReplaceValue(value, indexInList);
    }

    /// <summary>
    ///     Replaces the value of an existing key. The value is a new complex
    ///     value.
    /// </summary>
    /// <param name="key">The key that will be replaced.</param>
    /// <param name="value">The new value for that key. An object that will contain a complex structure.</param>
    public void ReplaceValue(string key, CobComplexDictionary value)
    {
        CheckKey(key);

        int indexInList = GetKeyIndex(key);
        if (indexInList == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(key), "Key doesn't exist");

        // The null check runs before anything is written, so a null value leaves both lists
        // unchanged.
        objects[indexInList] = value ?? throw new ArgumentNullException(nameof(value), "The value of a complex value cannot be null");
        dictionary.ReplaceValue(EncodeComplexPointer(value.Name), indexInList);
    }

    /// <summary>
    ///     Replaces the value of an existing key defining if it is a
    ///     complex or a simple value.
    /// </summary>
    /// <param name="key">The key that will be replaced.</param>
    /// <param name="value">The new value for that key.</param>
    /// <param name="complex">Indicates if the "value" is a complex value or a simple one.</param>
    /// <remarks>
    ///     In the case that the value is a complex one, it shall be serialized first.
    /// </remarks>
    public void ReplaceValue(string key, string value, bool complex)
    {
        if (!complex)
        {
            ReplaceValue(key, value);
        }
        else
        {
            var complexValue = new CobComplexDictionary { Text = value };
            ReplaceValue(key, complexValue);
        }
    }

    /// <summary>
    ///     Encodes a reference to a complex value.
    /// </summary>
    /// <param name="name">The name of the complex value that is referenced.</param>
    /// <returns>The value that references a complex element.</returns>
    private static string EncodeComplexPointer(string name)
    {
        // For example, the name "a" gives "{ *§* a *§* }". DecodeComplexPointer only accepts a
        // string with exactly this prefix at the start and this suffix at the very end.
        return CobListConstants.ExternalBegin + name + CobListConstants.ExternalEnd;
    }

    /// <summary>
    ///     Extract the name of a refereced value on the document text.
    /// </summary>
    /// <param name="encoded">The value that references a complex element.</param>
    /// <returns>The name of the complex value that is referenced.</returns>
    private static string DecodeComplexPointer(string encoded)
    {
        if (string.IsNullOrEmpty(encoded))
            return null;
        var startPos = encoded.IndexOf(CobListConstants.ExternalBegin, StringComparison.Ordinal);
        var endPos = encoded.IndexOf(CobListConstants.ExternalEnd, StringComparison.Ordinal);
        // The suffix check uses the first place the suffix occurs. A name that itself contains "
        // *§* }" therefore fails to decode, and the value is read back as a simple string.
        if (startPos == 0 && endPos == encoded.Length - CobListConstants.ExternalEnd.Length)
        {
            // For example, "{ *§* a *§* }" has length 13; taking away 6 for the prefix and 6 for
            // the suffix leaves 1 character, "a".
            return encoded.Substring(CobListConstants.ExternalBegin.Length, encoded.Length - CobListConstants.ExternalBegin.Length - CobListConstants.ExternalEnd.Length);
        }

        return null;
    }

    /// <summary>
    ///     Defines a footer that identifies the insertion of a new dictionary
    ///     in the element.
    /// </summary>
    /// <param name="name">The name of the new embedded dictionary.</param>
    /// <returns>The complex value footer.</returns>
    private static string EncodeFooter(string name)
    {
        // A footer uses two § marks and a header uses one, so a footer never matches the header
        // test.
        return CobListConstants.ObjectEndBegin + name + CobListConstants.ObjectEndEnd;
    }

    /// <summary>
    ///     Returns the name of a complex value from the footer.
    /// </summary>
    /// <param name="encoded">The value of the footer of the complex value.</param>
    /// <returns>The name of the complex value that ends there.</returns>
    private static string DecodeFooter(string encoded)
    {
        if (string.IsNullOrEmpty(encoded))
            return null;
        var startPos = encoded.IndexOf(CobListConstants.ObjectEndBegin, StringComparison.Ordinal);
        var endPos = encoded.IndexOf(CobListConstants.ObjectEndEnd, StringComparison.Ordinal);
        if (startPos == 0 && endPos == encoded.Length - CobListConstants.ObjectEndEnd.Length)
        {
            return encoded.Substring(CobListConstants.ObjectEndBegin.Length, encoded.Length - CobListConstants.ObjectEndBegin.Length - CobListConstants.ObjectEndEnd.Length);
        }

        return null;
    }

    /// <summary>
    ///     Defines a header that identifies the insertion of a new dictionary
    ///     in the element.
    /// </summary>
    /// <param name="name">The name of the new embedded dictionary.</param>
    /// <returns>The complex value header.</returns>
    private static string EncodeHeader(string name)
    {
        return CobListConstants.ObjectBegin + name + CobListConstants.ObjectEnd;
    }

    /// <summary>
    ///     Returns the name of a complex value from the header.
    /// </summary>
    /// <param name="encoded">The value of the header of the complex value.</param>
    /// <returns>The name of the complex value that begins there.</returns>
    private static string DecodeHeader(string encoded)
    {
        if (string.IsNullOrEmpty(encoded))
            return null;
        var startPos = encoded.IndexOf(CobListConstants.ObjectBegin, StringComparison.Ordinal);
        var endPos = encoded.IndexOf(CobListConstants.ObjectEnd, StringComparison.Ordinal);
        if (startPos == 0 && endPos == encoded.Length - CobListConstants.ObjectEnd.Length)
        {
            return encoded.Substring(CobListConstants.ObjectBegin.Length, encoded.Length - CobListConstants.ObjectBegin.Length - CobListConstants.ObjectEnd.Length);
        }

        return null;
    }

    /// <summary>
    ///     Returns if a given value is a header or not.
    /// </summary>
    /// <param name="value">The value to check</param>
    /// <returns>If the value is a header or not.</returns>
    private static bool IsHeader(string value)
    {
        if (string.IsNullOrEmpty(value))
            return false;
        var startPos = value.IndexOf(CobListConstants.ObjectBegin, StringComparison.Ordinal);
        var endPos = value.IndexOf(CobListConstants.ObjectEnd, StringComparison.Ordinal);
        // This is the same pattern test as DecodeHeader. Both must stay in step, because the parse
        // uses IsHeader and DecodeHeader together.
        return startPos == 0 && endPos == value.Length - CobListConstants.ObjectEnd.Length;
    }

    /// <summary>
    ///     Returns if a given value is a footer or not.
    /// </summary>
    /// <param name="value">The value to check</param>
    /// <returns>If the value is a footer or not.</returns>
    private static bool IsFooter(string value)
    {
        if (string.IsNullOrEmpty(value))
            return false;
        var startPos = value.IndexOf(CobListConstants.ObjectEndBegin, StringComparison.Ordinal);
        var endPos = value.IndexOf(CobListConstants.ObjectEndEnd, StringComparison.Ordinal);
        return startPos == 0 && endPos == value.Length - CobListConstants.ObjectEndEnd.Length;
    }

    /// <summary>
    ///     Indicates if a given string is a key/value pair.
    /// </summary>
    /// <param name="encoded">The string to check.</param>
    /// <param name="pairSeparator">The key/value pair separator.</param>
    /// <returns>If the string is a key/value pair or not.</returns>
    private static bool IsKeyValue(string encoded, char pairSeparator)
    {
        if (string.IsNullOrEmpty(encoded))
            return false;
        if (IsHeader(encoded))
            return false;
        if (IsFooter(encoded))
            return false;
        // The separator must appear after position 0, so a line with an empty key is skipped. A
        // line starting with § is a property line, not a pair.
        return encoded.IndexOf(pairSeparator, StringComparison.Ordinal) > 0 && encoded[0] != CobListConstants.ReservedChar;
    }

    /// <summary>
    ///     Indicates if a key defines a complex value or a simple one.
    /// </summary>
    /// <param name="key">The key to identify</param>
    /// <returns>If the key refers to a complex value or a simple one.</returns>
    public bool IsKeyComplex(string key)
    {
        int keyIndex = GetKeyIndex(key);

        if (keyIndex == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(key), "Key doesn't exist");

        // This is true only when a nested dictionary is stored at that index, whatever the value
        // string looks like.
        return objects[keyIndex] != null;
    }

    /// <summary>
    ///     Indicates if a key defines a complex value or a simple one.
    /// </summary>
    /// <param name="index">The index of the key to identify</param>
    /// <returns>If the key refers to a complex value or a simple one.</returns>
    public bool IsKeyComplex(int index)
    {
        // Only -1 is checked here. Other out-of-range values throw from the list indexer.
        if (index == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(index), "The index is out of range.");

        return objects[index] != null;
    }

    /// <summary>
    ///     Clears the content of the complex dictionary
    /// </summary>
    public override void Clear()
    {
        // Both lists are cleared together to keep them the same length.
        objects.Clear();
        dictionary.Clear();
    }

    /// <summary>
    ///     Deletes a key/value pair given the index of the key.
    /// </summary>
    /// <param name="index">The index of the key that will be deleted.</param>
    public override void Delete(int index)
    {
        // objects is changed first. An invalid index throws there, before dictionary is touched.
        objects.RemoveAt(index);
        dictionary.Delete(index);
    }

    /// <summary>
    ///     Deletes a key/value pair given the key.
    /// </summary>
    /// <param name="key">The key within that key/value pair that will be deleted.</param>
    public void Delete(string key)
    {
        int index = GetKeyIndex(key);
        if (index == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(key), "Key doesn't exist");

        Delete(index);
    }

    /// <summary>
    ///     A list of all the keys on the document.
    /// </summary>
    public IList<string> Keys => dictionary.Keys;

    /// <summary>
    ///     A list of all the values on the document. In the case of a
    ///     complex value the list will return the name of the complex
    ///     value.
    /// </summary>
    public IList<string> Values => dictionary.Values;

    /// <summary>
    ///     A list of all the complex values on the dictionary.
    /// </summary>
    public IList<CobComplexDictionary> Objects => objects.AsReadOnly();

    /// <summary>
    /// Comma text for this class is the same as the full serialized form. It is not CSV.
    /// </summary>
    public override string CommaText
    {
        get => Text;
        set => Text = value;
    }

    /// <summary>
    ///     Saves the data to a given file, using UTF8 encoding by default.
    /// </summary>
    /// <param name="fileName">The file where the document will be saved.</param>
    public override void SaveToFile(string fileName)
    {
        SaveToFile(fileName, Encoding.UTF8);
    }

    /// <summary>
    ///     Loads the data from a given file, using the UTF8 encoding by default.
    /// </summary>
    /// <param name="fileName">The file where the document is.</param>
    public override void LoadFromFile(string fileName)
    {
        LoadFromFile(fileName, Encoding.UTF8);
    }

    /// <summary>
    ///     Loads the data from a given file, using a given encoding.
    /// </summary>
    /// <param name="fileName">The file to load the data from.</param>
    /// <param name="encoding">The encoding to use.</param>
    public override void LoadFromFile(string fileName, Encoding encoding)
    {
        using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        using TextReader reader = new StreamReader(stream, encoding);
        Text = reader.ReadToEnd();
    }

    /// <summary>
    ///     Saves the data to a given file, using a selected encoding.
    /// </summary>
    /// <param name="fileName">The file to save the data into.</param>
    /// <param name="encoding">The encoding to use.</param>
    public override void SaveToFile(string fileName, Encoding encoding)
    {
        // Create truncates any existing file.
        using var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        using TextWriter writer = new StreamWriter(stream, encoding);
        writer.Write(Text);
        writer.Flush();
    }

    /// <summary>
    ///     Serialized the data on the dictionary in the same format used
    ///     for serialization files.
    ///     Returns the same value as the property Text.
    /// </summary>
    /// <returns>The serialized data</returns>
    public override string ToString()
    {
        return Text;
    }

    /// <summary>
    ///     Deserialized a value from the given string.
    /// </summary>
    /// <param name="value">The serialized data</param>
    public void FromString(string value)
    {
        Text = value;
    }

    /// <summary>
    ///     Returns the string value of a specific simple value.
    /// </summary>
    /// <param name="key">The key of the key/value pair.</param>
    /// <returns>The value of the key/value pair identified by that key.</returns>
    public string GetSimpleValue(string key)
    {
        return dictionary.GetValue(key);
    }

    /// <summary>
    ///     Returns the complex value of a specific complex value
    /// </summary>
    /// <param name="key">The key of the key/value pair.</param>
    /// <returns>The value of the key/value pair identified by that key.</returns>
    public CobComplexDictionary GetComplexValue(string key)
    {
        var index = GetKeyIndex(key);
        // A key that is missing gives -1, which makes the list indexer throw
        // ArgumentOutOfRangeException. A simple key returns null.
        return objects[index];
    }

    /// <summary>
    ///     Gets a simple value from the dictionary
    /// </summary>
    /// <param name="index">The index requested</param>
    /// <returns>The value of the dictionary at the requested position</returns>
    public string GetSimpleValue(int index)
    {
        return Values[index];
    }

    /// <summary>
    ///     Gets a complex value from the dictionary
    /// </summary>
    /// <param name="index">The index requested</param>
    /// <returns>The value of the dictionary at the requested position</returns>
    public CobComplexDictionary GetComplexValue(int index)
    {
        return Objects[index];
    }

    /// <summary>
    ///     Gets a complex value from the dictionary
    /// </summary>
    /// <param name="name">The name of the complex element requested</param>
    /// <returns>The value of the dictionary with the requested name</returns>
    public CobComplexDictionary GetComplexElementByName(string name)
    {
        CobComplexDictionary result = null;
        foreach (var comp in Objects)
        {
            // The first match wins.
            if (comp != null && comp.Name == name)
            {
                result = comp;
                break;
            }
        }

        return result;
    }

    /// <summary>
    ///     Returns the dictionary in serialized form.
    /// </summary>
    /// <remarks>
    ///     The value of the "Text" property returns a serialized version
    ///     of the dictionary, including information to re-create the
    ///     complex values in the list.
    ///     When assigning a value to this property, the dictionary is
    ///     re-created based on the serialized version.
    /// </remarks>
    public override string Text
    {
        get => GetText();
        set => SetText(value);
    }

    /// <summary>
    ///     Retrieves the serialized version of a dictionary using
    ///     options CaseSensitiveKeys, AllowDuplicatedKeys and
    ///     PairSeparator
    /// </summary>
    /// <returns>The serialized data.</returns>
    private string GetText()
    {
        CobStringList builder = new CobStringList();

        ProcessObjectToText(this, builder);

        return builder.Text;
    }

    /// <summary>
    ///     Processes a complex dictionary to serialize it. Adds all the information to be serialized.
    /// </summary>
    /// <param name="obj">The complex dictionary to serialize.</param>
    /// <param name="builder">The buffer where the serialization will keep its values.</param>
    /// <exception cref="ArgumentNullException">CobStringList cannot be null</exception>
    /// <exception cref="ArgumentNullException">CobComplexDictionary cannot be null</exception>
    public static void ProcessObjectToText(CobComplexDictionary obj, CobStringList builder)
    {
        if (builder == null) throw new ArgumentNullException(nameof(builder), "The string builder cannot be null.");

        if (obj == null)
            throw new ArgumentNullException(nameof(obj), "The complex dictionary cannot be null.");

        List<CobComplexDictionary> complexValues = new List<CobComplexDictionary>();

        // Every block needs a name, because the header, footer and pointers all refer to it.
        if (string.IsNullOrWhiteSpace(obj.Name)) obj.Name = Guid.NewGuid().ToString();

        builder.Add(EncodeHeader(obj.Name));
        // The option lines come straight after the header. GetProperty finds them by their prefix
        // only while it is inside that block.
        builder.Add(CobListConstants.MarkDuplicatedKeys + Convert.ToString(obj.AllowDuplicatedKeys, CultureInfo.InvariantCulture));
        builder.Add(CobListConstants.MarkCaseSensitive + Convert.ToString(obj.CaseSensitiveKey, CultureInfo.InvariantCulture));
        builder.Add(CobListConstants.MarkPairSeparator + Convert.ToString(obj.PairSeparator, CultureInfo.InvariantCulture));

        for (var i = 0; i < obj.Count; i++)
        {
            // A complex value is written as key, separator, then its pointer text. The nested
            // content is written as a separate block after this one.
            if (obj.IsKeyComplex(i))
            {
                // The nested dictionary is taken from its own slot and the pointer is written from
                // its current Name. A blank name, or one that a header or pointer already written
                // uses, is replaced, because the parser finds each block by a unique name.
                CobComplexDictionary child = obj.GetComplexValue(i);
                string header = EncodeHeader(child.Name);
                string pointer = EncodeComplexPointer(child.Name);
                if (string.IsNullOrWhiteSpace(child.Name) || builder.Any(line => line == header || line.EndsWith(pointer, StringComparison.Ordinal)))
                {
                    child.Name = Guid.NewGuid().ToString();
                    pointer = EncodeComplexPointer(child.Name);
                }
                builder.Add(obj.Keys[i] + obj.PairSeparator + pointer);
                complexValues.Add(child);
            }
            else
                builder.Add(obj.Keys[i] + obj.PairSeparator + obj.Values[i]);
        }

        builder.Add(EncodeFooter(obj.Name));
        // A blank line separates the blocks. The parser ignores it because it is not a pair.
        builder.Add(string.Empty);

        if (complexValues.Count <= 0)
            return;

        // Child blocks are written depth-first after the parent's footer, so the root block always
        // comes first. GetRootName relies on this order.
        for (var i = 0; i < complexValues.Count; i++)
            ProcessObjectToText(complexValues[i], builder);
    }


    /// <summary>
    ///     Sets an index on every header on the text list.
    /// </summary>
    /// <param name="list">The list of serialized values.</param>
    private void IndexHeaders(CobStringList list)
    {
        for (var i = 0; i < list.Count; i++)
        {
            if (!IsHeader(list[i]))
                continue;
            // Each header name is mapped to its line number. For example, a header on line 7
            // stores "7". A repeated name throws, because indexer takes no duplicates.
            indexer.AddPair(DecodeHeader(list[i]), i.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    ///     Rebuilds a dictionary from a serialized version of a possible dictionary.
    /// </summary>
    /// <param name="value">The serialized version of the dictionary.</param>
    private void SetText(string value)
    {
        CobStringList list = new CobStringList { Text = value };

        // The index from any earlier parse must be cleared, or stale names would clash or point to
        // the wrong lines.
        indexer.Clear();
        IndexHeaders(list);

        // The first header is taken as the root. Text with no header gives null, and the parse
        // then finds no content.
        string rootName = GetRootName(list);

        PopulateObject(this, list, rootName);
    }

    /// <summary>
    ///     Returns the name of the root element on a serialized dictionary.
    /// </summary>
    /// <param name="list">The string list that contains the serialized data.</param>
    /// <returns>The name of the header of the root value.</returns>
    private static string GetRootName(CobStringList list)
    {
        string name = null;
        for (var i = 0; i < list.Count; ++i)
        {
            var header = DecodeHeader(list[i]);
            if (header != null)
            {
                name = header;
                break;
            }
        }

        return name;
    }

    /// <summary>
    ///     Populates an object from a string list
    /// </summary>
    /// <param name="obj">The complex dictionary to populate.</param>
    /// <param name="list">The serialized data.</param>
    /// <param name="name">The name of the dictionary to read from the serialized data.</param>
    private void PopulateObject(CobComplexDictionary obj, CobStringList list, string name)
    {
        obj.Clear();

        obj.Name = name;

        // Setting these options rebuilds the inner dictionary. They must be applied before any
        // pair is added, or the pairs would be wiped.
        obj.AllowDuplicatedKeys = GetPropertyDuplicated(list, name);
        obj.CaseSensitiveKey = GetPropertyCaseSensitive(list, name);
        // The separator is applied last because the option setters above replace the inner
        // dictionary, and a new dictionary starts with '='.
        obj.PairSeparator = GetPropertyPairSeparator(list, name);

        var listDictionary = GetDictionaryContent(list, name, obj.PairSeparator);

        for (var i = 0; i < listDictionary.Count; ++i)
        {
            string key = DecodeKeyValue(listDictionary[i], out var value, obj.PairSeparator);
            if (IsEncodedValueComplex(value, out var subName))
            {
                var subObj = new CobComplexDictionary();
                // The nested block is read in full, by recursion, before it is attached, so a
                // pointer to an unknown name gives an empty child that takes that name.
                PopulateObject(subObj, list, subName);
                obj.AddPair(key, subObj);
            }
            else
            {
                obj.AddPair(key, value);
            }
        }
    }

    /// <summary>
    ///     Indicates if a value is a complex one and returns the name.
    /// </summary>
    /// <param name="encoded">The value that could be a complex one.</param>
    /// <param name="name">The name of the complex value.</param>
    /// <returns>If it is a complex value or not.</returns>
    private static bool IsEncodedValueComplex(string encoded, out string name)
    {
        name = null;

        if (string.IsNullOrEmpty(encoded))
            return false;

        name = DecodeComplexPointer(encoded);

        return name != null;
    }

    /// <summary>
    ///     Decodes a serialized key/value pair from a given string.
    /// </summary>
    /// <param name="encoded">The string that could have a key/value pair.</param>
    /// <param name="value">the value from that key/value pair.</param>
    /// <param name="separator">The separator used for that key/value pair.</param>
    /// <returns>The key of the key/value pair.</returns>
    /// <exception cref="ArgumentException">Raised when the encoded value is not a key/value pair.</exception>
    private static string DecodeKeyValue(string encoded, out string value, char separator)
    {
        if (encoded == null)
            encoded = string.Empty;
        var pos = encoded.IndexOf(separator, StringComparison.Ordinal);
        if (pos < 0)
            throw new ArgumentException("The string is not a valid key/value pair!", nameof(encoded));
        // This cuts at the first separator, so the value can itself contain separators. For
        // example, "a=b=c" gives key "a" and value "b=c".
        value = encoded[(pos + 1)..];
        return encoded[..pos];
    }

    /// <summary>
    ///     Gets the list of serialized key/value pairs that are nested on the a given dictionary.
    /// </summary>
    /// <param name="list">The serialized dictionary.</param>
    /// <param name="name">The name to filter.</param>
    /// <param name="separator">The key/value pair separator.</param>
    /// <returns>The serialized key/value pairs of the named dictionary.</returns>
    private CobStringList GetDictionaryContent(CobStringList list, string name, char separator)
    {
        CobStringList retVal = new CobStringList();
        bool found = false;

        // The scan starts at the header line taken from indexer. An unknown name starts at 0, and
        // no lines are collected because the matching header is never found.
        for (int i = GetIndexOf(name); i < list.Count; ++i)
        {
            // The name is tested against both the header and the footer, so lines of other blocks
            // that come later are never taken in.
            if (IsHeader(list[i]) && DecodeHeader(list[i]) == name)
            {
                found = true;
            }
            else if (IsFooter(list[i]) && DecodeFooter(list[i]) == name)
            {
                break;
            }
            else if (IsKeyValue(list[i], separator))
            {
                if (found)
                    retVal.Add(list[i]);
            }
        }

        return retVal;
    }

    /// <summary>
    ///     Gets the pair separator of the serialized text
    /// </summary>
    /// <param name="list">The serialized text</param>
    /// <param name="name">The name of the dictionary.</param>
    /// <returns>The pair separator character</returns>
    private char GetPropertyPairSeparator(CobStringList list, string name)
    {
        try
        {
            var separator = GetProperty(list, name, CobListConstants.MarkPairSeparator);
            // An empty or missing value falls back to '='. Only the first character of the value
            // is used.
            return string.IsNullOrEmpty(separator) ? CobListConstants.DefaultKeyValueSeparator : separator[0];
        }
        catch (ArgumentException)
        {
            // GetProperty throws ArgumentException on this path for a null list.
            return CobListConstants.DefaultKeyValueSeparator;
        }
    }

    /// <summary>
    ///     Gets the table's case-sensitive flag
    /// </summary>
    /// <param name="list">Te serialized text</param>
    /// <param name="name">The name of the dictionary.</param>
    /// <returns>True, False</returns>
    private bool GetPropertyCaseSensitive(CobStringList list, string name)
    {
        try
        {
            // A missing property gives null, and Convert.ToBoolean(null) returns false, not the
            // default. Only text that is present but cannot be parsed falls back to true.
            return Convert.ToBoolean(
                GetProperty(list, name, CobListConstants.MarkCaseSensitive), CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return true;
        }
    }

    /// <summary>
    ///     Gets the table's duplicated flag
    /// </summary>
    /// <param name="list">Te serialized text</param>
    /// <param name="name">The name of the dictionary.</param>
    /// <returns>True, False</returns>
    private bool GetPropertyDuplicated(CobStringList list, string name)
    {
        try
        {
            return Convert.ToBoolean(
                GetProperty(list, name, CobListConstants.MarkDuplicatedKeys), CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return true;
        }
    }

    /// <summary>
    /// Returns the line of the named header, or 0 when the name is not indexed, so that callers
    /// then scan from the top.
    /// </summary>
    private int GetIndexOf(string name)
    {
        int result = 0;
        for (int i = 0; i < indexer.Count; i++)
        {
            if (indexer.Keys[i].Equals(name, StringComparison.Ordinal))
            {
                result = Convert.ToInt32(indexer.Values[i], CultureInfo.InvariantCulture);
                break;
            }
        }
        return result;
    }

    private string GetProperty(CobStringList list, string name, string property)
    {
        string retval = null;
        bool found = false;

        for (int i = GetIndexOf(name); i < list.Count; ++i)
        {
            if (IsHeader(list[i]) && name == DecodeHeader(list[i]))
            {
                found = true;
            }
            else if (IsFooter(list[i]) && name == DecodeFooter(list[i]))
            {
                break;
            }
            else if (list[i].TrimStart().IndexOf(property, StringComparison.Ordinal) == 0)
            {
                if (found)
                {
                    // The value is not trimmed: a tab or space pair separator is the value itself.
                    retval = list[i].TrimStart()[property.Length..];
                    break;
                }
            }
        }

        return retval;
    }
}
