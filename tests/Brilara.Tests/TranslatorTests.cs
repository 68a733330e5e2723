/*
 * Loads the default language, then a test language that overrides one numbered entry. It checks
 * lookups by number and by string key, formatting, empty results for unknown keys, and falling
 * back to the English text.
 */
using Brilara.Common.Core.Elementals;
using Xunit;

namespace Brilara.Tests;

public class TranslatorTests
{
    [Fact]
    public void LooksUpByNumberFormatsAndFallsBackToEnglish()
    {
        Directory.CreateDirectory(ElementalTool.PathLanguages);
        string english = Path.Combine(ElementalTool.PathLanguages, "English.txt");
        if (!File.Exists(english))
            File.WriteAllLines(english, ["1=English", "115=Scan {0} started"]);
        // The first two lines whose key before = parses as a number supply the keys and texts used
        // below, whatever the English file holds.
        string[] numbered = File.ReadAllLines(english).Where(l => l.Contains('=') && int.TryParse(l[..l.IndexOf('=')], out _)).ToArray();
        string firstKey = numbered[0][..numbered[0].IndexOf('=')], firstText = numbered[0][(numbered[0].IndexOf('=') + 1)..];
        string secondKey = numbered[1][..numbered[1].IndexOf('=')], secondText = numbered[1][(numbered[1].IndexOf('=') + 1)..];
        string other = Path.Combine(ElementalTool.PathLanguages, "Testish.txt");
        File.WriteAllLines(other, [firstKey + "=Overridden", "Greeting=Hello {0} and {1}"]);
        var translator = Translator.Instance;
        try
        {
            translator.LoadDefaultLanguage();
            Assert.Equal(firstText, translator[int.Parse(firstKey)]);
            // A leading zero still finds the numbered entry, for example key 1 looked up as "01".
            Assert.Equal(firstText, translator["0" + firstKey]);
            Assert.Equal(string.Empty, translator["NoSuchKey"]);
            Assert.Equal(string.Empty, translator.FormatString(987654, "x"));

            translator.LoadCurrentLanguage("Testish");
            Assert.Equal("Overridden", translator.GetString(firstKey));
            // The second key is missing from Testish, so its English text is returned.
            Assert.Equal(secondText, translator[int.Parse(secondKey)]);
            Assert.Equal("Hello A and B", translator.FormatString("Greeting", "A", "B"));
        }
        finally
        {
            File.Delete(other);
            // Translator.Instance is shared, so English is loaded back for the other tests.
            translator.LoadCurrentLanguage("English");
        }
    }
}
