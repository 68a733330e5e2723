using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brilara.Common.Core.Lists;

/// <summary>
///     Represents a list of key/value pairs
/// </summary>
public sealed class CobDictionary : CobList, ICobDictionary
{
    /// <summary>
    ///     Indicates if the keys of the dictionary are case sensitive or not.
    /// </summary>
    public bool CaseSensitiveKey { get; }

    /// <summary>
    ///     Indicates if the keys can be repeated or not.
    /// </summary>
    public bool AllowDuplicatedKeys { get; }

    /// <summary>
    ///     Defines the character that will be used to separate key/value pairs.
    /// </summary>
    public char PairSeparator { get; set; }

    private readonly List<string> keys;
    private readonly List<string> values;

    /// <summary>
    ///     Constructor. By defauly allows duplicated keys and is Case Sensitive.
    /// </summary>
    public CobDictionary()
        : this(true, true)
    {
    }


    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="allowDuplicatedKeys">Indicates if the keys can be repeated or not.</param>
    /// <param name="caseSensitiveKeys">Indicates if the keys of the dictionary are case sensitive or not.</param>
    public CobDictionary(bool allowDuplicatedKeys, bool caseSensitiveKeys)
    {
        keys = new List<string>();
        values = new List<string>();

        CaseSensitiveKey = caseSensitiveKeys;
        AllowDuplicatedKeys = allowDuplicatedKeys;

        PairSeparator = CobListConstants.DefaultKeyValueSeparator;
        CommaSeparator = CobListConstants.DefaultCommaSeparator;
    }
        
    /// <summary>
    ///     Number of key/value pairs on the list
    /// </summary>
    public override int Count => GetCount();

    /// <summary>
    ///     Gets the number of key/value pairs in the list
    /// </summary>
    /// <returns>The number of key/value pairs.</returns>
    private int GetCount()
    {
        return keys.Count;
    }

    /// <summary>
    ///     Clears all the values in the dictionary.
    /// </summary>
    public override void Clear()
    {
        keys.Clear();
        values.Clear();
    }

    /// <summary>
    ///     Checks if there are duplicated keys or not.
    /// </summary>
    /// <param name="key">The key to check for duplication.</param>
    /// <param name="index">The index to ignore.</param>
    /// <exception cref="ArgumentException">Raised when the dirctionary cannot contain duplicates.</exception>
    private void CheckDuplicated(string key, int index = CobListConstants.NoIndex)
    {
        if (AllowDuplicatedKeys)
            return;

        // With case-insensitive keys, "A" and "a" count as duplicates here.
        var i = GetKeyIndex(key);
        // index is the position that is allowed to match, so a key may be replaced by itself.
        if (i >= 0 && index != i)
            throw new ArgumentException("The key already exists on the list.", nameof(key));
    }

