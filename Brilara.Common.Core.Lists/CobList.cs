using System;
using System.Text;

namespace Brilara.Common.Core.Lists;

/// <summary>
///     Represents a string dictionary for key/value pair placement.
///     Implements the special functionality of a CSV style separator with double quotes.
/// </summary>
public abstract class CobList : ICobList
{

    public abstract int Count { get; }

    public abstract string Text { get; set; }
    /// <summary>
    ///     The CSV separator character for the list.
    /// </summary>
    public char CommaSeparator { get; set; }

    public abstract string CommaText { get; set; }

    /// <summary>
    ///     Splits the list based on the comma separator character observing the character quotes.
    /// </summary>
    /// <param name="value">The value string used to split the list.</param>
    /// <param name="index">The starting index</param>
    /// <returns>A string from digit on the index until the the CommaSeparator character is found.</returns>
    protected string SplitCommaString(string value, ref int index)
    {
        int quoteCount = 0;
        int begin = index;

        if (value == null) throw new ArgumentNullException(nameof(value), "The value of the string to split cannot be null.");

        while (index < value.Length)
        {
            char code = value[index];
            // A separator inside quotes is ignored. An odd count means a quote is still open. For
            // example, "a,b",c splits into "a,b" and c.
            if (code == CommaSeparator && quoteCount % 2 == 0)
            {
                break;
            }
            if (code == '"')
                quoteCount++;
            index++;
        }
        int length = index - begin;
        // The index moves past the separator, so the next call starts on the next item. At the end
        // of the string it ends one past Length, which ends the caller's loop.
        index += 1;
        return value.Substring(begin, length);
    }

    /// <summary>
    ///     Surrounds the value with double quotes as required by the CSV format.
    ///     If the value does not require CSV formatting, then the value will not be changed.
    /// </summary>
    /// <param name="value">The string to surround with double quotes if required.</param>
    /// <param name="forceQuotesOnEmpty">Returns an empty pair of quotes when the value is empty.</param>
    /// <returns>
    ///     A string surrounded by double quotes if the character format requires it.
    ///     If called with an empty string by default it doesn't return an empty pair of quotes.
    /// </returns>
    protected string SurroundByQuotes(string value, bool forceQuotesOnEmpty)
    {
        if (string.IsNullOrEmpty(value))
        {
            return forceQuotesOnEmpty ? "\"\"" : string.Empty;
        }

        // The value is quoted only when it holds the separator or a quote. Leading and trailing
        // spaces are not protected.
        if (value.Contains(CommaSeparator, StringComparison.Ordinal) || value.Contains('"', StringComparison.Ordinal))
        {
            return "\"" + value + "\"";
        }
        
        return value;
    }

    /// <summary>
    ///     Duplicates any double quote present in the string.
    /// </summary>
    /// <param name="value">The string to parse.</param>
    /// <returns>A string with every double quote duplicated.</returns>
    protected static string DoubleQuotes(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        if (value.IndexOf('\"', StringComparison.Ordinal) < 0)
            return value;

        StringBuilder b = new StringBuilder();
        for(int i = 0; i < value.Length; ++i)
        {
            b.Append(value[i]);
            if (value[i] == '"')
                b.Append(value[i]);
        }
        return b.ToString();
    }

    /// <summary>
    ///     Removes the duplicated double quotes within the string.
    /// </summary>
    /// <param name="value">The string to process.</param>
    /// <returns>A string without any duplicated double quotes.</returns>
    protected static string UnDoubleQuotes(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        if (value.IndexOf('\"', StringComparison.Ordinal) < 0)
            return value;

        StringBuilder b = new StringBuilder();
        for(var i = 0; i < value.Length; ++i)
        {
            b.Append(value[i]);
            // Each pair of quotes becomes one. For example, a""b becomes a"b. A single quote on
            // its own is kept.
            if (value[i] == '"' && i < value.Length - 1 && value[i+1] == '"')
                ++i;
        }
        return b.ToString();
    }

    /// <summary>
    ///     Removes the double quotes that surround the string.
    /// </summary>
    /// <param name="value">The string to process.</param>
    /// <returns>A string without the double quotes that surround the string.</returns>
    protected static string UnSurroundByQuotes(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        if (value.Length < 2)
            return value;

        // Only one pair of quotes is removed, and only when both ends are quotes. A lone quote
        // character is returned as it is.
        if (value[0] == '"' && value[^1] == '"')
        {
            return value[1..^1];
        }

        return value;
    }
        
    /// <summary>
    ///     Loads the list from a given file.
    /// </summary>
    /// <param name="fileName">The file to load the list from.</param>
    public abstract void LoadFromFile(string fileName);

    public abstract void LoadFromFile(string fileName, Encoding encoding);

    public abstract void SaveToFile(string fileName);
    public abstract void SaveToFile(string fileName, Encoding encoding);

    public abstract void Clear();

    /// <summary>
    ///     Deletes a key/value pair given the index of the key.
    /// </summary>
    /// <param name="index">The index of the key that will be deleted.</param>
    public abstract void Delete(int index);
}
