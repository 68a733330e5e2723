/*
 * Round-trips the common list types through their text forms and through files. It covers
 * CobStringList's comma text and line text, CobDictionary's pairs with keys that ignore case, and
 * CobComplexDictionary's nested dictionaries written to a file and to a string.
 */
using Brilara.Common.Core.Lists;
using Xunit;

namespace Brilara.Tests;

public class ListsTests
{
    [Fact]
    public void StringListCommaTextKeepsQuotesSeparatorsAndEmptyItems()
    {
        var list = new CobStringList();
        list.Add("plain");
        list.Add("a,b");
        list.Add("say \"hi\"");
        list.Add(string.Empty);
        // Comma text must keep an item with a comma, one with embedded quotes and an empty item as
        // four separate items.
        var back = new CobStringList { CommaText = list.CommaText };
        Assert.Equal(["plain", "a,b", "say \"hi\"", ""], back.Strings);
        // Add returns the new item's index: after four items, "x" goes to index 4, and 4 - 2 is 2.
        Assert.Equal(2, back.Add("x") - 2);
    }

    [Fact]
    public void StringListTextAndFileRoundTrip()
    {
        // Line text splits only at line breaks, so "two, three" stays one item.
        var list = new CobStringList { Text = "one" + Environment.NewLine + "two, three" };
        string file = Path.Combine(TestApp.NewFolder(), "list.txt");
        list.SaveToFile(file);
        var back = new CobStringList();
        back.LoadFromFile(file);
        Assert.Equal(["one", "two, three"], back.Strings);
        Assert.Equal(list.Text, back.Text);
    }

    [Fact]
    public void DictionaryRoundTripsAndRefusesDuplicates()
    {
        var dict = new CobDictionary(false, false);
        dict.AddPair("Name", "a=b, \"c\"");
        dict.AddPair("Size", "10");
        // Keys compare without regard to case: "name" clashes with "Name" and throws, and
        // KeyExists later finds "SIZE".
        Assert.Throws<ArgumentException>(() => dict.AddPair("name", "x"));
        var back = new CobDictionary { CommaText = dict.CommaText };
        // A value holding =, a comma and quotes survives comma text unchanged.
        Assert.Equal("a=b, \"c\"", back.GetValue("Name"));
        string file = Path.Combine(TestApp.NewFolder(), "dict.ini");
        dict.SaveToFile(file);
        var fromFile = new CobDictionary(false, false);
        fromFile.LoadFromFile(file);
        Assert.Equal(dict.Text, fromFile.Text);
        Assert.True(fromFile.KeyExists("SIZE"));
    }

    [Fact]
    public void ComplexDictionaryKeepsNestedObjects()
    {
        var inner = new CobComplexDictionary();
        inner.AddPair("Depth", "2");
        inner.AddPair("Note", "x, \"y\"");
        var outer = new CobComplexDictionary();
        outer.AddPair("Top", "1");
        outer.AddPair("Child", inner);
        // The nested dictionary is renamed after it was added, yet it is still read back under the
        // key Child.
        inner.Name = "Renamed";
        var tabbed = new CobComplexDictionary { PairSeparator = '\t', Name = "Same" };
        tabbed.AddPair("Note", "a=b");
        var twin = new CobComplexDictionary { Name = "Same" };
        twin.AddPair("Depth", "3");
        outer.AddPair("Tabbed", tabbed);
        // Two nested dictionaries share the Name "Same", and one uses a tab separator; each comes
        // back under its own key.
        outer.AddPair("Twin", twin);
        string file = Path.Combine(TestApp.NewFolder(), "complex.cob");
        outer.SaveToFile(file);
        var back = new CobComplexDictionary();
        back.LoadFromFile(file);
        Assert.Equal("1", back.GetSimpleValue("Top"));
        Assert.True(back.IsKeyComplex("Child"));
        Assert.Equal("x, \"y\"", back.GetComplexValue("Child").GetSimpleValue("Note"));
        var fromText = new CobComplexDictionary();
        // ToString and FromString must round-trip the same nesting that the file does.
        fromText.FromString(outer.ToString());
        Assert.Equal("2", fromText.GetComplexValue("Child").GetSimpleValue("Depth"));
        Assert.Equal("a=b", fromText.GetComplexValue("Tabbed").GetSimpleValue("Note"));
        Assert.Equal("3", fromText.GetComplexValue("Twin").GetSimpleValue("Depth"));
    }
}