    /// <summary>
    ///     Gets the index of the key in the dictionary.
    /// </summary>
    /// <param name="key">The key that will looked up.</param>
    /// <returns>The index of the key</returns>
    public int GetKeyIndex(string key)
    {
        if (key == null)
            key = string.Empty;
        // A null key is searched as the empty string. That never matches, because CheckKey refuses
        // empty keys.
        return keys.FindIndex(x => x.Equals(key, CaseSensitiveKey ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    ///     Returns the value of a key.
    /// </summary>
    /// <param name="key">The key to find in the dictionary</param>
    /// <returns>The value of the key</returns>
    public string GetValue(string key)
    {
        // A missing key gives index -1, so this throws ArgumentOutOfRangeException and does not
        // return null.
        return Values[GetKeyIndex(key)];
    }

    /// <summary>
    ///     Returns if the dictionary has a given key or not.
    /// </summary>
    /// <param name="key">The key we are looking for</param>
    /// <returns>true if the key exists, false otherwise.</returns>
    public bool KeyExists(string key)
    {
        return GetKeyIndex(key) >= 0;
    }

    /// <summary>
    ///     Deletes a key/value pair given the index of the key.
    /// </summary>
    /// <param name="index">The index of the key that will be deleted.</param>
    public override void Delete(int index)
    {
        keys.RemoveAt(index);
        values.RemoveAt(index);
    }

    /// <summary>
    ///     Deletes a key/value pair given the key.
    /// </summary>
    /// <param name="key">The key within that key/value pair that will be deleted.</param>
    public void Delete(string key)
    {
        var index = GetKeyIndex(key);
        if (index == CobListConstants.NoIndex) throw new ArgumentOutOfRangeException(nameof(key), "Key doesn't exist");

        Delete(index);
    }

    /// <summary>
    ///     Checks if a given key is valid.
    /// </summary>
    /// <param name="key">The key that will be checked.</param>
    /// <exception cref="ArgumentNullException">Raised when the key is empty.</exception>
    /// <exception cref="ArgumentException">Raised when the key contains an invalid character.</exception>
    private void CheckKey(string key)
    {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException(nameof(key), "The key cannot be empty!");
        if (key.Contains(PairSeparator, StringComparison.Ordinal))
            throw new ArgumentException(@"A key cannot contain the character '" + PairSeparator + @"'!", nameof(key));
        // These parts of the header pattern are refused so that a key can never start a line that
        // the complex format would read as a header.
        if (key.Contains(CobListConstants.ObjectBegin, StringComparison.Ordinal))
            throw new ArgumentException(@"A key cannot contain the character '<§- '!", nameof(key));
        if (key.Contains(CobListConstants.ObjectEnd, StringComparison.Ordinal))
            throw new ArgumentException(@"A key cannot contain the character ' -§>'!", nameof(key));
        // Only a leading space is refused. Other whitespace is allowed.
        if (key.IndexOf(@" ", StringComparison.Ordinal) == 0)
            throw new ArgumentException(@"A key cannot begin with empty spaces!", nameof(key));
    }

    /// <summary>
    ///     Adds a key/value pair to the list of pairs.
    /// </summary>
    /// <param name="key">The key about the value.</param>
    /// <param name="value">The value of the key/value pair.</param>
    public void AddPair(string key, string value)
    {
        CheckKey(key);

        if (value == null)
            value = string.Empty;

        CheckDuplicated(key);

        keys.Add(key);
        values.Add(value);
    }

    /// <summary>
    ///     Adds a key/value encoded pair to the dictionary.
    /// </summary>
    /// <param name="pair">The key/value pair to add to the dictionary list.</param>
    public void AddPair(string pair)
    {
        var key = SeparateKeyValue(pair, out var value);
        AddPair(key, value);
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

        if (value == null)
            value = string.Empty;

        // The duplicate check runs before the insert. An invalid index still throws from
        // List.Insert after the checks have passed.
        CheckDuplicated(key);

        keys.Insert(index, key);
        values.Insert(index, value);
    }

    /// <summary>
    ///     Inserts a key/value encoded pair to the dictionary at the indicated position.
    /// </summary>
    /// <param name="pair">The key/value pair to add to the dictionary list.</param>
    /// <param name="index">The index of the key/value pair</param>
    public void InsertPair(string pair, int index)
    {
        var key = SeparateKeyValue(pair, out var value);
        InsertPair(key, value, index);
    }

    /// <summary>
    ///     Replabces the value of an existing key with a new key/value pair.
    /// </summary>
    /// <param name="newPair">The new value for the key.</param>
    /// <param name="oldKey">The key that will be replaced.</param>
    public void ReplacePair(string newPair, string oldKey)
    {
        var key = SeparateKeyValue(newPair, out var value);
        int index = GetKeyIndex(oldKey);
        // The key is checked and replaced first, so a refused key leaves the pair as it was.
        ReplaceKey(key, index);
        ReplaceValue(value, index);
    }

    /// <summary>
    ///     Replabces a key/value pair in the row indicated with the parameter index
    /// </summary>
    /// <param name="newPair">The pair that will replace the actual key/value pair</param>
    /// <param name="index">The position in the list that will be replaced.</param>
    public void ReplacePair(string newPair, int index)
    {
        var key = SeparateKeyValue(newPair, out var value);
        ReplaceKey(key, index);
        ReplaceValue(value, index);
    }
        
    /// <summary>
    ///     Returns a key/value pair from the dictionary given its index.
    /// </summary>
    /// <param name="index">The index of the key to use.</param>
    /// <returns>The key/value pair of the indicated row in the dictionary.</returns>
    private string GetPair(int index)
    {
        return GetPair(keys[index], values[index]);
    }

    /// <summary>
    ///     Assembly of a pair using the key, the pair separator and the value
    /// </summary>
    /// <param name="key">the key</param>
    /// <param name="value">the value</param>
    /// <returns>The pair assembled key+separator+value</returns>
    private string GetPair(string key, string value)
    {
        return key + PairSeparator + value;
    }

    /// <summary>
    ///     Replaces the value of an existing key.
    /// </summary>
    /// <param name="newValue">The new value for that key.</param>
    /// <param name="index">The index of the key lookup.</param>
    public void ReplaceValue(string newValue, int index)
    {
        if (newValue == null)
            newValue = string.Empty;
        values[index] = newValue;
    }

    /// <summary>
    ///     Replaces the value of an existing key.
    /// </summary>
    /// <param name="key">The key that will be replaced.</param>
    /// <param name="newValue">The new value for that key.</param>
    public void ReplaceValue(string key, string newValue)
    {
        int index = GetKeyIndex(key);
        // A missing key gives -1, which throws from the list indexer.
        ReplaceValue(newValue, index);
    }
        
    /// <summary>
    ///     Replaces the key of an existing key.
    /// </summary>
    /// <remarks>
    ///     Even if the key could be duplicated on the dictionary, it makes no
    ///     sense that the dictionary would handle this scenario.
    /// </remarks>
    /// <param name="newKey">The key that will be placed instead of the existing one.</param>
    /// <param name="index">The index of the key lookup.</param>
    /// <exception cref="ArgumentException">Raised when the key already exists.</exception>
    public void ReplaceKey(string newKey, int index)
    {
        CheckKey(newKey);
        CheckDuplicated(newKey, index);
        keys[index] = newKey;
    }

    /// <summary>
    ///     Replaces the key of an existing key.
    /// </summary>
    /// <remarks>
    ///     Even if the key could be duplicated on the dictionary, it makes no
    ///     sense that the dictionary would handle this scenario.
    /// </remarks>
    /// <param name="newKey">The key that will be placed instead of the existing one.</param>
    /// <param name="oldKey">The key lookup.</param>
    /// <exception cref="ArgumentException">Raised when the key already exists.</exception>
    public void ReplaceKey(string newKey, string oldKey)
    {
        int index = GetKeyIndex(oldKey);
        // A missing old key gives -1, which CheckDuplicated treats as "ignore none", and the write
        // then throws.
        ReplaceKey(newKey, index);
    }

    /// <summary>
    ///     Returns the key and value from a given string that contains a key/value pair.
    /// </summary>
    /// <param name="pair">The encoded key/value pair.</param>
    /// <param name="value">The assigned value for that key.</param>
    /// <returns>The key for that given key/value pair.</returns>
    /// <exception cref="ArgumentException">Raised when that string is not a key/value pair.</exception>
    private string SeparateKeyValue(string pair, out string value)
    {
        if (pair == null)
            pair = string.Empty;
        int pos = pair.IndexOf(PairSeparator, StringComparison.Ordinal);
        if (pos < 0)
            throw new ArgumentException("The string is not a valid key/value pair!", nameof(pair));
        value = pair[(pos + 1)..];
        return pair[..pos];
    }

    /// <summary>
    ///     Maps all the elements as text in the dictionary.
    /// </summary>
    /// <returns>A list of key/value pairs as a list of strings.</returns>
    private List<string> GetDictionaryList()
    {
        List<string> dict = new List<string>();
        for (int i = 0; i < Count; ++i)
        {
            dict.Add(GetPair(i));
        }
        return dict;
    }

    /// <summary>
    ///     Loads the dictionary from a file using the UTF8 encoding by default
    /// </summary>
    /// <param name="fileName">The file where the dictionary is.</param>
    public override void LoadFromFile(string fileName)
    {
        LoadFromFile(fileName, Encoding.UTF8);
    }

    /// <summary>
    ///     Loads the dictionary from a file
    /// </summary>
    /// <param name="fileName">The file where the dictionary is.</param>
    /// <param name="encoding">The encoding used for loading.</param>
    public override void LoadFromFile(string fileName, Encoding encoding)
    {
        Clear();
        // The file is opened with FileShare.None, so another open handle blocks the load. Clear
        // has already emptied the dictionary, so a failed open leaves it empty.
        using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
        using TextReader reader = new StreamReader(stream, encoding);
        string line;
        do
        {
            line = reader.ReadLine();
            // Blank lines are skipped, but a line with no separator throws, and the pairs read
            // before it stay loaded.
            if (!string.IsNullOrEmpty(line))
            {
                var key = SeparateKeyValue(line, out var value);
                AddPair(key, value);
            }
        } while (line != null);
    }

    /// <summary>
    ///     Saves the dictionary to a file using UTF8 as default encoding.
    /// </summary>
    /// <param name="fileName">The file where the dictionary will be saved</param>
    public override void SaveToFile(string fileName)
    {
        SaveToFile(fileName, Encoding.UTF8);
    }

    /// <summary>
    ///     Saves the dictionary to a file
    /// </summary>
    /// <param name="fileName">The file where the dictionary will be saved.</param>
    /// <param name="encoding">The encoding used for saving.</param>
    public override void SaveToFile(string fileName, Encoding encoding)
    {
        using var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        using TextWriter writer = new StreamWriter(stream, encoding);
        var list = GetDictionaryList();
        for (var i = 0; i < list.Count; i++)
            writer.WriteLine(list[i]);

        writer.Flush();
    }

    /// <summary>
    ///     Returns the key/value pairs in the dictionary as text in the CobList format.
    /// </summary>
    /// <value>
    ///     Getter: Returns the formated data of the dictionary as text.
    ///     Setter: Sets the data of the dictionary based on a given text.
    /// </value>
    /// <remarks>
    ///     The text version of the dictionary is defined by key/value pairs
    ///     separated by the PairSeparator property. Each row is separated by
    ///     an environment newline characther.
    /// </remarks>
    public override string Text
    {
        get => GetText();
        set => SetText(value);
    }

    /// <summary>
    ///     Returns the key/value pairs in the dictionary as a comma separated text.
    /// </summary>
    public override string CommaText
    {
        get => GetCommaText();
        set => SetCommaText(value);
    }

    /// <summary>
    ///     Returns the text format version of the dictionary as a string using
    ///     the environment newline characther as separator.
    /// </summary>
    /// <returns>The dictionary as a string.</returns>
    private string GetText()
    {
        StringBuilder builder = new StringBuilder();
        for (var i = 0; i < Count; i++)
        {
            builder.Append(Dictionary[i]);
            // There is no newline after the last pair, so the text of an empty dictionary is "".
            if (i < Count - 1) builder.Append(Environment.NewLine);
        }

        return builder.ToString();
    }

    /// <summary>
    ///     Loads the dictionary based on a given string.
    /// </summary>
    /// <param name="text">
    ///     The text that the dictionary will attempt to parse.
    ///     It has to be a valid text version of a dictionary.
    /// </param>
    private void SetText(string text)
    {
        Clear();
        if (string.IsNullOrEmpty(text))
            return;

        // The text is split only on Environment.NewLine. Text saved on a platform with different
        // line endings will not split into separate pairs.
        var listText = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

        for (var i = 0; i < listText.Length; i++)
        {
            // Every line must hold a separator. An empty line, such as a trailing newline, throws.
            AddPair(listText[i]);
        }
    }

    /// <summary>
    ///     The dictionary as a list of strings where each line is a key/value pair.
    /// </summary>
    /// <returns>List of sngles as strings.</returns>
    /// <remarks>
    ///     The returned list is a new list, so if you modify it,
    ///     the dictionary will not be affected.
    /// </remarks>
    public IList<string> Dictionary => GetDictionaryList().AsReadOnly();

    /// <summary>
    ///     A list of all the keys on the document.
    /// </summary>
    public IList<string> Keys => keys.AsReadOnly();

    /// <summary>
    ///     A list of all the values on the document. In the case of a
    ///     complex value the list will return the name of the complex
    ///     value.
    /// </summary>
    public IList<string> Values => values.AsReadOnly();

    /// <summary>
    ///     Returns the dictionary serialized as a comma text.
    /// </summary>
    /// <returns>List of key/value pairds using comma as separator char</returns>
    private string GetCommaText()
    {
        var builder = new StringBuilder();
        for (var i = 0; i < Count; i++)
        {
            // Quotes are doubled first and then the whole item is wrapped in quotes. With a single
            // pair, an empty item is written as "" so it is not lost.
            builder.Append(SurroundByQuotes(DoubleQuotes(Dictionary[i]), Count == 1));
            if (i < Count - 1) builder.Append(CommaSeparator);
        }

        return builder.ToString();
    }

    /// <summary>
    ///     Sets the value of this instance of a dictionary based on a given comma separated string.
    /// </summary>
    /// <param name="text">A string value containing pairs separated using a comma.</param>
    private void SetCommaText(string text)
    {
        Clear();
        if (string.IsNullOrEmpty(text))
            return;

        List<string> list = new List<string>();

        var i = 0;
        while (i < text.Length)
        {
            list.Add(SplitCommaString(text, ref i));
        }

        // A trailing separator means one more empty item, which the split loop does not produce.
        // That empty item then fails AddPair, because it has no separator.
        if (text[^1] == CommaSeparator)
            list.Add(string.Empty);

        for (var j = 0; j < list.Count; j++)
            AddPair(UnDoubleQuotes(UnSurroundByQuotes(list[j])));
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
}
