using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Brilara.Common.Core.Lists;

namespace Brilara.Common.Core.Elementals
{
    /// <summary>
    /// Gives the texts of the user interface in the chosen language. Language files are
    /// "Key=Value" lines in "&lt;PathLanguages&gt;/&lt;Language&gt;.txt"; a key missing from the
    /// chosen language falls back to English, and a key missing there too gives an empty string.
    /// </summary>
    public sealed class Translator
    {
        private const string DefaultLanguage = "English";

        private static readonly Lazy<Translator> instance = new(() => new Translator());

        private readonly object locker = new();
        private Dictionary<string, string> defaultTexts = new(StringComparer.Ordinal);
        private Dictionary<string, string> currentTexts = new(StringComparer.Ordinal);

        private Translator() { }

        /// <summary>
        /// Gets the one translator of the program
        /// </summary>
        public static Translator Instance => instance.Value;

        /// <summary>
        /// Gets the text of the numeric id
        /// </summary>
        public string this[int id] => GetString(id.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Gets the text of the key
        /// </summary>
        public string this[string key] => GetString(key);

        /// <summary>
        /// Returns the text of the key in the current language, else in English, else an empty
        /// string
        /// </summary>
        public string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            // "0115" and "115" name the same entry as the number 115.
            if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out int id))
                key = id.ToString(CultureInfo.InvariantCulture);
            lock (locker)
            {
                if (currentTexts.TryGetValue(key, out string? text) || defaultTexts.TryGetValue(key, out text))
                    return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Formats the text of the numeric id with the arguments
        /// </summary>
        public string FormatString(int id, params string[] args) => FormatString(id.ToString(CultureInfo.InvariantCulture), args);

        /// <summary>
        /// Formats the text of the key with the arguments
        /// </summary>
        public string FormatString(string key, params string[] args) => string.Format(CultureInfo.CurrentCulture, GetString(key), args);

        /// <summary>
        /// Loads English as both the default and the current language
        /// </summary>
        public void LoadDefaultLanguage()
        {
            var texts = ReadLanguage(DefaultLanguage);
            lock (locker)
            {
                defaultTexts = texts;
                currentTexts = texts;
            }
        }

        /// <summary>
        /// Loads the named language as the current one; English stays the fallback
        /// </summary>
        public void LoadCurrentLanguage(string name)
        {
            var texts = ReadLanguage(string.IsNullOrWhiteSpace(name) ? DefaultLanguage : name);
            lock (locker)
                currentTexts = texts;
        }

        private static Dictionary<string, string> ReadLanguage(string name) => ReadLanguageFile(Path.Combine(ElementalTool.PathLanguages, name + ".txt"));

        /// <summary>
        /// The texts of a language file, by key, in the order of the file. A missing file gives no
        /// texts; lines without '=' are skipped.
        /// </summary>
        public static Dictionary<string, string> ReadLanguageFile(string fileName)
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(fileName))
                return texts;
            var lines = new CobStringList();
            lines.LoadFromFile(fileName, Encoding.UTF8);
            foreach (string line in lines)
            {
                int pos = line.IndexOf('=', StringComparison.Ordinal);
                if (pos > 0)
                    texts[line[..pos].Trim()] = line[(pos + 1)..].Replace("\\n", Environment.NewLine, StringComparison.Ordinal);
            }
            return texts;
        }
    }
}
